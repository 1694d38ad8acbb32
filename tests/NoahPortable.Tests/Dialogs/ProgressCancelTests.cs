using System;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Dialogs;
using Xunit;

namespace NoahPortable.Tests.Dialogs
{
    [Collection("Global")]
    public class ProgressCancelTests
    {
        [Fact]
        public void TheUsersCancelStopsOnlyTheRunOfItsSignalAndClosesTheDialog()
        {
            var run = Guid.NewGuid();
            var next = Guid.NewGuid();
            var progress = new ProgressDialogViewModel { CancelSignal = run };

            progress.Cancel();

            Assert.True(progress.IsClosed);
            Assert.True(progress.IsCancellationRequested(run));
            Assert.False(progress.IsCancellationRequested(next));
            // The cleared signal is what makes the offline save skip its step 3.
            Assert.Null(progress.IdCancelSignal);

            progress.SignalUpdate(next, "Classifying data...");
            progress.SignalUpdate(run, "late news of the cancelled run");
            Assert.Equal("Classifying data...", progress.Text);
        }

        [Fact]
        public void CancelIsOfferedWhileTheStepAllowsItOrToDismissAnError()
        {
            var progress = new ProgressDialogViewModel();
            Assert.True(progress.CanCancel);

            progress.IsIndeterminate = true;
            Assert.False(progress.CanCancel);

            progress.Error = true;
            Assert.True(progress.CanCancel);

            progress.Error = false;
            progress.IsIndeterminate = false;
            progress.AllowClose = false;
            Assert.False(progress.CanCancel);
        }

        [Fact]
        public void ACallWithACancelSignalDoesNotCountAsDoneWhenCancelledOrFailed()
        {
            var progress = new ProgressDialogViewModel();
            var id = Guid.NewGuid();
            var cancelSignal = new CallAPI_CheckForCancelSignal(this, null, id, progress);
            Assert.Equal(id, progress.CancelSignal);

            progress.Cancel();
            var called = false;
            Assert.False(Global.CallAPIWithCancelSimple(cancelSignal, x => called = true));
            Assert.False(called);
            Assert.True(cancelSignal.IsCancel(true));

            var token = new CancellationTokenSource();
            var byToken = new CallAPI_CheckForCancelSignal(this, token, Guid.NewGuid(), new ProgressDialogViewModel());
            Assert.False(byToken.IsCancel(true));
            token.Cancel();
            Assert.True(byToken.IsCancel(true));

            // No server answers here: the call fails, and gives the default instead of throwing.
            var failed = new CallAPI_CheckForCancelSignal(this, null, Guid.NewGuid(), new ProgressDialogViewModel());
            Assert.True(failed.IsCancel(Global.CallAPIWithCancelSimple(failed, x => x.KeepAlive())));
        }
    }
}
