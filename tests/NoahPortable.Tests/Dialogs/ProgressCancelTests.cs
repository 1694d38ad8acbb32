/*
 * Checks the progress dialog's view model. Cancel flags only the run named by the current
 * CancelSignal, closes the dialog and clears the signal, after which updates from that run are
 * ignored. CanCancel follows IsIndeterminate, Error and AllowClose.
 */
using System;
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
            // The signal is cleared, so a later run has to set its own before it can be cancelled.
            Assert.Null(progress.CancelSignal);

            progress.SignalUpdate(next, "Classifying data...");
            // A late update from the cancelled run is dropped, and the next run's text stays.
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

            // An error makes cancel available even while indeterminate, so the dialog can be
            // dismissed.
            progress.Error = true;
            Assert.True(progress.CanCancel);

            progress.Error = false;
            progress.IsIndeterminate = false;
            progress.AllowClose = false;
            Assert.False(progress.CanCancel);
        }
    }
}
