using CalriRa.TellaTro.Units;
using System.Collections.Generic;
using System.Diagnostics;

namespace CalriRa.Timers
{
    /// <summary>
    /// Simplified stopwatch for measuring execution time
    /// </summary>
    public class ETStopWatchHistory
    {
        /// <summary>
        /// For storing the times of the checkpoints taken. This list is cleared when <see cref="Clear"/> is called.
        /// </summary>
        private readonly List<Time> _times;

        /// <summary>
        /// Upper bound on how many checkpoint times are kept; once it is exceeded the oldest
        /// entries are dropped first. A value of zero or less keeps nothing after a checkpoint.
        /// </summary>
        private readonly int _maxSize;
        private readonly Stopwatch _sw;

        /// <summary>
        /// Constructor. Allocates a System.Diagnostics.Stopwatch.
        /// </summary>
        public ETStopWatchHistory(int maxSize, bool run)
        {
            _times = new List<Time>();
            _sw = new Stopwatch();
            _maxSize = maxSize;

            if (run)
            {
                Start();
            }
        }

        /// <summary>
        /// Start stopwatch
        /// </summary>
        public void Start()
        {
            _sw.Start();
        }

        /// <summary>
        /// Stops, adds current time interval to list, resets and restarts the underlying stopwatch.
        /// </summary>
        public void CheckPoint()
        {
            _sw.Stop();
            // The stopwatch is stopped before reading so the recorded interval does not grow while
            // it is being stored.
            _times.Add(Time.FromStopwatchTicks(_sw.ElapsedTicks));
            _sw.Reset();
            // A loop rather than a single removal, so the list still shrinks to the bound if it
            // ever holds more than one surplus entry; a negative bound empties it.
            while (_times.Count > 0 && _times.Count > _maxSize)
            {
                _times.RemoveAt(0);
            }
            // Restarting here means each recorded time covers the span since the previous
            // checkpoint, not the total time since Start.
            _sw.Start();
        }

        /// <summary>
        /// Stop stopwatch
        /// </summary>
        public void Stop()
        {
            _sw.Stop();
        }

        /// <summary>
        /// Clear history
        /// </summary>
        public void Clear()
        {
            // Only the history is cleared; the running stopwatch keeps timing the current
            // interval.
            _times.Clear();
        }

        /// <summary>
        /// Returns the times taken since the last clear.
        /// </summary>
        /// <returns>Time array.</returns>
        public Time[] ToArray()
        {
            return _times.ToArray();
        }
    }
}
