/*
 * Runs actions at given UTC times using one System.Threading.Timer armed for the earliest pending
 * job. Add keeps the job list ordered latest-first, so the earliest job sits at the end. The timer
 * callback removes every due job from that end, hands each to Global.ThreadPool and re-arms the
 * timer for the next one. All list access and timer changes happen under a lock on the list.
 * RemoveJob cancels a job by the Guid that Add returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Dornebex.Noah.Portable.Tools
{
    public class JobSchedule
    {
        class Job
        {
            public Guid Id { get; set; }
            public DateTime Date { get; set; }
            public Action Action { get; set; }
        }

        readonly Timer timer;
        readonly List<Job> list;

        public JobSchedule()
        {
            this.list = new List<Job>();
            // The timer is created disabled, with the scheduler as its state; ChangeTimer arms it
            // once a job exists.
            timer = new Timer(Timer_Tick, this, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Needed only by AddDispatcher. The wrapper reads it when the job fires, so it must still
        /// be set then.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        public Guid Add(int milliseconds, Action action)
        {
            return this.Add(DateTime.UtcNow.AddMilliseconds(milliseconds), action);
        }

        public Guid AddDispatcher(int milliseconds, Action action)
        {
            if (Dispatcher == null)
            {
                throw new InvalidOperationException("Dispatcher is not set");
            }
            // The scheduled job only posts action through Dispatcher.BeginInvoke and returns; the
            // action itself runs on the dispatcher's thread.
            return this.Add(DateTime.UtcNow.AddMilliseconds(milliseconds), () =>
            {
                Dispatcher.BeginInvoke(action);
            });
        }

        public Guid AddDispatcher(DateTime date, Action action)
        {
            if (Dispatcher == null)
            {
                throw new InvalidOperationException("Dispatcher is not set");
            }
            return this.Add(date, () =>
            {
                Dispatcher.BeginInvoke(action);
            });
        }

        /// <summary>
        /// date is compared with DateTime.UtcNow, so callers should pass UTC times.
        /// </summary>
        public Guid Add(DateTime date, Action action)
        {
            var item = new Job() { Id = Guid.NewGuid(), Date = date, Action = action };

            lock (list)
            {
                bool added = false;

                // Inserting before the first earlier job keeps the list in descending date order.
                // A job with the same date as existing ones lands after them.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Date < date)
                    {
                        list.Insert(i, item);
                        added = true;
                        break;
                    }
                }

                // Only a job appended at the end becomes the new earliest, so only then must the
                // timer be re-armed. Inserts higher up leave the end unchanged.
                if (!added)
                {
                    list.Add(item);
                    ChangeTimer();
                }
            }
            return item.Id;
        }

        public void RemoveJob(Guid id)
        {
            bool updated = false;
            lock (list)
            {
                // An unknown id is ignored and leaves the timer alone.
                var item = list.Where(x => x.Id == id).FirstOrDefault();

                if (item != null)
                {
                    updated = true;
                    list.Remove(item);
                }
            }

            if (updated)
            {
                ChangeTimer();
            }
        }

        void ChangeTimer()
        {
            lock (list)
            {
                if (list.Count > 0)
                {
                    Job job = list[list.Count - 1];
                    var diff = job.Date.Subtract(DateTime.UtcNow);
                    int i = (int)diff.TotalMilliseconds;
                    // The delay is clamped to at least 10 ms and then padded by 10 ms. A job due
                    // in 500 ms fires the timer at 510 ms, and an overdue job at 20 ms, so the job
                    // is already due when the callback checks it.
                    if (i < 10) // 10 milliseconds
                    {
                        i = 10;
                    }
                    timer.Change(i + 10, Timeout.Infinite);
                }
                else
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        static void Timer_Tick(object state)
        {
            var scheduler = state as JobSchedule;

            if (scheduler == null)
                return;

            lock (scheduler.list)
            {
                // Walks from the earliest job and stops at the first one not yet due, because
                // every job above it in the list is later still.
                for (int i = scheduler.list.Count - 1; i >= 0; i--)
                {
                    Job job = scheduler.list[i];
                    if (job.Date > DateTime.UtcNow)
                        break;
                    scheduler.list.RemoveAt(i);
                    // The job runs off the timer callback, so a long action does not hold the list
                    // lock.
                    Global.ThreadPool.Enqueue(InvokeJob, job);
                }
                // ChangeTimer takes the same lock again, which Monitor allows on the same thread.
                scheduler.ChangeTimer();
            }
        }

        static void InvokeJob(object state)
        {
            var job = state as Job;

            if (job == null)
                return;

            job.Action();
        }
    }
}
