using System;
using System.Diagnostics;
using System.Globalization;

using Aardvark.Command;

namespace Aardvark.Commands {
    /// <summary>
    /// Counts the kernel's cycles by enqueueing itself again on each one, and writes the rate to
    /// standard output once a second, until stopped.
    /// </summary>
    public class MeasureFramerate : ICommand {
        private bool m_stopped = false;
        private int m_cycles = 0;
        private Stopwatch m_watch = Stopwatch.StartNew();

        public void Stop() {
            m_stopped = true;
        }

        public void Do(CommandQueue q) {
            if (m_stopped) return;
            m_cycles++;
            double seconds = m_watch.Elapsed.TotalSeconds;
            if (seconds >= 1.0) {
                Console.WriteLine("fps: " + (m_cycles / seconds).ToString("0.0", CultureInfo.InvariantCulture));
                m_cycles = 0;
                m_watch.Reset();
                m_watch.Start();
            }
            q.Enqueue(this);
        }
    }
}
