using System.Threading;

namespace CalriRa.ETThreading
{
    /// <summary>
    /// A flag set by one thread and taken by another. A default value is not invalidated.
    /// </summary>
    public struct InterlockedInvalidation
    {
        private int _invalidated;

        public void Invalidate()
        {
            Interlocked.Exchange(ref _invalidated, 1);
        }

        /// <summary>
        /// Returns whether the flag was set and clears it in the same atomic step.
        /// </summary>
        public bool IfInvalidatedClear()
        {
            return Interlocked.Exchange(ref _invalidated, 0) == 1;
        }
    }
}
