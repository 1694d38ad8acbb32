/*
 * Base for a long-running exchange tied to one task Guid, tracking its progress, inactivity and
 * abort state. ProcessBlock filters incoming blocks by task id and handles an abort sent by the
 * peer. Abort handles a local abort by queuing an AbortTaskBlock on the owner connection. Both
 * paths lead into SendAbortSignals, which runs the abort hooks and events and then OnFinish.
 * DoMaintenance turns inactivity beyond the owner's timeout into a timeout abort.
 */
using System;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;
using System.Diagnostics;

namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    public abstract class RunningTask : ILog
    {
        public Guid Id { get; set; }

        public bool ProgressIsIndeterminate { get; set; } = true;

        /// <summary>
        /// Not assigned in this class, yet IsTimeout and Abort dereference it, so a derived class
        /// must set it before either runs.
        /// </summary>
        protected ClientConnection owner;
        public double? Progress { get; set; }
        protected DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Restarted whenever a block for this task arrives; its elapsed time is what IsTimeout
        /// measures.
        /// </summary>
        protected Stopwatch lastBlockChrono { get; set; } = Stopwatch.StartNew();


        /// <summary>
        /// Only ProcessBlock and Abort change it, each guarded by IsAborted, so a task leaves
        /// NotAborted at most once.
        /// </summary>
        public AbortMode AbortedMode { get; private set; } = AbortMode.NotAborted;
        public bool IsAborted => (AbortedMode != AbortMode.NotAborted);

        public event RunningTaskOnFinishEventHandler OnFinish;
        public event RunningTaskProgressChangedEventHandler OnProgressChanged;
        public event RunningTaskAbortEventHandler OnAbort;
        public event LogEventHandler OnLog;

        /// <summary>
        /// Returns true when the block was consumed here. A block for this task restarts the
        /// inactivity clock and is swallowed if the task is already aborted; any other block is
        /// refused once aborted. A matching AbortTaskBlock on a live task marks it AbortedRemote
        /// and fires the abort sequence without sending an abort back. Everything else returns
        /// false, leaving handling to an override.
        /// </summary>
        public virtual bool ProcessBlock(IBlock block)
        {
            if (block is ITaskBlock tb && tb.IdTask == Id)
            {
                lastBlockChrono.Restart();
                if (IsAborted)
                    return true;
            }
            else
            {
                if (IsAborted)
                    return false;
            }

            if (block is AbortTaskBlock atb && atb.IdTask == Id && !IsAborted)
            {
                AbortedMode = AbortMode.AbortedRemote;
                SendAbortSignals();
                return true;
            }
            return false;
        }
        /// <summary>
        /// The order is fixed as BeforeAbortSignal, OnAbort, AfterAbortSignal, then OnFinish, so
        /// finish listeners run after every abort step.
        /// </summary>
        private void SendAbortSignals()
        {
            BeforeAbortSignal();
            RaiseOnAbort();
            AfterAbortSignal();
            RaiseOnFinish();
        }
        /// <summary>
        /// This method is called when an Abort signal has been received 
        /// and it's run immediately BEFORE the 
        /// RaiseOnAbort event.
        /// </summary>
        public virtual void BeforeAbortSignal() { }
        /// <summary>
        /// This method is called when an Abort signal has been received
        /// and it's run immediately AFTER the 
        /// RaiseOnAbort event.
        /// </summary>
        public virtual void AfterAbortSignal() { }

        /// <summary>
        /// Maps currentValue to a fraction rounded to three places: min 0, max 200 and current 50
        /// give 0.25, and min equal to max gives 1. There is no clamping, so values outside the
        /// range give a fraction below 0 or above 1. Small steps often round to the stored value
        /// and raise nothing.
        /// </summary>
        protected void SetProgress(long min = 0, long max = 0, long currentValue = 0, bool isIndeterminate = false)
        {
            double newProgress;

            long diff = max - min;
            if (diff == 0) newProgress = 1;// 100%
            else newProgress = Math.Round(((double)(currentValue - min) / diff), 3);

            //Check if we need to raise the OnProgressChanged event
            if (Progress != newProgress
                || ProgressIsIndeterminate != isIndeterminate)
            {
                Progress = newProgress;
                ProgressIsIndeterminate = isIndeterminate;
                OnProgressChanged?.Invoke(this);
                // Logs the fraction times 100, so 0.25 appears as 25.0 %.
                OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Data", "Progress: {0:##0.0} %", newProgress * 100));
            }
        }

        protected void RaiseOnAbort()
        {
            OnAbort?.Invoke(this);
        }
        protected void RaiseOnFinish()
        {
            OnFinish?.Invoke(this);
        }
        protected void RaiseOnLog(LogEventArgs e)
        {
            OnLog?.Invoke(this, e);
        }

        /// <summary>
        /// Compares milliseconds since the last matching block with owner.InactivityTimeout, so
        /// that timeout is read as milliseconds.
        /// </summary>
        protected bool IsTimeout()
        {
            return lastBlockChrono.ElapsedMilliseconds > owner.InactivityTimeout;
        }
        /// <summary>
        /// Does nothing if the task is already aborted. Otherwise it queues an AbortTaskBlock for
        /// the peer through owner.EnqueueSendNow before setting the mode and firing the abort
        /// sequence.
        /// </summary>
        public void Abort(AbortMode mode)
        {
            if (!IsAborted)
            {
                OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Status", "Abort({1}) called in task: {0}", Id, mode.ToString()));
                var abortBlock = new AbortTaskBlock() { IdTask = this.Id };
                owner.EnqueueSendNow(abortBlock, null);
                AbortedMode = mode;
                SendAbortSignals();
            }
        }
        /// <summary>
        /// Aborts with AbortedLocalTimeout once the inactivity limit has passed, and leaves an
        /// already aborted task alone.
        /// </summary>
        public virtual void DoMaintenance()
        {
            if (IsTimeout() && !IsAborted)
            {
                Abort(AbortMode.AbortedLocalTimeout);
            }
        }
    }
}
