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
            var queue = new MultithreadedQueue<int>(2);
            queue.Enqueue(1);
            queue.Enqueue(2);
            // With a maximum size of 2, adding 3 drops 1.
            queue.Enqueue(3);
            Assert.Equal(new[] { 2, 3 }, queue.ToArray());
            Assert.Equal(2, queue.BlockingDequeue());
        }

        [Fact]
        public void TimerBuiltTimedOutReportsOnceAfterStart()
        {
            var timer = new InlineTimer(Time.FromHours(1), true);
            // A timer built timed out still reports nothing before Start.
            Assert.False(timer.CheckAndResetToZero());
            timer.Start();
            Assert.True(timer.CheckAndResetToZero());
            // The first true reset it to zero, so a full hour must pass before the next true.
            Assert.False(timer.CheckAndResetToZero());
        }
    }
}
