/*
 * Checks edge cases of the bounded queue, the self-growing circular buffer, the stopwatch history
 * and the inline timer: overflow, zero capacity, removal when empty, a negative size and a timer
 * built already timed out.
 */
using CalriRa.Collections;
using CalriRa.TellaTro.Units;
using CalriRa.Timers;
using Xunit;

namespace CalriRa.Tests
{
    public class QueueAndTimerTests
    {
        [Fact]
        public void QueueWithMaxSizeDropsTheOldest()
        {
            // At most two items are held, so the third enqueue drops 1 and dequeue returns 2.
            var queue = new MultithreadedQueue<int>(2);
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);
            Assert.Equal(new[] { 2, 3 }, queue.ToArray());
            Assert.Equal(2, queue.BlockingDequeue());
        }

        [Fact]
        public void CircularBufferGrowsFromEmptyAndRefusesRemovingFromEmpty()
        {
            // A zero size forces growth on the first add; removal when empty throws and leaves
            // Count at zero.
            var buffer = CircularBuffer<int>.NewCircularBufferResizeWhenFull(0, 0);
            buffer.AddToEnd(1);
            buffer.AddToEnd(2);
            Assert.Equal(new[] { 1, 2 }, buffer.ToArray());
            Assert.Equal(2, buffer.RemoveFromEnd());
            Assert.Equal(1, buffer.RemoveFromBeginning());
            Assert.Throws<System.Exception>(() => buffer.RemoveFromEnd());
            Assert.Throws<System.Exception>(() => buffer.RemoveFromBeginning());
            Assert.Equal(0, buffer.Count);
        }

        [Fact]
        public void StopWatchHistoryWithNegativeSizeKeepsNothing()
        {
            // The -1 size is accepted, and a checkpoint then stores nothing.
            var history = new ETStopWatchHistory(-1, true);
            history.CheckPoint();
            Assert.Empty(history.ToArray());
        }

        [Fact]
        public void TimerBuiltTimedOutReportsOnceAfterStart()
        {
            // Timed out from construction, it reports nothing before Start, then reports once,
            // then resets.
            var timer = new InlineTimer(Time.FromHours(1), true);
            Assert.False(timer.CheckAndResetToZero());
            timer.Start();
            Assert.True(timer.CheckAndResetToZero());
            Assert.False(timer.CheckAndResetToZero());
        }
    }
}
