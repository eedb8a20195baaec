/*
 * Describes a perspective viewpoint (field of view, near and far distances, position, target, up)
 * and turns it into one of two things: Direct3D projection and view matrices, or a wireframe mesh
 * of its viewing volume. The constructor fixes the camera-to-world rotation once, from the initial
 * directions. get_mesh builds the volume in camera space, rotates it with that rotation and shifts
 * it by pos. apply instead recomputes up from the current target every time it is called. The
 * three presets place the camera 10 units out along an axis, aimed at the origin.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Sharp3D.Math.Core;
using Aardvark;

namespace FractalTerrainDemo
{
    /// <summary>
    /// Signature for a callback that receives the Direct3D device.
    /// </summary>
    public delegate void FSetup(Device device);

    public class Camera
    {
        public V3f[] vertices;
        public V3f[] normals;
        public int[] indices;
        /// <summary>
        /// Supplies the aspect ratio on demand. The constructor sets it to read the render form's
        /// current value on every call, so a resized window is picked up.
        /// </summary>
        public RatioFunction calc_ratio;
        public float aperture;
        public float zNear;
        public float zFar;
        public V3f pos;
        public V3f lookAt;
        public V3f up;
        public float ratio {
            get
            {
                return calc_ratio();
            }
        }

        public delegate float RatioFunction();

        public static Camera TopView {
            get {
                return new Camera(
                    (float)Math.PI / 4,
                    1,
                    100,
                    new V3f(0, 0, 10),
                    new V3f(0, 0, 0),
                    new V3f(0, 1, 0));
            }
        }

        public static Camera FrontView
        {
            get
            {
                return new Camera(
                    (float)Math.PI / 4,
                    1,
                    100,
                    new V3f(10, 0, 0),
                    new V3f(0, 0, 0),
                    new V3f(0, 0, 1));
            }
        }

        public static Camera LeftView
        {
            get
            {
                return new Camera(
                    (float)Math.PI / 4,
                    1,
                    100,
                    new V3f(0, 10, 0),
                    new V3f(0, 0, 0),
                    new V3f(0, 0, 1));
            }
        }
        /// <summary>
        /// Built only in the constructor, so later changes to pos or lookAt don't turn the mesh
        /// that get_mesh produces.
        /// </summary>
        public M33f to_world;
        /// <summary>
        /// Written by CameraController.update; neither apply nor get_mesh reads it.
        /// </summary>
        public Matrix rotation_yaw_pitch_roll;

        public Camera(float aperture, float zNear, float zFar, V3f pos, V3f lookAt, V3f up)
        {
            this.aperture = aperture;      
            this.zNear = zNear;            
            this.zFar = zFar;              
            this.pos = pos;                
            this.lookAt = lookAt;          
            this.up = up;   
            this.calc_ratio = delegate() {
                return Kernel.RenderForm.AspectRatio;
            };

            V3f up_dir = new V3f(up);
            up_dir.Normalize ();
            V3f view_dir = lookAt - pos;
            view_dir.Normalize ();
            // Crossing up with the view direction gives the third axis. The three axes are only
            // mutually perpendicular when the given up is already perpendicular to the view.
            V3f right_dir = V3f.CrossProduct (up_dir, view_dir);
            
            to_world = new M33f(right_dir, up_dir, view_dir);
        }

        public Camera Clone()
        {
            // MemberwiseClone copies fields shallowly. pos and lookAt are then replaced with their
            // own clones, so in-place edits to the copy's position or target don't reach this
            // camera.
            Camera result = (Camera)this.MemberwiseClone();
            result.pos = pos.Clone();
            result.lookAt = lookAt.Clone();
            return result;
        }

        /// <summary>
        /// Aims at the stored lookAt and ignores the stored up, rebuilding it from the view
        /// direction.
        /// </summary>
        public void apply(Device device) 
        {


            V3f view = lookAt - pos;
            view.Normalize();
            // Rebuilds up perpendicular to the view, within the plane of the view and the Y axis.
            // For TopView, view (0,0,-1) crossed with Y gives (1,0,0); view crossed with that
            // gives (0,-1,0), which negates to (0,1,0). The stored up field is overwritten.
            up = V3f.CrossProduct(view, V3f.YAxis);
            up = -V3f.CrossProduct(view, up);
            up.Normalize();

            // Reads the form's aspect ratio directly rather than through calc_ratio.
            device.Transform.Projection = Matrix.PerspectiveFovLH(aperture, Kernel.RenderForm.AspectRatio, zNear, zFar);

            device.Transform.View = Matrix.LookAtLH(to_Vector3(pos), to_Vector3(lookAt), to_Vector3(up));
        }

        public Mesh get_mesh()
        {
            float half_ap = aperture / 2;

            // sin/cos is the tangent of half the aperture, giving the half-heights of the slices
            // at zNear and zFar. With PI/4, zNear 1 and zFar 100 these are about 0.414 and 41.4.
            // At ratio 1.5 the half-widths are about 0.621 and 62.1.
            float h_near = (float)(Math.Sin(half_ap) * zNear / Math.Cos(half_ap));
            float w_near = h_near * ratio;

            float h_far = (float)(Math.Sin(half_ap) * zFar / Math.Cos(half_ap));
            float w_far = h_far * ratio;

            // The apex sits at the eye. The near and far corners lie along +z, the forward axis of
            // Direct3D's left-handed view space.
            V3f p0 = new V3f(0, 0, 0);
            V3f p1 = new V3f(w_near, h_near, zNear);
            V3f p2 = new V3f(-w_near, h_near, zNear);
            V3f p3 = new V3f(-w_near, -h_near, zNear);
            V3f p4 = new V3f(w_near, -h_near, zNear);

            V3f p5 = new V3f(w_far, h_far, zFar);
            V3f p6 = new V3f(-w_far, h_far, zFar);
            V3f p7 = new V3f(-w_far, -h_far, zFar);
            V3f p8 = new V3f(w_far, -h_far, zFar);

            vertices = new V3f[] { p0, p1, p2, p3, p4, p5, p6, p7, p8 };
            transform(vertices, to_world);
            // Eight triangles fan out from the apex: four to the edges of the near rectangle and
            // four to the edges of the far one. The rectangles themselves are not filled.
            indices = new int[] {0, 2, 1,
                                 0, 3, 2,
                                 0, 4, 3,
                                 0, 1, 4,
                                 0, 6, 5,
                                 0, 7, 6,
                                 0, 8, 7,
                                 0, 5, 8};

            return new Mesh()
            {
                vertexArray = vertices,
                indexArray = indices,
                normalArray = new V3f[9],
                colorArray = new C4b[9],
                primitiveMode = Aardvark.Sdk.PrimitiveMode.TriangleList,
                setup = delegate(Device device)
                {
                    // With wireframe and culling off, every triangle's edges are drawn whichever
                    // way its winding faces.
                    device.RenderState.FillMode = FillMode.WireFrame;
                    device.RenderState.CullMode = Cull.None;
                }
            };

        }

        private Vector3 to_Vector3(V3f v)
        {
            return new Vector3(v.m_x, v.m_y, v.m_z);
        }

        /// <summary>
        /// Rotates each point by matrix and adds pos, writing back into the array in place. The
        /// parameter hides the vertices field, though get_mesh passes that same field in.
        /// </summary>
        private void transform(V3f[] vertices, M33f matrix)
        {
            int i = 0;
            foreach (V3f v in vertices)
            {
                V3f p = matrix * v;
                vertices[i].m_x = p.m_x + pos.m_x;
                vertices[i].m_y = p.m_y + pos.m_y;
                vertices[i++].m_z = p.m_z + pos.m_z;
            }
        }
    }
}
