/*
 * Drives each frame: it orbits the camera, renders a planar mirror into an offscreen texture, then
 * draws the scene graph and an orbiting sphere that carries the point light. The first frame
 * builds the mirror through init_mirror, which creates the render target, the bump and mirror
 * texture nodes and the quad, and calls setup_mirror to derive the mirror's normal, rotation,
 * corner matrix and reflection matrix. render_mirror only enqueues a command; when the command
 * runs, it hides the mirror node, draws the scene from the eye reflected through the mirror plane
 * into the texture, and shows the node again.
 */
using System;

using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Collections.Generic;
using System.Windows.Forms;
using Aardvark.GPU.DX9;
using Aardvark.Sdk;
using Sharp3D.Math.Core;

namespace FractalTerrainDemo {
    public class Renderer {
        /// <summary>
        /// Shared by the render-to-surface helper, the render texture and the reflection viewport,
        /// so all three stay the same size.
        /// </summary>
        private const int renderSurfaceSize = 1024;

        public Dictionary<String, Camera> cameras;
        public Camera camera;
        public CameraController camera_controller;
        public List<Light> lights;
        public Dictionary<String, Object> scene; // holds all relevant scenegraphs / nodes
        public SceneGraph scenegraph; // root of full scene graph

        private Texture renderTexture; // the application provided texture
        private Surface renderSurface; // the application provided surface to render to
        private RenderToSurface rts;

        private bool mirror_initialized = false;
        public Microsoft.DirectX.Matrix m_matReflect;

        //field for SLC
        private Matrix m_matMirrorRotXY;
        private Microsoft.DirectX.Vector3 m_vecMirrorUp;
        private Microsoft.DirectX.Vector3 m_vecMirrorLTR;
        private Microsoft.DirectX.Vector3 m_vecMirrorTL;
        private Microsoft.DirectX.Vector3 m_vecMirrorNormal;
        private Microsoft.DirectX.Matrix g_matMirrorOnXY;
        private Microsoft.DirectX.Plane m_plnMirror;


        public Renderer() {
            cameras = new Dictionary<string, Camera>();
            cameras["top"] = Camera.TopView; // just keep these one for the time being
            cameras["front"] = Camera.FrontView;
            cameras["left"] = Camera.LeftView;

            camera = cameras["top"];
            camera_controller = new CameraController(camera);
            lights = new List<Light>();
            lights.Add(Light.TopDirectional);
            // Order matters: render moves lights[1] to the sphere each frame, so the point light
            // must stay at index 1.
            lights.Add(Light.Point);

            scene = new Dictionary<String, Object>();
            scenegraph = new SceneGraph("Renderer.root");
            // The root applies its setup on every render, so this fog state is set each frame;
            // with Exp2 fog the factor at distance d is 1/e^((d*0.008)^2), about 0.37 at d = 125.
            scenegraph.setup.replace_function("setup", delegate(Device d) {
                d.RenderState.FogEnable = true;
                d.RenderState.FogColor = Color.AliceBlue;
                d.RenderState.FogStart = 1.0f;
                d.RenderState.FogEnd = 1000.0f;
                d.RenderState.RangeFogEnable = true;
                d.RenderState.FogVertexMode = FogMode.Exp2;
                d.RenderState.FogDensity = 0.008f;
            });

        }

        /// <summary>
        /// Adds the stage-0 bump texture node to the root ahead of the mirror nodes that
        /// init_mirror adds next, so its texture state is already set when they draw.
        /// </summary>
        private void loadBump() {
            Matrix textureTransform = Matrix.Identity;

            TextureNode texBump = new TextureNode("mirror.bumpmap");
            texBump.bitmap = new Bitmap("FractalTerrainDemo/data/216-normal.jpg");
            texBump.textureState = 0;

            float step = 0.001f;

            texBump.setup.append_function("mirror", delegate(Device device) {
                // bump mapping setup for current state
                device.TextureState[texBump.textureState].ColorArgument2 = TextureArgument.TFactor;
                // DotProduct3 combines each normal-map texel with the texture factor that the
                // mirror mesh's setup assigns, giving per-pixel shading from the bump map.
                device.TextureState[texBump.textureState].ColorOperation = TextureOperation.DotProduct3;
                // textureTransform is captured by the delegate and keeps its value between calls:
                // the offset grows by 0.0005 each time the setup runs and drops back by 1.0 once
                // it passes 1.0, so it cycles roughly every 2000 frames.
                textureTransform.M31 += 0.5f * step;
                if (textureTransform.M31 > 1.0f) {
                    textureTransform.M31 -= 1.0f;
                }

                // move bump texture
                device.Transform.Texture0 = textureTransform;
                device.TextureState[texBump.textureState].TextureTransform = TextureTransform.Count2;
            });

            scenegraph.children.Add(texBump);
            scene["mirror.bumpmap"] = texBump;
        }

