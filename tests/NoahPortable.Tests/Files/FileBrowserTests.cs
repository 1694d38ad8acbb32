/*
 * Drives the file browser's view model against a cache filled in the constructor, with a temporary
 * application directory whose log the tests read to see failures. List starts the view model on
 * the root and blocks until ListFilesBeforeOpen is raised. The tests then check the listing's
 * order and lengths, that filters list nothing without a server, how photo names are built, and
 * that an oversized upload ends with its logged reason. Dispose resets the global directory, user
 * and company and deletes the temporary directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.FileBrowser;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;
using Directory = Dornebex.Noah.Portable.NoahWebService.Directory;
using File = System.IO.File;
using FileInfo = Dornebex.Noah.Portable.NoahWebService.FileInfo;

namespace NoahPortable.Tests.Files
{
    /// <summary>
    /// The file browser's view model (its window needs WPF). No server answers here: what is
    /// cached stands for what the service gave earlier, and a call to it fails.
    /// </summary>
    [Collection("Global")]
    public class FileBrowserTests : IDisposable
    {
        /// <summary>
        /// A fresh directory for each test instance, so logs and files of earlier runs never mix
        /// in.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "NoahPortableTests." + Guid.NewGuid().ToString("N"));
        private readonly Guid root = Guid.NewGuid();

        public FileBrowserTests()
        {
            System.IO.Directory.CreateDirectory(directory);
            Global.ApplicationDirectory = directory;
            Global.ThreadPool.Start("Tests");
            Global.User = new User { Id = Guid.NewGuid(), Login = "ana", Password = "secret" };
            Global.Company = new Company { Id = Guid.NewGuid(), Configuration = new CompanyConfiguration() };

            // The trial's root directory holds two files (listed by the service in its order).
            var a = Guid.NewGuid();
            var b = Guid.NewGuid();
            Global.Cache.Add("Directory." + root.ToString("N"), new Directory { Id = root, Name = "Trial 7" }, root.ToString("N"));
            // The service's list holds b before a. The listing shows a.jpg before B.jpg, which is
            // the reverse of an ordinal order, where 'B' sorts before 'a'.
            Global.Cache.Add("File.List." + root.ToString("N"), new[] { b, a }, root.ToString("N"));
            foreach (var file in new[] { Tuple.Create(a, "a.jpg", 4L), Tuple.Create(b, "B.jpg", 8L) })
            {
                // Each entry is keyed by the file's id in N format with a .0 suffix and holds one
                // File-type data part, whose Length is what the listing reports.
                Global.Cache.Add($"File.FileInfo.{file.Item1:N}.0", new FileInfo
                {
                    File = new Dornebex.Noah.Portable.NoahWebService.File { Id = file.Item1, FileName = file.Item2 },
                    Data = new[] { new FileData { Type = TypeFileData.File, Length = file.Item3, UpdatedAt = DateTime.UtcNow } }
                }, file.Item1.ToString("N"));
            }
        }

        public void Dispose()
        {
            Global.ApplicationDirectory = null;
            Global.User = null;
            Global.Company = null;
            System.IO.Directory.Delete(directory, true);
        }

        /// <summary>
        /// Flushes the global log so buffered lines reach the disk, then reads today's file;
        /// FileShare.ReadWrite lets the read open a file that is still open for writing. Returns an
        /// empty string when nothing has been logged yet.
        /// </summary>
        private string ReadLog()
        {
            Global.FlushLog();
            var log = Path.Combine(directory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            if (!File.Exists(log))
                return string.Empty;
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        private DialogViewModel List(FileMetadataFilter[] filters)
        {
            var viewModel = new DialogViewModel();
            var listed = new ManualResetEventSlim();
            // The handler is attached before Start, so a notification raised on a worker cannot be
            // missed.
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(DialogViewModel.ListFilesBeforeOpen))
                    listed.Set();
            };
            // The name pattern holds @YEAR@MONTH@DAY placeholders, which GetPhotoFilename fills.
            viewModel.Start(ObjectType.RootDirectory, root, "Trial 7", null, "Plot 7 @YEAR@MONTH@DAY", null, filters);
            // On timeout, the log's contents become the failure message.
            Assert.True(listed.Wait(30000), ReadLog());
            return viewModel;
        }

        [Fact]
        public void TheRootIsListedByNameAndWithFiltersOnlyWhatTheServerPasses()
        {
            var viewModel = List(null);
            Assert.Equal("Trial 7", viewModel.CurrentDirectory.FullName);
            Assert.Equal(new[] { "a.jpg", "B.jpg" }, viewModel.RootFiles.Select(x => x.Name));
            Assert.Equal(new long?[] { 4, 8 }, viewModel.RootFiles.Select(x => x.Length));

            // The server checks the filters: without its answer nothing is listed, not the
            // unfiltered files of the cache.
            var filtered = List(new[] { new FileMetadataFilter { XmlPath = "/Photo/Plot", SqlType = "int", Value = "7" } });
            Assert.Equal(root, filtered.CurrentDirectory.Data.Id);
            // The directory itself resolves from the cache, yet its file list stays empty.
            Assert.Empty(filtered.RootFiles);
        }

        [Fact]
        public void APhotoFromThePhoneIsNamedByThePatternAndItsFailedUploadEndsWithTheReason()
        {
            var viewModel = List(null);
            // The placeholders become year, month and day run together without separators; the
            // time of day is left out of the name.
            Assert.Equal("Plot 7 20240506", viewModel.GetPhotoFilename(new DateTime(2024, 5, 6, 7, 8, 9)));

            var photo = Path.Combine(directory, "IMG_0001.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3, 4 });
            // A limit of 3 bytes against the four-byte file makes the upload fail its length
            // check.
            Global.Company.Configuration.FileMaxLength = 3;
            var progress = viewModel.BackgroundProgress.AppendSubtask();
            // No name is given (the null third item), so the file is named by the pattern.
            viewModel.UploadFileCommand.Execute(Tuple.Create(photo, ".jpg", (string)null, (Window)null, progress, true));

            // The date part matches any eight digits because the name takes the upload's own date.
            var line = new Regex(@"FileBrowser Upload: Plot 7 \d{8}\.jpg: File too long");
            Assert.True(SpinWait.SpinUntil(() => line.IsMatch(ReadLog()), 30000));
            // The subtask is finished even though the upload failed.
            Assert.True(progress.IsFinished);
        }
    }
}
