/*
 * Hosts a Direct3D 9 device in a Windows Forms window and drives its frames. Init creates the
 * device for this form, windowed or fullscreen according to properties set beforehand, and
 * publishes it through DX9Device.Device. Each paint raises RenderingRequired. PreRender clears and
 * begins a scene and PostRender ends and presents it, so drawing belongs between the two calls.
 * Pressing Escape exits the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Aardvark.Sdk;

namespace Aardvark.GPU.DX9 
{
    public class DX9RenderForm : System.Windows.Forms.Form, IRenderForm
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Read only when the device is created, so changing it after Init does not affect the
        /// existing device.
        /// </summary>
        private bool m_fullscreen = false;
        private Size m_fullscreenSize = new Size(800, 600);
        private Color m_backgroundColor = Color.GreenYellow;
        /// <summary>
        /// Backing delegate for the event's explicit accessors; OnPaint invokes it.
        /// </summary>
        private EventHandler RenderingRequiredEvent = null;
        private Device m_device = null;

        public DX9RenderForm()
        {
            InitializeComponent();

            // Lets the form receive Escape before any child control that has focus.
            KeyPreview = true;
            KeyDown += new KeyEventHandler(DX9RenderForm_KeyDown);
            // A click takes the keyboard focus: under Mono it does not move by itself from another
            // form's text box to a form without focusable controls.
            MouseDown += delegate { Focus(); };

            this.Width = 800;
            this.Height = 600;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                // The device goes with the form, and the holder lets go of it unless another
                // form's device has taken its place.
                if (m_device != null)
                {
                    m_device.Dispose();
                    if (DX9Device.Device == m_device) DX9Device.Device = null;
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "DX9RenderForm";
        }

        private void DX9RenderForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Application.Exit closes every form of the application, not only this one.
                Application.Exit();
            }
        }

        public bool Fullscreen
        {
            get { return m_fullscreen; }
            set { m_fullscreen = value; }
        }

        public int FullscreenWidth
        {
            get { return m_fullscreenSize.Width; }
            set { m_fullscreenSize.Width = value; }
        }

        public int FullscreenHeight
        {
            get { return m_fullscreenSize.Height; }
            set { m_fullscreenSize.Height = value; }
        }

        public float AspectRatio
        {
            // Width and Height are the form's outer size, borders and caption included, so the
            // default 800×600 gives 1.333 rather than the client area's ratio.
            get { return (float)this.Width / this.Height; }
        }

        public void Init()
        {
            InitializeGraphics();
        }

        public void PreRender()
        {
            // Throws if Init has not created the device. Depth is reset to 1.0, the far plane, and
            // stencil to 0.
            Device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, m_backgroundColor, 1.0f, 0);
            Device.BeginScene();
        }

        public void PostRender()
        {
            Device.EndScene();
            Device.Present();
        }

        public event EventHandler RenderingRequired
        {
            add
            {
                // Adding and removing are serialized, but OnPaint reads the delegate without this
                // lock.
                lock (this)
                {
                RenderingRequiredEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    RenderingRequiredEvent -= value;
                }
            }
        }

        public Color BackgroundColor
        {
            get { return m_backgroundColor; }
            set { m_backgroundColor = value; }
        }

        protected void InitializeGraphics ()
        {
            // setting this style is not necessary, but makes the settings compatible
            // with those used by the TK
            SetStyle (ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);

            try
            {
                PresentParameters presentParams = new PresentParameters();
                // Matching the back buffer to adapter 0's current display format avoids a format
                // conversion at present time.
                Microsoft.DirectX.Direct3D.Format adapterFormat = Microsoft.DirectX.Direct3D.Manager.Adapters[0].CurrentDisplayMode.Format;

                // With Discard, back buffer contents are undefined after Present, so each frame
                // must be fully redrawn; PreRender's clear covers this.
                presentParams.SwapEffect = SwapEffect.Discard;
                presentParams.BackBufferFormat = adapterFormat;
				presentParams.EnableAutoDepthStencil = true;			// znear = 0, zfar = 1
                presentParams.AutoDepthStencilFormat = Microsoft.DirectX.Direct3D.DepthFormat.D24X8;

                if (m_fullscreen)
                {
                    presentParams.Windowed = false;
                    presentParams.BackBufferWidth = m_fullscreenSize.Width;
                    presentParams.BackBufferHeight = m_fullscreenSize.Height;
                }
                else
                {
                    // The back buffer width and height stay zero here, so Direct3D sizes the
                    // buffer from the window's client area.
                    presentParams.Windowed = true;
                }

                // Uses adapter 0 with hardware vertex processing; on hardware without it, creation
                // throws and the catch below reports it.
                m_device = new Device(
                    0,
                    DeviceType.Hardware,

                    this, 
                    CreateFlags.HardwareVertexProcessing, 
                    new PresentParameters[] { presentParams }
                );

                DX9Device.Device = m_device;
            }
            catch (DirectXException d3de)
            {
                // The error is shown and then rethrown, so Init's caller still sees the failure
                // and DX9Device.Device is not set.
                MessageBox.Show(d3de.ErrorString);
                throw;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // base.OnPaint is not called, so the form's ordinary Paint handlers do not run;
            // drawing happens only through RenderingRequired.
            if (RenderingRequiredEvent != null)
            {
                RenderingRequiredEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Null until Init has succeeded.
        /// </summary>
        public Device Device
        {
            get { return m_device; }
        }
    }
}
