using System;
using System.Windows.Forms;

using Aardvark.Command;
using Aardvark.Sdk;

namespace Aardvark {
    /// <summary>
    /// The program's loop: runs the queued commands and draws a frame whenever processing is
    /// needed.
    /// </summary>
    public static class Kernel {
        public static event EventHandler OnRendering;

        /// <summary>
        /// Set from any thread to have the next cycle draw a frame; the cycle clears it.
        /// </summary>
        public static volatile bool NeedProcessing;

        public static readonly CommandQueue CommandQueue = new CommandQueue();

        public static IRenderForm RenderForm;

        /// <summary>
        /// Runs the Windows Forms loop until the form closes or the application exits. Each cycle
        /// of about 10 ms runs the due commands, then draws one frame if NeedProcessing is set.
        /// </summary>
        public static void Run(IRenderForm form) {
            RenderForm = form;
            form.RenderingRequired += delegate { NeedProcessing = true; };
            using (Timer cycle = new Timer()) {
                cycle.Interval = 10;
                cycle.Tick += delegate {
                    CommandQueue.Process();
                    // A command may have closed the form, and with it disposed its device.
                    if (NeedProcessing && !((Form)form).IsDisposed) {
                        NeedProcessing = false;
                        form.PreRender();
                        if (OnRendering != null) {
                            OnRendering(form, EventArgs.Empty);
                        }
                        form.PostRender();
                    }
                };
                cycle.Start();
                Application.Run((Form)form);
            }
        }
    }
}
