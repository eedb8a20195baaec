/*
 * Times one interval with a Stopwatch: Start resets and restarts it, Stop freezes it, and Duration
 * reads elapsed seconds, still growing until Stop.
 */
using System.Diagnostics;

namespace Aardvark.Util {
    public class HighPerfTimer {
        private Stopwatch m_watch = new Stopwatch();

        public void Start() {
            m_watch.Reset();
            m_watch.Start();
        }

        public void Stop() {
            m_watch.Stop();
        }

        /// <summary>
        /// Seconds between the last Start and Stop.
        /// </summary>
        public double Duration {
            get { return m_watch.Elapsed.TotalSeconds; }
        }
    }
}
