using System;
using System.Windows;
using Dornebex.Noah.Portable.Controls.FileBrowser;
using Xunit;
using static NoahPortable.Tests.Characterization.Editor;

namespace NoahPortable.Tests.Dialogs
{
    [Collection("Global")]
    public class BackgroundProgressTests
    {
        [Fact]
        public void AFileFromThePhoneTakesItsPartsOffTheBarAsTheyEndEvenWhenItsNameIsRefused()
        {
            var browser = new DialogViewModel();
            var bar = browser.BackgroundProgress;

            // As the file browser's window takes a file from the phone: the transfer (0..9), then
            // the upload (0..1).
            var transfer = bar.AppendSubtask();
            transfer.Maximum = 9;
            var upload = bar.AppendSubtask();
            transfer.Value = 0.5 * transfer.Maximum;
            Assert.Equal((4.5, 10.0), (bar.Value, bar.Maximum));

            transfer.IsFinished = true;
            Assert.Equal((0.0, 1.0), (bar.Value, bar.Maximum));

            // The phone names it: too long a name for the files is refused, with a message.
            var name = new string('p', 65) + ".jpg";
            UpToItsMessage(() => browser.UploadFileCommand.Execute(Tuple.Create("/tmp/photo.jpg", ".jpg", name, (Window)null, upload, true)));
            Assert.Equal((0.0, 0.0), (bar.Value, bar.Maximum));
        }
    }
}
