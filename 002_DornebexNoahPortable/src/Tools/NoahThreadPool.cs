/*
 * Runs queued delegates on a fixed set of background worker threads. Enqueue adds an item under a
 * write lock and then sets a manual-reset event. Each worker waits on that event, takes at most
 * one item under the same lock, resets the event once the queue is empty, and runs the item
 * outside the lock. Items queued before Start are held until workers exist. A worker that leaves
 * its loop removes itself from the thread list by name.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dornebex.Noah.Portable.Tools
{
    public class NoahThreadPool
    {
        private List<Thread> threads = null;
        private readonly ReaderWriterLockSlim rwThreads = null;

        /// <summary>
        /// Number of workers Start creates; it is not changed when a worker exits.
        /// </summary>
        public int Threads { get; private set; }

        private readonly ManualResetEvent flowController = null;
        private readonly Queue<ActionItem> queue = null;
        private readonly ReaderWriterLockSlim rwQueue = null;

        public NoahThreadPool(int numThreads)
        {
            this.Threads = numThreads;
            this.flowController = new ManualResetEvent(false);
            this.queue = new Queue<ActionItem>();
            this.rwQueue = new ReaderWriterLockSlim();
            this.rwThreads = new ReaderWriterLockSlim();
        }

        public void Start(string name)
        {
            // A second call is ignored while the list exists.
            if (threads != null)
                return;

            threads = new List<Thread>();

            for (int i = 0; i < this.Threads; i++)
            {
                var thread = new Thread(Process);
                thread.Name = name + ".#" + i.ToString();
                thread.IsBackground = true;
                // Background threads do not keep the process alive on their own.
                thread.Priority = ThreadPriority.BelowNormal;

                threads.Add(thread);
            }

            // All threads are added before any starts, so every worker is in the list before it
            // can reach its removal step.
            foreach (var thread in threads)
            {
                thread.Start();
            }
        }

        public void Enqueue(Action action)
        {
            rwQueue.EnterWriteLock();
            try
            {
                queue.Enqueue(new ActionItem
                {
                    Action = action
                });
            }
            finally
            {
                rwQueue.ExitWriteLock();
            }

            // Set runs after the add is visible, so a worker that reset the event on an empty
            // queue is still woken for this item.
            flowController.Set();
        }

        public void Enqueue(Action<object> action, object parameter)
        {
            rwQueue.EnterWriteLock();
            try
            {
                queue.Enqueue(new ActionItem
                {
                    ActionParameter = action,
                    Parameter = parameter
                });
            }
            finally
            {
                rwQueue.ExitWriteLock();
            }

            flowController.Set();
        }

        class ActionItem
        {
            public Action Action { get; set; } = null;
            public Action<object> ActionParameter { get; set; } = null;
            public object Parameter { get; set; } = null;
        }

        private void Process(object obj)
        {
            try
            {
                while (true)
                {
                    // The result is ignored: after a 10-second timeout the worker just checks the
                    // queue, so it polls at least that often.
                    flowController.WaitOne(10000, false);
                    ActionItem actionItem = null;

                    rwQueue.EnterWriteLock();
                    try
                    {
                        if (queue.Count > 0)
                        {
                            actionItem = queue.Dequeue();
                        }
                        // With one item queued, the dequeue leaves zero and the event is reset, so
                        // other woken workers go back to waiting.
                        if (queue.Count == 0)
                        {
                            flowController.Reset();
                        }
                    }
                    finally
                    {
                        rwQueue.ExitWriteLock();
                    }

                    if (actionItem != null)
                    {
                        try
                        {
                            // Action wins over ActionParameter; an item with neither is dropped.
                            if (actionItem.Action != null)
                            {
                                actionItem.Action();
                            }
                            else if (actionItem.ActionParameter != null)
                            {
                                actionItem.ActionParameter(actionItem.Parameter);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing item is logged and the loop continues, so the worker keeps
                            // serving.
                            Global.Log("NoahThreadPool", "Exception", "Process: {0}", ex.ToString());
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception e)
            {
                Global.Log("NoahThreadPool", "Critical", "Process: {0}", e.ToString());
                throw e;
            }
            finally
            {
                rwThreads.EnterWriteLock();
                try
                {
                    // Finds this worker by the name Start gave it, such as "Pool.#0".
                    var i = threads.FindIndex((t) => t.Name != null && t.Name.Equals(Thread.CurrentThread.Name));
                    threads.RemoveAt(i);
                }
                finally
                {
                    rwThreads.ExitWriteLock();
                }
            }
        }
    }
}
