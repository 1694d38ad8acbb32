/*
 * Checks file values against the disk and an absent service. Bytes held in memory are written out,
 * offline saves land in the work's folder, and a failed upload is logged and returned as false.
 * Each instance points the shared application directory at its own temp folder and clears it on
 * dispose. Being in the Global collection, these tests do not run in parallel with the other
 * classes in that collection that set the same statics.
 */
using System;
using System.IO;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace NoahPortable.Tests.NoahWebService
{
    /// <summary>
    /// A file value's bytes written to disk, and its upload. No server runs: a call to it fails.
    /// </summary>
    [Collection("Global")]
    public class FileValueRulesTests : IDisposable
    {
        /// <summary>
        /// The folder name is new per instance, and xUnit builds one instance per test, so no test
        /// sees another test's files.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "NoahPortableTests." + Guid.NewGuid().ToString("N"));

        public FileValueRulesTests()
        {
            Directory.CreateDirectory(directory);
            Global.ApplicationDirectory = directory;
        }

        public void Dispose()
        {
            Global.ApplicationDirectory = null;
            Directory.Delete(directory, true);
        }

        [Fact]
        public async System.Threading.Tasks.Task DownloadWritesTheBytesInMemoryElseAsksTheServiceAndFailsWithoutIt()
        {
            var value = new DataFileValue(-1, Guid.NewGuid(), "a.jpg", new byte[] { 1, 2, 3 });
            var file = new System.IO.FileInfo(Path.Combine(directory, "a.jpg"));

            // With bytes in memory no service is needed. The file receives them and its full path
            // is recorded.
            await value.DownloadAsync(file, null, null);
            Assert.Equal(value.Data, File.ReadAllBytes(file.FullName));
            Assert.Equal(file.FullName, value.DownloadedFilename);

            var remote = new DataFileValue(-1, Guid.NewGuid(), "b.jpg");
            // Without bytes the call needs the service, which is absent, so it throws and no
            // filename is recorded.
            await Assert.ThrowsAnyAsync<Exception>(() => remote.DownloadAsync(new System.IO.FileInfo(Path.Combine(directory, "b.jpg")), null, null));
            Assert.Null(remote.DownloadedFilename);
        }

        [Fact]
        public async System.Threading.Tasks.Task OfflineSaveKeepsTheBytesInTheWorksFolderAndWithoutBytesOrDownloadWritesNothing()
        {
            // A random, large work number keeps this test's offline folder apart from others. The
            // finally block deletes the folder.
            long work = 900000000 + new Random().Next(1000000);
            var value = new DataFileValue(work, Guid.NewGuid(), "a.ogg", new byte[] { 4, 5 });
            var empty = new DataFileValue(work, Guid.NewGuid(), "b.ogg");
            try
            {
                await value.SaveOfflineAsync(work, false);
                await empty.SaveOfflineAsync(work, false);

                Assert.Equal(value.Data, File.ReadAllBytes(value.GetFilename(null, work)));
                // A value with no bytes writes no file.
                Assert.False(File.Exists(empty.GetFilename(null, work)));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(value.GetFilename(null, work)), true);
            }
        }

        [Fact]
        public void UploadSendsOnlyNewChangedOrDeletedFilesAndAFailureIsLoggedAsFalse()
        {
            var kept = new DataFileValue(-1, Guid.NewGuid(), "a.jpg", new byte[] { 1 });
            // The only value already has an id and is not new, so nothing is sent and the call
            // succeeds without a service.
            Assert.True(DataFileValue.UploadDataFileValue(new[] { kept }, null));

            var added = new DataFileValue(-1, null, "b.jpg", new byte[] { 1 });
            // Adding a new value forces a call to the service, which fails. The method returns
            // false instead of throwing, and the value stays new.
            Assert.False(DataFileValue.UploadDataFileValue(new[] { kept, added }, null));
            Assert.True(added.IsNew);
            // Flushing puts the entry into the day's file under Logs: an AggregateException
            // followed by the name SaveDataFileValue.
            Global.FlushLog();
            var log = File.ReadAllText(Path.Combine(directory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Matches("Exception: System.AggregateException(?s:.*)SaveDataFileValue", log);
        }
    }
}