        /// <summary>
        /// Maps each component from -1..1 to 1..255 and packs them as opaque ARGB; e.g. (0.2, -0.2,
        /// 1.0) gives red 153, green 102 (102.6 truncated) and blue 255, i.e. 0xFF9966FF.
        /// </summary>
        private int VectorToRGB(V3f normalVector) 
        {
            //Converts (-1 to +1) to (0 to 255) 
            int red = (int)(127 * normalVector.X + 128); 
            int green = (int)(127 * normalVector.Y + 128); 
            int blue = (int)(127 * normalVector.Z + 128);

            //Pack them down (0xAARRGGBB==rgb)  A for alpha
            return (int)(0xff000000 + (red << 16) + (green << 8) + blue); 
        }

        /// <summary>
        /// The flag is set only at the very end, after every mirror node has been added to the
        /// root.
        /// </summary>
        private void init_mirror(Device device) {
			if (this.mirror_initialized) return;

            // init helper texture
            rts = new RenderToSurface(device, renderSurfaceSize, renderSurfaceSize, Format.X8R8G8B8, true, DepthFormat.D16);
            renderTexture = new Texture(device, renderSurfaceSize, renderSurfaceSize, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
            // renderSurface is level 0 of renderTexture, so whatever rts draws into it becomes the
            // texture that the mirror's texture node binds.
            renderSurface = renderTexture.GetSurfaceLevel(0);

            loadBump();

 
            Mesh mirror = new Mesh();
            float big = 100.0f;

            // A 200x200 quad in the y=0 plane; setup_mirror depends on this vertex order, taking
            // vertex 0 as the top-left corner and the edges 0-3 and 3-2 as the up and
            // left-to-right directions.
            mirror.vertexArray = new V3f[]{new V3f(-big, 0, big), new V3f(big, 0, big), new V3f(big, 0, -big), new V3f(-big, 0, -big)};
			mirror.indexArray = new int[] { 0, 1, 2, 0, 2, 3 };
			mirror.primitiveMode = PrimitiveMode.TriangleList;

            mirror.normalArray = new V3f[4];

            C4b nocol = new C4b(255, 255, 255, 0);
            mirror.colorArray = new C4b[] { nocol, nocol, nocol, nocol };
			mirror.textureCoordinates2 = new V2f[] { new V2f(1.0f, 0.0f), new V2f(0.0f, 0.0f), new V2f(0.0f, 1.0f), new V2f(1.0f, 1.0f) };
			// The second set spans 0..1 once for the reflection, while this set runs to 5, so
			// under the default wrap addressing the bump map tiles five times along each side.
			mirror.textureCoordinates = new V2f[] { new V2f(5.0f,0.0f), new V2f(0.0f,0.0f), new V2f(0.0f,5.0f), new V2f(5.0f, 5.0f) };

            // setup reflection transform matrix
            setup_mirror(mirror.vertexArray);

            for (int i = 0; i < mirror.normalArray.Length; i++) {
                mirror.normalArray[i] = new V3f(m_vecMirrorNormal.X, m_vecMirrorNormal.Y, m_vecMirrorNormal.Z);
            }

            mirror.setup = delegate(Device device2) {
                // this has no impact if alpha flag is given on rendering (with light setting - order
                // of setRenderState seems to matter!)
                device2.RenderState.CullMode = Cull.None;
                // bump mapping setup for current state
                device2.RenderState.Lighting = true;

				// The packed vector, 0xFF9966FF, is the factor that the bump stage dots with each
				// normal-map texel.
				device.RenderState.TextureFactor = VectorToRGB(new V3f(0.2, -0.2, 1.0));
			};

            // use render texture for texture creation
            TextureNode tex = new TextureNode("mirror_texture");
            tex.texture = renderTexture;
            tex.compiled = true; // prevent compile from overwriting texture with null
            // Stage 1, so this texture modulates the output of bump stage 0.
            tex.textureState = 1;

            // create setup chain to modulate the texture with the image
            tex.setup.append_function("texture", delegate(Device dev) {
                dev.TextureState[tex.textureState].ColorArgument1 = TextureArgument.TextureColor;	// Color argument is obtained from current texture
                dev.TextureState[tex.textureState].ColorArgument2 = TextureArgument.Current;			// Set b to previous stage
                dev.TextureState[tex.textureState].ColorOperation = TextureOperation.Modulate;		// Modulate a and b
            });

			// With no bitmap and compiled already set, draw only binds null to stage 0
			// (textureState defaults to 0), which unbinds the bump map for nodes drawn after the
			// mirror.
			TextureNode nix = new TextureNode("nix");
			nix.texture = null;
			nix.compiled = true;

            /* create mirror mesh object */
            MeshNode m = new MeshNode("mirror");

            m.set_mesh(mirror);
			// Lowers the drawn quad by 0.05, while the reflection plane from setup_mirror stays at
			// y=0 because it is built from the untranslated vertices.
			m.transformation.Translate(0, -0.05f, 0);

            // order in which subtrees of same level are treated is order of addition in the children list.
            scenegraph.children.Add(tex);
            // Device state set by one node carries over to later siblings, which is why the
            // texture nodes come before the mesh and nix comes after it.
            scenegraph.children.Add(m);
			scenegraph.children.Add(nix);
			scene["mirror"] = m;
			this.mirror_initialized = true;
		}

        /// <summary>
        /// Derives unit up and left-to-right vectors and the normal from the corners, builds a
        /// rotation from the angles those vectors make with the X and Y axes, and stores the
        /// rotated corners and the reflection through the mirror plane.
        /// </summary>
        public void setup_mirror(V3f[] m_Vertices) {
            m_vecMirrorTL = new Microsoft.DirectX.Vector3(m_Vertices[0].X, m_Vertices[0].Y, m_Vertices[0].Z);
            m_vecMirrorUp = new Microsoft.DirectX.Vector3(m_Vertices[0].X - m_Vertices[3].X, m_Vertices[0].Y - m_Vertices[3].Y, m_Vertices[0].Z - m_Vertices[3].Z);
            Microsoft.DirectX.Vector3 m_up = new Microsoft.DirectX.Vector3(m_Vertices[3].X - m_Vertices[0].X, m_Vertices[3].Y - m_Vertices[0].Y, m_Vertices[3].Z - m_Vertices[0].Z);
            m_vecMirrorLTR = new Microsoft.DirectX.Vector3(m_Vertices[3].X - m_Vertices[2].X, m_Vertices[3].Y - m_Vertices[2].Y, m_Vertices[3].Z - m_Vertices[2].Z);
            // Crossing m_up, the reverse of m_vecMirrorUp, makes the normal point up for
            // init_mirror's quad: (0,0,-200) x (-1,0,0) = (0,200,0).
            m_vecMirrorLTR.Normalize(); m_vecMirrorNormal = Microsoft.DirectX.Vector3.Cross(m_up, m_vecMirrorLTR);
            m_vecMirrorNormal.Normalize();
            m_vecMirrorUp.Normalize();

            double angle_y, angle_x, angle_z;
            Microsoft.DirectX.Vector3 v = new Microsoft.DirectX.Vector3(1, 0, 0);
            Microsoft.DirectX.Vector3 w = new Microsoft.DirectX.Vector3(0, 1, 0);
            angle_y = Microsoft.DirectX.Vector3.Dot(m_vecMirrorLTR, v);
            angle_x = Microsoft.DirectX.Vector3.Dot(m_vecMirrorUp, w);
            // Acos of a dot product with an axis gives only an unsigned angle, hence the sign
            // check below; for init_mirror's quad angle_y is pi and angle_x is pi/2.
            angle_y = Math.Acos(angle_y);
            angle_x = Math.Acos(angle_x);
            m_matMirrorRotXY = Microsoft.DirectX.Matrix.RotationY((float)angle_y);
            Microsoft.DirectX.Matrix m_matMirrorRot2 = Microsoft.DirectX.Matrix.RotationX((float)angle_x);
            m_matMirrorRotXY = Microsoft.DirectX.Matrix.Multiply(m_matMirrorRotXY, m_matMirrorRot2);

            // n is the rotation's third column; if it points away from the normal, the Y rotation
            // is rebuilt with the opposite angle. For init_mirror's quad n is about (0,1,0), so no
            // flip happens.
            Microsoft.DirectX.Vector3 n = new Microsoft.DirectX.Vector3(m_matMirrorRotXY.M13, m_matMirrorRotXY.M23, m_matMirrorRotXY.M33);
            if (0.0f > Microsoft.DirectX.Vector3.Dot(m_vecMirrorNormal, n)) {
                m_matMirrorRotXY = Microsoft.DirectX.Matrix.RotationY((float)(-angle_y));
                m_matMirrorRotXY = Microsoft.DirectX.Matrix.Multiply(m_matMirrorRotXY, m_matMirrorRot2);
            }

            g_matMirrorOnXY.M11 = m_Vertices[0].X;
            g_matMirrorOnXY.M12 = m_Vertices[0].Y;
            g_matMirrorOnXY.M13 = m_Vertices[0].Z;

            g_matMirrorOnXY.M21 = m_Vertices[1].X;
            g_matMirrorOnXY.M22 = m_Vertices[1].Y;
            g_matMirrorOnXY.M23 = m_Vertices[1].Z;

            g_matMirrorOnXY.M31 = m_Vertices[2].X;
            g_matMirrorOnXY.M32 = m_Vertices[2].Y;
            g_matMirrorOnXY.M33 = m_Vertices[2].Z;

            g_matMirrorOnXY.M41 = m_Vertices[3].X;
            g_matMirrorOnXY.M42 = m_Vertices[3].Y;
            g_matMirrorOnXY.M43 = m_Vertices[3].Z;

            g_matMirrorOnXY = Microsoft.DirectX.Matrix.Multiply(g_matMirrorOnXY, m_matMirrorRotXY);


            // Each row holds one corner, and setting the fourth column to 1 makes every row a
            // homogeneous point, so the later multiplication by m_matViewRot also applies that
            // matrix's translation to every corner.
            g_matMirrorOnXY.M14 = 1;
            g_matMirrorOnXY.M24 = 1;
            g_matMirrorOnXY.M34 = 1;
            g_matMirrorOnXY.M44 = 1;

            // For init_mirror's quad the plane is y=0, so m_matReflect maps (x,y,z) to (x,-y,z).
            m_plnMirror = Microsoft.DirectX.Plane.FromPointNormal(new Microsoft.DirectX.Vector3(m_Vertices[0].X, m_Vertices[0].Y, m_Vertices[0].Z), m_vecMirrorNormal);
            m_matReflect = Matrix.Identity;
            m_matReflect.Reflect(m_plnMirror);
        }

		/// <summary>
		/// At 0.001*pi per frame, the camera completes a full orbit every 2000 render calls.
		/// </summary>
		public static float camera_rotation_speed = 0.001f * (float) Math.PI;
		public float camera_rotation = 0.0f;
		public void render() {
			// The camera circles the Y axis in the XZ plane at the controller's distance, and its
			// height is left unchanged.
			camera.pos.X = camera_controller.cameraDistance * (float)Math.Cos(camera_rotation);
			camera.pos.Z = camera_controller.cameraDistance * (float)Math.Sin(camera_rotation);
			camera_rotation += camera_rotation_speed;

			Device device = DX9Device.Device;

            // This only enqueues the reflection pass; the texture is drawn when the command queue
            // runs the command.
            render_mirror(device);

			camera.apply(device);

			device.RenderState.Lighting = true;
			foreach (Light l in lights) {
				l.apply(device);
			}

			device.SamplerState[0].MinFilter = TextureFilter.Anisotropic;
			device.SamplerState[0].MagFilter = TextureFilter.Anisotropic;
			device.SamplerState[1].MinFilter = TextureFilter.Anisotropic;
			device.SamplerState[1].MagFilter = TextureFilter.Anisotropic;
			
			// always use scene graph to draw
			scenegraph.render(device);

			// sphere on columbus ring
            if (sphere == null) {
                defaultMaterial = device.Material;
                sphere = Microsoft.DirectX.Direct3D.Mesh.Sphere(device, 1, 10, 10);
            }
			Matrix sphere_transform = Matrix.Identity;
			// Transforms apply left to right: the sphere is moved 40 units along X and then spun
			// about Z and Y, so it orbits the origin at radius 40.
			sphere_transform.Multiply(Matrix.Translation(new Vector3(40, 0, 0)));
			sphere_transform.Multiply(Matrix.RotationZ(5*camera_rotation));
			sphere_transform.Multiply(Matrix.RotationY(2 * camera_rotation));

			device.Transform.World = sphere_transform;
			
			// The transform's translation row is the sphere's centre, so the point light travels
			// with the sphere.
			lights[1].position = new V3f(sphere_transform.M41, sphere_transform.M42, sphere_transform.M43);
			lights[1].direction = lights[1].position.Normalized();
            Material mtrl = new Material();
            mtrl.Emissive = Color.Red;
            device.Material = mtrl;
            device.RenderState.Lighting = true;
            device.SetTexture(0, null);
            device.SetTexture(1, null);
            sphere.DrawSubset(0);
            device.Material = defaultMaterial;
		}

		public void render_mirror(Device device)
		{
			init_mirror(device);

			Aardvark.Kernel.CommandQueue.Enqueue(new GeneralPurposeCommand(
				delegate(Aardvark.Command.CommandQueue q) {
					((MeshNode)scene["mirror"]).active = false;

					// The mirror node is hidden first so the quad is not drawn into its own
					// reflection texture.
					Microsoft.DirectX.Vector3 eye = new Microsoft.DirectX.Vector3(camera.pos.X, camera.pos.Y, camera.pos.Z);

					Microsoft.DirectX.Vector3 posA = eye - m_vecMirrorTL;
					// This is the signed distance of the eye from the mirror plane, which equals
					// the eye's height for init_mirror's quad; an eye on the plane or behind it
					// skips the pass.
					double distance = Microsoft.DirectX.Vector3.Dot(posA, m_vecMirrorNormal);
					if (distance <= 0.0) {
						Console.WriteLine("wrong mirror side!");
						return;
					}

					// Reflecting a translation to the eye leaves the mirrored eye in the
					// translation row; e.g. an eye at (x,10,z) gives reflect (x,-10,z).
					Microsoft.DirectX.Matrix m_matViewReflect = Microsoft.DirectX.Matrix.Translation(eye);
					m_matViewReflect.Multiply(m_matReflect);
					Microsoft.DirectX.Vector3 reflect = new Microsoft.DirectX.Vector3(m_matViewReflect.M41, m_matViewReflect.M42, m_matViewReflect.M43);

					Microsoft.DirectX.Matrix m_matViewRot = Microsoft.DirectX.Matrix.Translation(reflect);
					m_matViewRot = Microsoft.DirectX.Matrix.Multiply(m_matViewRot, m_matMirrorRotXY);
					m_matViewRot.Translate(-m_matViewRot.M41, -m_matViewRot.M42, -m_matViewRot.M43);

					Microsoft.DirectX.Direct3D.Viewport viewport = new Microsoft.DirectX.Direct3D.Viewport();
					viewport.Width = renderSurfaceSize;
					viewport.Height = renderSurfaceSize;
					viewport.MaxZ = 1.0f;

					rts.BeginScene(renderSurface, viewport);

					device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.AliceBlue, 1.0f, 0);

					// The view looks from the mirrored eye back at the real eye, perpendicular to
					// the mirror. With look (0,1,0) for init_mirror's quad, the two cross products
					// give (-1,0,0) and then (0,0,1), the mirror's up.
					Microsoft.DirectX.Vector3 look_direction = eye - reflect;

					look_direction.Normalize();
					Microsoft.DirectX.Vector3 reflect_up = Microsoft.DirectX.Vector3.Cross(look_direction, -m_vecMirrorUp);
					reflect_up = Microsoft.DirectX.Vector3.Cross(look_direction, reflect_up);
					reflect_up.Normalize();
					device.Transform.View = Matrix.LookAtLH(reflect, eye, reflect_up);

					Microsoft.DirectX.Matrix m_matMirrorOnScreen;
					// The rows are the mirror corners after m_matViewRot, and their X and Y
					// extents become the off-center frustum bounds; the near plane sits at
					// distance, where the mirrored eye meets the mirror plane.
					m_matMirrorOnScreen = Microsoft.DirectX.Matrix.Multiply(g_matMirrorOnXY, m_matViewRot);
					device.Transform.Projection = Microsoft.DirectX.Matrix.PerspectiveOffCenterLH(
						Min4f(m_matMirrorOnScreen.M11, m_matMirrorOnScreen.M21, m_matMirrorOnScreen.M31, m_matMirrorOnScreen.M41), Max4f(m_matMirrorOnScreen.M11, m_matMirrorOnScreen.M21, m_matMirrorOnScreen.M31, m_matMirrorOnScreen.M41),
						Min4f(m_matMirrorOnScreen.M12, m_matMirrorOnScreen.M22, m_matMirrorOnScreen.M32, m_matMirrorOnScreen.M42), Max4f(m_matMirrorOnScreen.M12, m_matMirrorOnScreen.M22, m_matMirrorOnScreen.M32, m_matMirrorOnScreen.M42),
						(float)distance, 1000f);

					device.RenderState.Lighting = true;
					foreach (Light l in lights) {
						l.apply(device);
					}

					scenegraph.render(device);

					rts.EndScene(Filter.None);

					((MeshNode)scene["mirror"]).active = true;
				}));
		}

