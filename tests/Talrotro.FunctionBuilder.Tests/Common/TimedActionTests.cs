/*
 * Tests TimedAction, which holds calls back for a delay and then runs its Action once. A burst of
 * calls is merged through CoalesceDataFunc into one run on the given dispatcher, and Stop drops a
 * pending run. The tests pump the current dispatcher with Session.Pump so that the delayed run can
 * happen on the test thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.Tests.Jobs;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Common
{
    public class TimedActionTests
    {
        [Fact]
        public void BurstOfCallsRunsOnceOnTheDispatcherWithCoalescedData()
        {
            var runs = new List<string>();
            int runThread = -1;
            // The first call finds nothing held, so held is null and "a" is kept. "b" and "c" then
            // give "a,b,c", the single value the run receives.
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

            // The action is dispatched to this thread's dispatcher, so it can only run while the
            // test pumps here, which is what lets runThread match.
            Session.Pump(() => runs.Count > 0, 5000);
            // A condition that never holds makes this pump wait out its full time, so an extra run
            // would show up in runs before the asserts.
            Session.Pump(() => false, 150);

            Assert.Equal(new[] { "a,b,c" }, runs);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, runThread);
            Assert.False(timedAction.IsRunning);
        }

        [Fact]
        public void StoppedActionDoesNotRun()
        {
            int runs = 0;
            var timedAction = new TimedAction<object> { Action = o => runs++, Delay = TimeSpan.FromMilliseconds(20) };

            // Stop comes before the 20 ms delay ends, and the 150 ms pump leaves time for the run
            // that must not happen.
            timedAction.DoTimedAction(null);
            timedAction.Stop();
            Session.Pump(() => false, 150);

            Assert.Equal(0, runs);
            Assert.False(timedAction.IsRunning);
        }
    }
}
