using System;
using System.Threading;
using Dornebex.Noah.Portable.Dialogs;

namespace Dornebex.Noah.Portable
{
    /// <summary>
    /// Ties a service call that carries a cancel signal to the progress that the user may cancel:
    /// the progress's cancel then stops the call on the server (CancelCommand). Given to
    /// Global.CallAPIWithCancelSimple, and asked afterwards whether the call went through.
    /// </summary>
    public class CallAPI_CheckForCancelSignal
    {
        private readonly CancellationTokenSource cancellation;
        private readonly Guid idCancelSignal;
        private readonly ProgressDialogViewModel progress;

        /// <summary>
        /// sender names the caller in the log; cancellation (may be null) cancels too.
        /// </summary>
        public CallAPI_CheckForCancelSignal(object sender, CancellationTokenSource cancellation, Guid idCancelSignal, ProgressDialogViewModel progress)
        {
            Source = sender?.GetType().Name;
            this.cancellation = cancellation;
            this.idCancelSignal = idCancelSignal;
            this.progress = progress;
            progress.CancelSignal = idCancelSignal;
        }

        internal string Source { get; }

        internal bool IsCancelled => progress.IsCancellationRequested(idCancelSignal) || cancellation?.IsCancellationRequested == true;

        /// <summary>
        /// True when the call did not go through: it was cancelled, or it gave no result (a failure
        /// gives the default, a refused save false).
        /// </summary>
        public bool IsCancel(object result)
        {
            return IsCancelled || result == null || false.Equals(result);
        }
    }
}
