using CalriRa.TellaTro.Units;
using System.Diagnostics;

namespace CalriRa.Timers
{
    /// <summary>
    /// An inline timer to replace system timers that cause problems with threading, etc. This timer reports when a specified time-out has passed since the last call to the timer's start/reset. To achieve this, the <see cref="CheckAndResetToZero"/> method should be called periodically, e.g. inside a loop.
    /// </summary>
    public struct InlineTimer
    {
        /// <summary>
        /// The timestamp of the last start, reset or check.
        /// </summary>
        private long _lastTicks;

        /// <summary>
        /// Remaining ticks until the next timeout. Overshoot carries over into the next period, so
        /// the average period stays at the timeout.
        /// </summary>
        private long _checkValue;
        private readonly long _timeout;
        /// <summary>
        /// While false, every check returns false, even when the timer was constructed as already
        /// timed out.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeout">Timeout is the time in ticks between modulo (wrap around) on late calls to <see cref="CheckAndResetToZero"/>.</param>
        public InlineTimer(Time timeout)
        {
            _lastTicks = Stopwatch.GetTimestamp();
            _timeout = timeout.TotalStopwatchTicks;
            // A new timer does not run until Start is called, and Start does not reset this value.
            _checkValue = _timeout;
            _started = false;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="timeout">Timeout is the time in ticks between modulo (wrap around) on late calls to <see cref="CheckAndResetToZero"/>.</param>
        /// <param name="startAsTimedOut">if true, the next call to <see cref="CheckAndResetToZero"/> will return true.</param>
        public InlineTimer(Time timeout, bool startAsTimedOut)
        {
            _lastTicks = Stopwatch.GetTimestamp();
            _timeout = timeout.TotalStopwatchTicks;
            if (startAsTimedOut)
            {
                // Zero makes the first check after Start report a timeout at once.
                _checkValue = 0;
            }
            else
            {
                _checkValue = _timeout;
            }
            _started = false;
        }

        /// <summary>
        /// Start the timer.
        /// </summary>
        public void Start()
        {
            // Start resets the time reference but keeps _checkValue, so a timeout pending from
            // construction or from an earlier period is kept.
            _lastTicks = Stopwatch.GetTimestamp();
            _started = true;
        }

        /// <summary>
        /// Stop the timer. <see cref="CheckAndResetToZero"/> will always return false after the stop.
        /// </summary>
        public void Stop()
        {
            _started = false;
        }

        /// <summary>
        /// Reset timer.
        /// </summary>
        public void Reset()
        {
            _lastTicks = Stopwatch.GetTimestamp();
            _checkValue = _timeout;
        }

        /// <summary>
        /// Returns timeout of this timer.
        /// </summary>
        public Time Timeout
        {
            get
            {
                return Time.FromStopwatchTicks(_timeout);
            }
        }

        /// <summary>
        /// Returns the time till the next timeout if the timer has been started, else returns Time.Empty.
        /// </summary>
        public Time CurrentTimeToGo
        {
            get
            {
                if (!_started)
                {
                    return Time.Empty;
                }
                // This can be negative when the timeout has already passed but no check has been
                // made yet.
                return Time.FromStopwatchTicks(_checkValue - (Stopwatch.GetTimestamp() - _lastTicks));
            }
        }

        /// <summary>
        /// Returns the estimated time left after last call to <see cref="CheckAndResetToZero"/>.
        /// </summary>
        public Time LastCheckedTimeLeft
        {
            get
            {
                return Time.FromStopwatchTicks(_checkValue);
            }
        }

        /// <summary>
        /// Checks if the time-out has been exceeded since the last call to the timer's start/reset or this method.
        /// </summary>
        /// <returns>Returns true if the timeout has been exceeded, false on the timer being stopped, not started or on the time-out being non-zero and positive (not reached).</returns>
        public bool CheckAndResetToZero()
        {
            if (!_started)
            {
                return false;
            }
            long currTicks = Stopwatch.GetTimestamp();
            long reduceTicks = currTicks - _lastTicks;
            _lastTicks = currTicks;
            // Subtracting the elapsed time instead of comparing against a fixed deadline lets
            // leftover time carry into the next period.
            _checkValue -= reduceTicks;
            if (_checkValue <= 0)
            {
                // Worked example: with a 100-tick timeout and a check 130 ticks after the last
                // one, _checkValue becomes -30 + 100 = 70, so the next timeout follows 70 ticks
                // later.
                _checkValue += _timeout;
                // When more than one whole period was missed, the backlog is dropped so that only
                // one timeout is reported and the next check fires at once.
                if (_checkValue < 0)
                {
                    _checkValue = 0;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as CheckAndResetToZero, except that a backlog of up to half a timeout is kept. The
        /// next period is then shortened to make up for it, and only larger overruns are clamped to
        /// zero.
        /// </summary>
        public bool CheckAndDoNotResetToZero()
        {
            if (!_started)
            {
                return false;
            }
            long currTicks = Stopwatch.GetTimestamp();
            long reduceTicks = currTicks - _lastTicks;
            _lastTicks = currTicks;
            _checkValue -= reduceTicks;
            if (_checkValue <= 0)
            {
                _checkValue += _timeout;
                // Example with a timeout of 100: a result of -40 is kept, so the following timeout
                // comes due immediately and the schedule catches up, while -60 is cleared to 0.
                if (_checkValue < -(_timeout / 2))
                {
                    _checkValue = 0;
                }
                return true;
            }
            return false;
        }
    }
}
