/*
 * Exercises the static transfer queue of NoahFiles without its window: a download answered from
 * the local cached copy, and uploads that fail either on the company's size limit or because no
 * server records them. Wait subscribes to a task's OnCompleted before starting it and blocks for
 * up to a minute for the file name it reports, which is null on failure. The constructor sets the
 * global user and company that the queue reads; Dispose resets them and removes the temporary
 * directory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Xunit;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileInfo = Dornebex.Noah.Portable.NoahWebService.FileInfo;

namespace NoahPortable.Tests.Files
{
    /// <summary>
    /// The transfers the file browser queues (its window and view model need WPF, which Mono
    /// lacks). No server answers here: the service's endpoint is a closed port.
    /// </summary>
    [Collection("Global")]
    public class NoahFilesTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), "NoahPortableTests." + Guid.NewGuid().ToString("N"));

        public NoahFilesTests()
        {
            Directory.CreateDirectory(directory);
            Global.User = new User { Id = Guid.NewGuid(), Login = "ana", Password = "secret" };
            Global.Company = new Company { Id = Guid.NewGuid(), Configuration = new CompanyConfiguration() };
        }

        public void Dispose()
        {
            Global.User = null;
            Global.Company = null;
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Subscribing before the start means a completion raised during start() is not lost;
        /// TrySetResult ignores a second completion.
        /// </summary>
        private static string Wait(NoahFiles.FileTask task, Action start)
        {
            var completed = new TaskCompletionSource<string>();
            task.OnCompleted += filename => completed.TrySetResult(filename);
            start();
            Assert.True(completed.Task.Wait(60000));
            return completed.Task.Result;
        }

        [Fact]
        public void OpeningAFileUsesTheCachedCopyWhileItIsAsNewAsTheServersVersion()
        {
            var id = Guid.NewGuid();
            var updatedAt = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            Global.Cache.Add($"File.FileInfo.{id:N}.0", new FileInfo
            {
                File = new Dornebex.Noah.Portable.NoahWebService.File { Id = id, FileName = "plot 3.jpg" },
                Data = new[] { new FileData { Type = TypeFileData.File, Version = 2, Length = 4, UpdatedAt = updatedAt } }
            }, id.ToString("N"));
            // The cached copy sits in the temp path under NoahCache, in a folder named by the file
            // id, with the server's file name.
            var cached = Path.Combine(Path.GetTempPath(), "NoahCache", id.ToString("N"), "plot 3.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            try
            {
                File.WriteAllText(cached, "jpeg");
                // The copy's write time is 300 ms after the server's UpdatedAt, so it counts as at
                // least as new as the server's version.
                File.SetLastWriteTimeUtc(cached, updatedAt.AddMilliseconds(300));

                // A hit answers at once, without the queue (whose download needs the WPF dispatcher
                // calls that Mono lacks).
                string opened = null;
                var task = new NoahFiles.FileTask { IdFile = id };
                task.OnCompleted += filename => opened = filename;
                NoahFiles.DownloadFromCache(task);
                Assert.Equal(cached, opened);
                // The task takes the version of the cached FileData, 2.
                Assert.Equal(2, task.Version);
            }
            finally
            {
                // The cache folder lies outside the test directory, so it is removed here on its
                // own.
                Directory.Delete(Path.GetDirectoryName(cached), true);
            }
        }

        [Fact]
        public void AnUploadFailsWithItsReasonWhenTheFileIsTooLongOrTheServerDoesNotRecordIt()
        {
            var local = Path.Combine(directory, "plot 3.jpg");
            File.WriteAllBytes(local, new byte[] { 1, 2, 3, 4 });
            // Queues an upload to a new directory id, expects a null file name and the Error
            // state, and returns the task so its message can be checked.
            NoahFiles.FileTask Upload()
            {
                var task = new NoahFiles.FileTask { IdDirectory = Guid.NewGuid(), LocalFilename = local };
                Assert.Null(Wait(task, () => NoahFiles.AddUpload(task)));
                Assert.Equal(NoahFiles.NoahFilesQueueState.Error, task.State);
                return task;
            }

            Global.Company.Configuration.FileMaxLength = 3;
            Assert.Equal("File too long", Upload().ErrorMessage);

            // With no limit the upload reaches the service, which cannot answer, so the file is
            // not recorded and IdFile stays empty.
            Global.Company.Configuration.FileMaxLength = null;
            var unsaved = Upload();
            Assert.Equal("Error saving file", unsaved.ErrorMessage);
            Assert.Equal(Guid.Empty, unsaved.IdFile);
        }
    }
}
