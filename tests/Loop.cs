using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Aardvark;
using Aardvark.Command;
using Aardvark.GPU.DX9;
using FractalTerrainDemo;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// Runs the kernel's loop on a new render form, as the program does, for the commands a test
    /// enqueues.
    /// </summary>
    public static class Loop
    {
        /// <summary>
        /// Runs `step` on each cycle until it answers true, then closes the form. Fails the test
        /// when `seconds` pass first; an exception in the loop ends it and the test.
        /// </summary>
        public static DX9RenderForm Run(Func<DX9RenderForm, bool> step, double seconds = 20)
        {
            DX9RenderForm form = new DX9RenderForm();
            form.Show();
            form.Init();
            Stopwatch watch = Stopwatch.StartNew();
            bool running = true;
            GeneralPurposeCommand command = null;
            command = new GeneralPurposeCommand(delegate(CommandQueue q) {
                // A loop ended by Application.Exit leaves this command to the next loop.
                if (!running) return;
                if (step(form) || watch.Elapsed.TotalSeconds > seconds) {
                    form.Close();
                } else {
                    q.Enqueue(command);
                }
            });
            Kernel.CommandQueue.Enqueue(command);
            Kernel.Run(form);
            running = false;
            Assert.Less(watch.Elapsed.TotalSeconds, seconds, "the loop timed out");
            return form;
        }

        /// <summary>
        /// A device made by a render form's Init, which is also the kernel's render form.
        /// </summary>
        public static Microsoft.DirectX.Direct3D.Device Device()
        {
            DX9RenderForm form = new DX9RenderForm();
            form.Init();
            Kernel.RenderForm = form;
            return form.Device;
        }

        /// <summary>
        /// Raises one of a control's events as Windows Forms does for user input, e.g. OnKeyDown.
        /// </summary>
        public static void Raise(Control control, string onEvent, EventArgs e)
        {
            typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }
    }
}