		public void show_camera_frustums()
		{
			// The container is created and attached to the root only once, and later calls reuse
			// it.
			if (!scene.ContainsKey("cameras")) {
				scene["cameras"] = new SceneGraph("Renderer.cameras");
				scenegraph.children.Add((SceneGraph)scene["cameras"]);
			}

            Aardvark.Kernel.CommandQueue.Enqueue(new GeneralPurposeCommand(delegate (Aardvark.Command.CommandQueue q){
                SceneGraph frustums = (SceneGraph)scene["cameras"];
                // The command clears the container and refills it from every camera on each run,
                // so repeated calls do not pile up frustum meshes.
                frustums.children.Clear();
                foreach (KeyValuePair<string, Camera> entry in cameras) {
                    MeshNode mn = new MeshNode(entry.Key);
                    mn.set_mesh(entry.Value.get_mesh());
                    frustums.children.Add(mn);
                }
                Aardvark.Kernel.NeedProcessing = true;
            }));	    
		}

        /// <summary>
        /// Returns the largest of four values by pairwise comparison, e.g. (3, -1, 7, 2) gives 7;
        /// render_mirror pairs it with Min4f to get the frustum bounds.
        /// </summary>
        float Max4f(float a, float b, float c, float d) {
            float max;
            if (a > b) {
                if (a > c) {
                    max = a > d ? a : d;
                } else {
                    max = c > d ? c : d;
                }
            } else {
                if (b > c) {
                    max = b > d ? b : d;
                } else {
                    max = c > d ? c : d;
                }
            }
            return max;
        }

        /// <summary>
        /// Returns the smallest of four values, e.g. (3, -1, 7, 2) gives -1.
        /// </summary>
        float Min4f(float a, float b, float c, float d) {
            float min;
            if (a < b) {
                if (a < c) {
                    min = a < d ? a : d;
                } else {
                    min = c < d ? c : d;
                }
            } else {
                if (b < c) {
                    min = b < d ? b : d;
                } else {
                    min = c < d ? c : d;
                }
            }
            return min;
        }
        public Microsoft.DirectX.Direct3D.Mesh sphere;
        public Material defaultMaterial;
    }
}
