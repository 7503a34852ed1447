/*
 * Checks that CustomTimer runs its callback on the main thread, can be stopped from inside that
 * callback, and counts again after a later Start. Start and every read of the shared counters go
 * through HostPlatform.InvokeAsync, so they run on the same thread as the ticks.
 */
using System;
using System.Threading.Tasks;
using RaldeVik.Shared;
using RaldeVik.Stubs.Host;
using Xunit;

namespace RaldeVik.Tests
{
    public class CustomTimerTests
    {
        /// <summary>
        /// The send-code countdown: it ticks on the main thread, stops itself at zero, and runs
        /// again on the next Start.
        /// </summary>
        [Fact]
        public async Task CountsDownOnTheMainThread_StopsFromItsCallback_AndRestarts()
        {
            HostPlatform.Init();
            int left = 3;
            int ticks = 0;
            bool offMainThread = false;
            CustomTimer timer = null;
            timer = new CustomTimer(TimeSpan.FromMilliseconds(20), () =>
            {
                // The flag only ever turns on, so a single tick off the main thread fails the last
                // assertion.
                offMainThread |= !HostPlatform.IsMainThread;
                ticks++;
                if (--left == 0)
                {
                    timer.Stop();
                }
            });

            await HostPlatform.InvokeAsync(timer.Start);
            Assert.True(HostPlatform.WaitUntil(() => left == 0, 5000));
            // The pause gives a timer that did not stop time for several more 20 ms ticks, so an
            // exact count of 3 shows Stop held.
            await Task.Delay(200);
            Assert.Equal(3, await HostPlatform.InvokeAsync(() => ticks));

            // Resets the counter and restarts in one main-thread call. Two more ticks bring the
            // total to 5.
            await HostPlatform.InvokeAsync(() => { left = 2; timer.Start(); });
            Assert.True(HostPlatform.WaitUntil(() => left == 0, 5000));
            await Task.Delay(200);
            Assert.Equal(5, await HostPlatform.InvokeAsync(() => ticks));
            Assert.False(offMainThread);
        }
    }
}
