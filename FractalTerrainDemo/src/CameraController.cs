/*
 * Turns mouse input into camera moves. A left-button drag shifts the camera's x and y by the pixel
 * offset, and the wheel changes a distance that update writes into the camera's z. Every change
 * goes through update, which stores a yaw/pitch rotation on the camera, raises
 * event_camera_changed with the camera as data and flags the kernel for processing. MouseDown must
 * arm the drag before MouseMove does anything.
 */
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Sharp3D.Math.Core;

using Aardvark;

namespace FractalTerrainDemo
{
    public delegate void Event(object sender, object data);

    public class CameraController
    {
        public Camera camera;
        private Point lastMouseLocation = Point.Empty;
        private bool leftMouseDown = false;
        public event Event event_camera_changed;
        /// <summary>
        /// None of the handlers here changes yaw or pitch; update only turns them into
        /// camera.rotation_yaw_pitch_roll.
        /// </summary>
        public float yaw;
        public float pitch;
        public float cameraDistance = 100;
        public float cameraSpeed = 500.0f;
        
        public CameraController(Camera c)
        {
            this.camera = c;
            // Replaces the camera's position at once; z stays 68 until the first update sets it to
            // cameraDistance.
            c.pos = new V3f(2, 41, 68);
        }

        public void update()
        {
            if (camera == null)
            {
                return;
            }

            camera.pos.m_z = cameraDistance;
            camera.rotation_yaw_pitch_roll = Matrix.RotationYawPitchRoll(yaw, pitch, 0);
            if (event_camera_changed != null)
            {
                event_camera_changed(this, camera);
            }
                
            Kernel.NeedProcessing = true;
        }

        public void MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                leftMouseDown = true;
                lastMouseLocation = e.Location;
            }
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (leftMouseDown)
            {
                Point diff = new Point(
                       e.Location.X - lastMouseLocation.X,
                       e.Location.Y - lastMouseLocation.Y);

                // One world unit per pixel: a drag from (100,100) to (103,98) adds (3,-2,0). Y is
                // then held at 0.5 or above.
                camera.pos += new V3f(diff.X, diff.Y, 0);
                if (camera.pos.Y <= 0.5)
                {
                    camera.pos.Y = 0.5f;
                }
                update();
                lastMouseLocation = e.Location;
            }
        }

        public void MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                leftMouseDown = false;
            }
        }

        public void MouseWheel(object sender, MouseEventArgs e)
        {
            // A wheel notch with Delta 120 moves the distance by 120/500 = 0.24. The distance
            // never goes below zero.
            cameraDistance += e.Delta / cameraSpeed;
            if (cameraDistance < 0)
            {
                cameraDistance = 0;
            }
            update();
        }

    }
}
