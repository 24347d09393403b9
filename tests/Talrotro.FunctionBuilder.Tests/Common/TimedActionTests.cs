using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Threading;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Common
{
    public class TimedActionTests
    {
        /// <summary>Pumps the current dispatcher until the condition holds or the time is up.</summary>
        private static void PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var frame = new DispatcherFrame();
            var deadline = DateTime.UtcNow + timeout;
            var poll = new DispatcherTimer(TimeSpan.FromMilliseconds(10), DispatcherPriority.Background, (s, e) =>
            {
                if (condition() || DateTime.UtcNow > deadline)
                {
                    frame.Continue = false;
                }
            }, Dispatcher.CurrentDispatcher);
            poll.Start();
            Dispatcher.PushFrame(frame);
            poll.Stop();
        }

        [Fact]
        public void BurstOfCallsRunsOnceOnTheDispatcherWithCoalescedData()
        {
            var runs = new List<string>();
            int runThread = -1;
            var timedAction = new TimedAction<string>
            {
                Action = data => { runs.Add(data); runThread = Thread.CurrentThread.ManagedThreadId; },
                ActionDispatcher = Dispatcher.CurrentDispatcher,
                CoalesceDataFunc = (held, added) => held == null ? added : held + "," + added,
                Delay = TimeSpan.FromMilliseconds(50)
            };

            timedAction.DoTimedAction("a");
            timedAction.DoTimedAction("b");
            timedAction.DoTimedAction("c");
            Assert.True(timedAction.IsRunning);
            Assert.Empty(runs);

            PumpUntil(() => runs.Count > 0, TimeSpan.FromSeconds(5));
            PumpUntil(() => false, TimeSpan.FromMilliseconds(150));

            Assert.Equal(new[] { "a,b,c" }, runs);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, runThread);
            Assert.False(timedAction.IsRunning);
        }

        [Fact]
        public void StoppedActionDoesNotRun()
        {
            int runs = 0;
            var timedAction = new TimedAction<object> { Action = o => runs++, Delay = TimeSpan.FromMilliseconds(20) };

            timedAction.DoTimedAction(null);
            timedAction.Stop();
            PumpUntil(() => false, TimeSpan.FromMilliseconds(150));

            Assert.Equal(0, runs);
            Assert.False(timedAction.IsRunning);
        }
    }
}
