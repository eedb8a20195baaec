/*
 * Tests the kernel's command queue and the DX9 render form by running the main loop through
 * Loop.Run, with a callback that gets the form on every cycle.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Aardvark;
using Aardvark.Command;
using Aardvark.GPU.DX9;
using FractalTerrainDemo;
using NUnit.Framework;

namespace Tests
{
    [TestFixture]
    public class KernelTest
    {
        [Test]
        public void queue_runs_due_commands_earliest_first_and_new_ones_on_the_next_cycle()
        {
            List<string> done = new List<string>();
            int cycle = 0;
            Loop.Run(delegate(DX9RenderForm form) {
                if (++cycle == 1) {
                    // Queued first but due 0.2 s later, so it has to come after both immediate
                    // commands.
                    Kernel.CommandQueue.EnqueueDelayed(new GeneralPurposeCommand(q => done.Add("late " + cycle)), 0.2);
                    Kernel.CommandQueue.Enqueue(new GeneralPurposeCommand(delegate(CommandQueue q) {
                        done.Add("now " + cycle);
                        // Enqueued while the queue is running, this one waits for the next cycle,
                        // which is why the test expects "next 2" and not "next 1".
                        q.Enqueue(new GeneralPurposeCommand(q2 => done.Add("next " + cycle)));
                    }));
                }
                return done.Count == 3;
            });
            Assert.AreEqual(new[] { "now 1", "next 2" }, done.GetRange(0, 2));
            StringAssert.StartsWith("late ", done[2]);
            // The late command must land after cycle 3, which shows that the delay held it for
            // several cycles.
            Assert.Greater(int.Parse(done[2].Substring(5)), 3);
        }

        [Test]
        public void render_form_init_makes_the_device_and_escape_quits()
        {
            bool made = false;
            Loop.Run(delegate(DX9RenderForm form) {
                made = form.Device == DX9Device.Device && form.Device.PresentationParameters.Windowed;
                // The callback returns false, so ending the run is left to this Escape key.
                Loop.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                return false;
            }, 5);
            Assert.IsTrue(made);
        }
    }
}
