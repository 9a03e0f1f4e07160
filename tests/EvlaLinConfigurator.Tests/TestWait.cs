using System;
using System.Threading;
using Xunit;

namespace EvlaLinConfigurator.Tests
{
    /// <summary>
    /// Waits for what the simulated controllers and the program's threads do in their own time.
    /// </summary>
    internal static class TestWait
    {
        /// <summary>
        /// Polls Condition every 50 ms until it holds; fails once TimeoutMs have passed, or as soon
        /// as Check fails between two polls.
        /// </summary>
        public static void WaitFor(Func<bool> Condition, int TimeoutMs, Action Check = null)
        {
            var end = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
            while (!Condition())
            {
                Check?.Invoke();
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
