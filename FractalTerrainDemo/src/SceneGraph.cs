using System.Collections.Generic;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using Sharp3D.Math.Core;
using Aardvark.GPU.DX9;

namespace FractalTerrainDemo {
    public class SceneGraph : INode {
        public List<INode> children; // child nodes

        public SmartFunctor setup; // functor of state set functions
        public Sphere bounding_sphere; // bounding volume

        public string name;
        public Matrix transformation = Matrix.Identity;
        public bool active = true;

        public SceneGraph(string name) {
            this.name = name;
            children = new List<INode>();
            setup = new SmartFunctor();
        }

        public virtual string get_name() {
            return name;
        }

        public virtual List<INode> get_children() {
            return children;
        }

		// may be overridden to implement different state management?
        public virtual void render(Device device) {
			// An inactive node skips its own drawing and all its children.
			if (!active) return;
			{
				// These defaults are reset for every node before its setup runs, so a setup must
				// reapply any change it needs for its own subtree.
				device.RenderState.Lighting = true;
				device.RenderState.FillMode = FillMode.Solid;
				device.RenderState.CullMode = Cull.CounterClockwise; //default

			}
            // The setup runs after the defaults, so it can override them; the world transform is
            // set afterwards and wins over any setup change to it.
            setup.apply(device);
            // The transformation is absolute, not multiplied with the parent's, so children do not
            // inherit it.
            device.Transform.World = transformation;

            // stuff unique to this node goes here (Overridden by subclasses)
            draw(device);

            // draw all nodes in subgraph
            foreach (INode n in children) {
                n.render(device);
            }
        }

        // subclasses implement detailed drawing here
        public virtual void draw(Device device) {
        }
    }


    public class MeshNode : SceneGraph {
        public bool compiled = false; // is the geometrySet compiled for hardware execution?
        private DX9SimpleGeometricSet geometry;
        private Mesh mesh;

        public MeshNode(string name) 
            : base(name) {
        }
        
        public void set_mesh(Mesh mesh) {
            // A new mesh forces a rebuild on the next draw; changes inside the same Mesh object
            // are not picked up.
            compiled = false;
            this.mesh = mesh;
        }
        public override void draw(Device device) {
            if (mesh != null) {
                if (!compiled)
                    compile();
                // Render state set by earlier nodes' setups stays in effect here, so sibling order
                // matters.
                geometry.Render();
            }
        }


        // compile the mesh into DX geometry set
        private void compile() {
            geometry = compile_geometry(mesh);

            if (mesh.has_setup()) {
                // The mesh setup is installed during the first draw, after setup.apply has already
                // run, so it takes effect from the next frame.
                setup.replace_function("setup", mesh.setup);
            }

            compiled = true;
        }

        /// <summary>
        /// The mesh's arrays as a DX geometry set; TerrainRenderer draws its meshes through it too.
        /// </summary>
        public static DX9SimpleGeometricSet compile_geometry(Mesh mesh) {
            DX9SimpleGeometricSet geometry = new DX9SimpleGeometricSet();
            geometry.PrimitiveMode = mesh.primitiveMode;

            geometry.Positions = mesh.vertexArray;
            geometry.Normals = mesh.normalArray;
            geometry.Colors = mesh.colorArray;
            geometry.Indices = mesh.indexArray;

            if (mesh.is_textured()) {
                geometry.TexCoords0 = mesh.textureCoordinates;

                if(mesh.textureCoordinates2 != null) {
                    // set 2nd set of tex coor if available
                    geometry.TexCoords1 = mesh.textureCoordinates2;
                } else {
                    // Without a second set, stage 1 reuses the first coordinates so both texture
                    // stages have coordinates.
                    geometry.TexCoords1 = mesh.textureCoordinates;
                }
            }

            return geometry;
        }
    }



    /// <summary>
    /// Provides a group for an update of various settings, in this case textures.
    /// The texture state which has to be passed is the order in which textures are
    /// passed to the DirectX device in multitexture settings.
    /// </summary>
    public class TextureNode : SceneGraph {
        public Bitmap bitmap;
        public Texture texture = null;
        public bool compiled = false;
        public int textureState;

        public TextureNode(string name)
            : base(name) {
        }

        public override void draw(Device device) {
            // Compile only succeeds with a bitmap; without one it retries each frame and binds a
            // null texture.
            if (!compiled)
                compile(device);
            device.VertexFormat = VertexFormats.None;
            // A null texture clears the stage; the "nix" node uses this to unbind.
            device.SetTexture(textureState, texture);
        }

        protected void compile(Device device) {
            if (bitmap != null) {
                texture = new Texture(device, bitmap, Usage.Dynamic, Pool.Default);

                compiled = true;
            }
        }
    }
}
