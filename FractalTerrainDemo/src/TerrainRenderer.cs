using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX.Direct3D;

using Aardvark.GPU.DX9;
using Aardvark.Sdk;
using Aardvark.Util; // for HighPerfTimer

namespace FractalTerrainDemo
{
    /// <summary>
    /// Holds camera, rotation and fill mode for one scene and draws every geometry set in the list
    /// each frame.
    /// </summary>
    public class TerrainRenderer
    {
        // the mode to fill the scene with
        public FillMode fillmode;

        // the scene`s geometry
        private List<ISimpleGeometricSet> geometry;

        // high precision timer
        private HighPerfTimer m_timer;

        // rotation parameters
        private float m_yaw = 0;
        /// <summary>
        /// Yaw and pitch are radians fed straight to RotationYawPitchRoll; neither is clamped, so
        /// repeated dragging keeps adding.
        /// </summary>
        private float m_pitch = 0;
        private bool m_leftMouseDown = false;
        private Point m_lastMouseLocation = System.Drawing.Point.Empty;

        // camera settings
        private float m_cameraDistance = 8;
        /// <summary>
        /// Divides the wheel delta, so one standard notch of 120 moves the camera by 0.24 units.
        /// </summary>
        private float m_cameraSpeed = 500;
        
        public TerrainRenderer()
        {
            geometry = new List<ISimpleGeometricSet>();

            m_timer = new HighPerfTimer();
            m_timer.Start();
            
            fillmode = FillMode.Solid;
        }

        /// <summary>
        /// Replaces the whole scene with one mesh, dropping what was added before.
        /// </summary>
        public void set_geometry(Mesh mesh)
        {
            // clear old geometry 
            geometry.Clear();
            add_geometry(mesh);
        }

        /// <summary>
        /// Puts the mesh into the geometry list as a geometry set, which Render draws from then on,
        /// and flags the kernel for redrawing.
        /// </summary>
        public void add_geometry(Mesh mesh)
        {
            geometry.Add(MeshNode.compile_geometry(mesh));

            Aardvark.Kernel.NeedProcessing = true;
        }

        public void Render()
        {
            Device device = DX9Device.Device;

            // setup projection matrix...
            device.Transform.Projection = Microsoft.DirectX.Matrix.PerspectiveFovLH((float)(Math.PI / 4), Aardvark.Kernel.RenderForm.AspectRatio, 1.0f, 100.0f);
            // The camera sits on the +Z axis looking back at the origin, so a larger distance
            // zooms out.
            device.Transform.View = Microsoft.DirectX.Matrix.LookAtLH(new Microsoft.DirectX.Vector3(0.0f, 0.0f, m_cameraDistance), new Microsoft.DirectX.Vector3(0.0f, 0.0f, 0.0f), new Microsoft.DirectX.Vector3(0.0f, 1.0f, 0.0f));
            device.Transform.World = Microsoft.DirectX.Matrix.RotationYawPitchRoll(m_yaw, m_pitch, 0);

            // ... and turn on the lights...
            device.RenderState.Lighting = true;
            // The light points along -Z, toward the scene from the camera side, so faces turned to
            // the viewer are lit.
            device.Lights[0].Type = LightType.Directional;
            device.Lights[0].Ambient = Color.DarkGray;
            device.Lights[0].Diffuse = Color.White;
            device.Lights[0].Direction = new Microsoft.DirectX.Vector3(0f, 0f, -1f);
            device.Lights[0].Enabled = true;
            
            // ...setup the fill mode...
            device.RenderState.FillMode = fillmode;
            
            // ...specifiy which faces to cull...
            device.RenderState.CullMode = Cull.CounterClockwise;

            // ...and draw the scene
            foreach (ISimpleGeometricSet innerGeometry in geometry)
            {
                // The cast throws if a geometry set of another kind is ever put in the list.
                ((DX9SimpleGeometricSet)innerGeometry).Render();
            }
        }

        public void MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_leftMouseDown = true;
                // Remembering the press point lets the first move measure from here rather than
                // from a stale position.
                m_lastMouseLocation = e.Location;
            }
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (m_leftMouseDown)
            {
                // Movement is relative to the last event, not to the press point, so each event
                // adds only its own step.
                Point movement = new Point(e.Location.X - m_lastMouseLocation.X, e.Location.Y - m_lastMouseLocation.Y);

                // 0.02 radians per pixel: a 50 pixel drag turns the terrain by one radian.
                m_yaw += (float)(movement.X *0.02);
                m_pitch += (float)(movement.Y *0.02);

                // activate 3D rendering
                Aardvark.Kernel.NeedProcessing = true;

                // Updating the last location is what keeps each step incremental; without it
                // rotation would grow with every event.
                m_lastMouseLocation = e.Location;
            }
        }

        public void MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_leftMouseDown = false;
            }
        }

        public void MouseWheel(object sender, MouseEventArgs e)
        {
            // Float division because m_cameraSpeed is a float; an int divisor would drop every
            // step below one notch to zero.
            m_cameraDistance += e.Delta / m_cameraSpeed;
            // Keeps the camera in front of the origin: a step that would reach it or pass through
            // to the other side is undone.
            if (m_cameraDistance <= 0)
            {
                m_cameraDistance -= e.Delta / m_cameraSpeed;
            }

            // activate 3D rendering
            Aardvark.Kernel.NeedProcessing = true;
        }
    }
}
