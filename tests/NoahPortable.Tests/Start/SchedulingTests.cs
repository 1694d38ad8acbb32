/*
 * Checks JobSchedule, which runs actions after a delay, and NoahThreadPool, whose queued actions
 * wait for Start. The tests record what ran, and when, in concurrent queues, and wait on events
 * for completion instead of relying on sleeps alone.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Tools;
using Xunit;

namespace NoahPortable.Tests.Start
{
    [Collection("Global")]
    public class SchedulingTests
    {
        public SchedulingTests()
        {
            // As the program's start does; a second Start is ignored.
            Global.ThreadPool.Start("Tests");
        }

        [Fact]
        public void JobsRunInDateOrderNoneBeforeItsTimeAndARemovedJobNever()
        {
            var schedule = new JobSchedule();
            var ran = new ConcurrentQueue<Tuple<int, long>>();
            var watch = Stopwatch.StartNew();
            var done = new CountdownEvent(3);
            foreach (var delay in new[] { 300, 100, 200 })
                schedule.Add(delay, () => { ran.Enqueue(Tuple.Create(delay, watch.ElapsedMilliseconds)); done.Signal(); });
            var removed = schedule.Add(150, () => ran.Enqueue(Tuple.Create(150, watch.ElapsedMilliseconds)));
            schedule.RemoveJob(removed);

            Assert.True(done.Wait(5000));
            // Gives the removed 150 ms job time to show up, had it run.
            Thread.Sleep(100);
            Assert.Equal(new[] { 100, 200, 300 }, ran.Select(x => x.Item1));
            // Allows 5 ms of slack for timer rounding: the 200 ms job passes if it runs at 195 ms
            // or later.
            Assert.All(ran, x => Assert.True(x.Item2 >= x.Item1 - 5, $"{x.Item1} ms job ran at {x.Item2} ms"));
        }

        [Fact]
        public void AJobForTheWindowsNeedsTheDispatcherSet()
        {
            var schedule = new JobSchedule();
            Assert.Throws<InvalidOperationException>(() => schedule.AddDispatcher(10, () => { }));
            Assert.Throws<InvalidOperationException>(() => schedule.AddDispatcher(DateTime.UtcNow, () => { }));
        }

        [Fact]
        public void ThePoolRunsNothingBeforeStartThenItsQueueInOrder()
        {
            var pool = new NoahThreadPool(1);
            var ran = new ConcurrentQueue<object>();
            var done = new ManualResetEventSlim();
            pool.Enqueue(() => ran.Enqueue(1));
            // The state passed here, 2, is what the delegate receives and records.
            pool.Enqueue(o => ran.Enqueue(o), 2);
            // A failing action is logged, and the queue goes on.
            pool.Enqueue(() => throw new InvalidOperationException());
            pool.Enqueue(() => { ran.Enqueue(3); done.Set(); });

            Thread.Sleep(200);
            Assert.Empty(ran);

            pool.Start("Test");
            Assert.True(done.Wait(5000));
            Assert.Equal(new object[] { 1, 2, 3 }, ran);
        }
    }
}
