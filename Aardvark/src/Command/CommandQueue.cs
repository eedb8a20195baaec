using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Aardvark.Command {
    public interface ICommand {
        void Do(CommandQueue q);
    }

    /// <summary>
    /// Commands waiting for the kernel's cycle; safe to fill from any thread.
    /// </summary>
    public class CommandQueue {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        // due time in seconds on s_clock, in the order of enqueueing
        private List<KeyValuePair<double, ICommand>> m_commands = new List<KeyValuePair<double, ICommand>>();

        /// <summary>
        /// The command runs on the next cycle.
        /// </summary>
        public void Enqueue(ICommand command) {
            EnqueueDelayed(command, 0);
        }

        /// <summary>
        /// The command runs on the first cycle after the given time has passed.
        /// </summary>
        public void EnqueueDelayed(ICommand command, double seconds) {
            lock (m_commands) {
                m_commands.Add(new KeyValuePair<double, ICommand>(s_clock.Elapsed.TotalSeconds + seconds, command));
            }
        }

        /// <summary>
        /// Runs the commands that are due, earliest first; commands they enqueue wait for the
        /// next call.
        /// </summary>
        internal void Process() {
            double now = s_clock.Elapsed.TotalSeconds;
            List<KeyValuePair<double, ICommand>> due;
            lock (m_commands) {
                due = m_commands.FindAll(c => c.Key <= now);
                m_commands.RemoveAll(c => c.Key <= now);
            }
            // OrderBy is stable: commands due at the same time keep their order
            foreach (KeyValuePair<double, ICommand> c in due.OrderBy(e => e.Key)) {
                c.Value.Do(this);
            }
        }
    }
}
