/*
 * Keeps local copies of server files in step with the server. A single background thread runs
 * queued download and upload jobs one after another, and helpers open cached files and read
 * streams that may be compressed. AddDownload and AddUpload wrap DoDownload or DoUpload in an
 * unstarted Task, enqueue it under rwTaskQueue and signal mreTask; ProcessTasks dequeues each one,
 * starts it and waits for it. A FileTask carries the file identity and reports State, Progress and
 * ErrorMessage through change notifications. Its OnCompleted event fires with the local path on
 * success or null on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.NoahFilesService;
using Dornebex.Noah.Portable.NoahWebService;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using Directory = System.IO.Directory;

namespace Dornebex.Noah.Portable.Tools
{
    public static class NoahFiles
    {
        /// <summary>
        /// The default upload limit is 250 MiB (262,144,000 bytes), used when the company
        /// configuration gives no FileMaxLength.
        /// </summary>
        public static readonly long MAX_LENGTH = 1024 * 1024 * 250;

        public static Regex ValidateFileName { get; private set; }

        public static Regex ValidateDirectoryName { get; private set; }


        /// <summary>
        /// Every access here takes the write lock, so it acts as a plain exclusive lock around
        /// TaskQueue.
        /// </summary>
        private static readonly ReaderWriterLockSlim rwTaskQueue = new ReaderWriterLockSlim();
        private static readonly Thread taskThread;
        /// <summary>
        /// AddDownload and AddUpload set this event to wake the worker. Being auto-reset, one Set
        /// releases exactly one wait.
        /// </summary>
        private static readonly AutoResetEvent mreTask = new AutoResetEvent(false);

        static NoahFiles()
        {
            // The pattern is an anchored, negated character class of every escaped invalid
            // character, repeated 1 to 64 times. Empty names, names longer than 64 characters and
            // names containing any invalid character all fail.
            var sb = new StringBuilder();
            sb.Append("^[^");
            foreach (var item in Path.GetInvalidPathChars())
            {
                sb.Append(Regex.Escape(item.ToString()));
            }
            sb.Append("]{1,64}$");

            ValidateDirectoryName = new Regex(sb.ToString(), RegexOptions.Compiled);

            sb = new StringBuilder();
            sb.Append("^[^");
            foreach (var item in Path.GetInvalidFileNameChars())
            {
                sb.Append(Regex.Escape(item.ToString()));
            }
            sb.Append("]{1,64}$");

            ValidateFileName = new Regex(sb.ToString(), RegexOptions.Compiled);

            // The queue must exist before the worker thread starts reading it.
            TaskQueue = new Queue<Task>();

            taskThread = new Thread(ProcessTasks);
            // A background thread does not keep the process alive when the application exits.
            taskThread.IsBackground = true;
            taskThread.Start();
        }

        /// <summary>
        /// The worker loop runs for the whole process lifetime, so at most one queued transfer runs
        /// at a time.
        /// </summary>
        private static void ProcessTasks()
        {
            Task item = null;
            while (true)
            {
                item = null;
                rwTaskQueue.EnterWriteLock();
                try
                {
                    if (TaskQueue.Count > 0)
                    {
                        item = TaskQueue.Dequeue();
                    }
                }
                finally
                {
                    rwTaskQueue.ExitWriteLock();
                }
                if (item == null)
                {
                    // A Set from the Add methods ends the wait at once, and the 5-second timeout
                    // is a fallback poll. A Set that arrives while a task is running stays
                    // signalled, so the next wait returns immediately.
                    mreTask.WaitOne(5000);
                    continue;
                }

                // Start followed by Wait runs transfers strictly in order. Each task blocks on its
                // Do method through GetResult, so Wait returns only after the transfer has
                // finished.
                item.Start();
                item.Wait();
            }
        }

        private static Queue<Task> TaskQueue { get; set; }

        /// <summary>
        /// Describes one transfer. Each property raises a change notification only when its value
        /// actually differs, and Type starts as File.
        /// </summary>
        public class FileTask : BaseModel
        {
            public FileTask()
            {
                Type = TypeFileData.File;
            }

            public event NoahFilesOnCompletedEventHandler OnCompleted;

            /// <summary>
            /// Invokes the handlers synchronously on whichever thread calls this method.
            /// </summary>
            public void RaiseOnCompleted(string filename)
            {
                OnCompleted?.Invoke(filename);
            }

            private Guid idFile;
            public Guid IdFile
            {
                get { return idFile; }
                set
                {
                    if (idFile != value)
                    {
                        idFile = value;
                        RaisePropertyChanged("IdFile");
                    }
                }
            }

            private Guid idDirectory;
            public Guid IdDirectory
            {
                get { return idDirectory; }
                set
                {
                    if (idDirectory != value)
                    {
                        idDirectory = value;
                        RaisePropertyChanged("IdDirectory");
                    }
                }
            }

            private int version;
            public int Version
            {
                get { return version; }
                set
                {
                    if (version != value)
                    {
                        version = value;
                        RaisePropertyChanged("Version");
                    }
                }
            }

            private TypeFileData type;
            public TypeFileData Type
            {
                get { return type; }
                set
                {
                    if (type != value)
                    {
                        type = value;
                        RaisePropertyChanged("Type");
                    }
                }
            }

            /// <summary>
            /// Progress is null when no transfer phase is running, and otherwise a fraction from 0
            /// to 1.
            /// </summary>
            private double? progress;
            public double? Progress
            {
                get { return progress; }
                set
                {
                    if (progress != value)
                    {
                        progress = value;
                        RaisePropertyChanged("Progress");
                    }
                }
            }

            private NoahFilesQueueState state;
            public NoahFilesQueueState State
            {
                get { return state; }
                set
                {
                    if (state != value)
                    {
                        state = value;
                        RaisePropertyChanged("State");
                    }
                }
            }

            private string localFilename;
            public string LocalFilename
            {
                get { return localFilename; }
                set
                {
                    if (localFilename != value)
                    {
                        localFilename = value;
                        RaisePropertyChanged("LocalFilename");
                    }
                }
            }

            private string errorMessage;
            public string ErrorMessage
            {
                get { return errorMessage; }
                set
                {
                    if (errorMessage != value)
                    {
                        errorMessage = value;
                        RaisePropertyChanged("ErrorMessage");
                    }
                }
            }
        }

        /// <summary>
        /// Streams one file from the file service to LocalFilename inside Task.Run. State and
        /// Progress changes go through Global.Action. The file's server timestamps are copied onto
        /// the local file at the end.
        /// </summary>
        private static async Task DoDownload(FileTask current)
        {
            await Task.Run(() =>
            {
                try
                {
                    // A null task or an unknown file ends quietly, without changing State or
                    // raising OnCompleted.
                    if (current == null)
                        return;

                    Global.Action(() => { current.State = NoahFilesQueueState.StartingDownload; });

                    var noahFileInfo = CacheObject.LoadFileInfo(current.IdFile, current.Version);

                    if (noahFileInfo == null)
                        return;

                    // If no data exists for the requested Type, this is null. The later
                    // dereference then throws, and the catch reports Error.
                    var currentFileData = noahFileInfo.Data.Where(x => x.Type == current.Type).FirstOrDefault();

                    var apiFiles = Global.CreateAPIFiles();

                    try
                    {

                        // Data goes into a ".tmp" sibling first and replaces the target only after
                        // the full copy, so a failed transfer leaves the target's earlier contents
                        // in place.
                        var tempFilename = $"{current.LocalFilename}.tmp";

                        // The target stays open, shared for reading only, while the copy runs. It
                        // is closed at the end of the using block, which must happen before the
                        // delete and move below.
                        using (var destinationFile = File.Open(current.LocalFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                        using (var localFileStream = File.Open(tempFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            var sourceStream = apiFiles.DownloadFile(Global.User.Login, Global.User.Password, Global.Company.Id.ToString(), current.IdFile.ToString(), (int)current.Type, currentFileData.Version);
                            byte[] buffer = new byte[1 << 14];
                            int count = 0;

                            Global.Action(() =>
                            {
                                current.Progress = 0;
                                current.State = NoahFilesQueueState.Downloading;
                            });

                            while ((count = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                localFileStream.Write(buffer, 0, count);
                                // Progress is bytes written divided by the expected length, e.g.
                                // 16,384 of 65,536 gives 0.25. A zero position or length is
                                // replaced by 1 to avoid dividing by zero.
                                var p = (double)(localFileStream.Position == 0 ? 1 : localFileStream.Position) / (double)(currentFileData.Length == 0 ? 1 : currentFileData.Length);
                                Global.Action(p, (progress) => { current.Progress = progress; });
                            }
                            Global.Action(() =>
                            {
                                current.Progress = 1;
                            });
                        }

                        // File.Move fails when the destination exists, so the old copy is deleted
                        // first.
                        if (File.Exists(current.LocalFilename))
                        {
                            File.Delete(current.LocalFilename);
                        }
                        File.Move(tempFilename, current.LocalFilename);
                    }
                    finally
                    {
                        // Closing the service channel is best effort; a failure there is swallowed
                        // so it does not replace the transfer's own outcome.
                        try
                        {
                            (apiFiles as System.ServiceModel.IServiceChannel)?.Close();
                        }
                        catch { }
                    }

                    // These server timestamps let DownloadFromCache later recognise this copy as
                    // current by comparing LastWriteTimeUtc with UpdatedAt.
                    File.SetCreationTimeUtc(current.LocalFilename, currentFileData.CreatedAt);
                    File.SetLastWriteTimeUtc(current.LocalFilename, currentFileData.UpdatedAt);

                    Global.Action(() =>
                    {
                        current.Progress = null;
                        current.State = NoahFilesQueueState.Finish;
                    });
                    current.RaiseOnCompleted(current.LocalFilename);
                }
                catch (Exception ex)
                {
                    // On failure, OnCompleted(null) is raised inside the Global.Action callback,
                    // together with the Error state.
                    Global.Action(() =>
                    {
                        current.Progress = null;
                        current.State = NoahFilesQueueState.Error;
                        current.RaiseOnCompleted(null);
                    });
                }
            });
        }

        /// <summary>
        /// Uploads LocalFilename as a new version of the task's Type. It checks the size limit and
        /// skips the upload when the MD5 matches the stored data. Otherwise it creates the file
        /// record if needed, registers a FileData to obtain a version number, streams the content,
        /// confirms completion on the server and invalidates cached entries.
        /// </summary>
        private static async Task DoUpload(FileTask current)
        {
            if (current == null)
                return;
            // ErrorMessage is cleared on the caller's thread before the background work starts.
            current.ErrorMessage = null;
            await Task.Run(async () =>
            {
                try
                {
                    await Global.ActionAsync(() =>
                    {
                        current.Progress = 0;
                        current.State = NoahFilesQueueState.StartingUpload;
                    });

                    var fileInfo = new FileInfo(current.LocalFilename);

                    using (var fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var maxLength = Global.Company.Configuration.FileMaxLength ?? MAX_LENGTH;

                        // The company's FileMaxLength overrides MAX_LENGTH when set, and an
                        // oversized file ends in Error with the message "File too long".
                        if (fileStream.Length > maxLength)
                        {
                            throw new Exception("File too long");
                        }

                        var hash = UtilitiesLibrary.Data.Cryptography.ToMD5(fileStream);
                        // Hashing read the stream to its end, so it is rewound before the upload
                        // reads it again.
                        fileStream.Seek(0, SeekOrigin.Begin);

                        NoahWebService.File file = null;
                        FileData currentFileData = null;
                        // Guid.Empty marks a file that has no server record yet, so there is
                        // nothing to compare against.
                        if (current.IdFile != Guid.Empty)
                        {
                            var noahFileInfo = CacheObject.LoadFileInfo(current.IdFile, 0);
                            file = noahFileInfo.File;
                            currentFileData = noahFileInfo.Data.Where(x => x.Type == current.Type).FirstOrDefault();
                            if (currentFileData != null)
                            {
                                // If the content is identical to what is stored for this Type, the
                                // task finishes without uploading or creating a new version.
                                if (UtilitiesLibrary.Data.Arrays.Compare(hash, currentFileData.MD5Hash))
                                {
                                    await Global.ActionAsync(()=> 
                                    { 
                                        current.Progress = null;
                                        current.State = NoahFilesQueueState.Finish;
                                    });
                                    current.RaiseOnCompleted(current.LocalFilename);
                                    return;
                                }
                            }
                        }


                        // Without an existing record, a new file is created in IdDirectory, named
                        // after the local file. Its id is copied back to the task, so the upload
                        // and later calls address it.
                        if (file == null)
                        {
                            file = new NoahWebService.File()
                            {
                                Id = Guid.NewGuid(),
                                IsNew = true,
                                IdDirectory = current.IdDirectory,
                                FileName = Path.GetFileName(current.LocalFilename),
                                CreatedAt = DateTime.UtcNow
                            };
                            if (!Global.CallAPI((x) => x.SaveFile(file), true))
                            {
                                current.ErrorMessage = "SaveFile returns false";
                                throw new Exception("Error saving file");
                            }

                            current.IdFile = file.Id;
                        }

                        var fileData = new FileData()
                        {
                            IsNew = true,
                            IdFile = file.Id,
                            Type = current.Type,
                            Version = 0,
                            IdUser = Global.User.Id,
                            MD5Hash = hash,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = fileInfo.LastWriteTimeUtc,
                            AccessedAt = fileInfo.LastAccessTimeUtc
                        };

                        int version = 0;
                        // The server assigns the version through the out parameter. That number is
                        // stored on fileData and used for both the uploaded stream and the
                        // completion check.
                        if (!Global.CallAPI((x) => x.SaveFileData(out version, fileData), true))
                        {
                            current.ErrorMessage = "SaveFileData returns false";
                            throw new Exception("Error saving file data");
                        }

                        fileData.Version = version;

                        var apiFiles = Global.CreateAPIFiles();
                        try
                        {
                            await Global.ActionAsync(() =>
                            {
                                current.Progress = 0;
                                current.State = NoahFilesQueueState.Uploading;
                            });

                            // Progress is reported at most about once per second. The ActionAsync
                            // call inside the handler is not awaited, so reading the stream never
                            // waits for the update.
                            DateTime nextUpdateProgress = DateTime.UtcNow.AddSeconds(1);

                            ProgressStream progressStream = new ProgressStream(fileStream);
                            progressStream.ProgressChanged += (double p) =>
                            {
                                if (DateTime.UtcNow > nextUpdateProgress)
                                {
                                    nextUpdateProgress = DateTime.UtcNow.AddSeconds(1);
                                    Global.ActionAsync(() => { current.Progress = p; });
                                }
                            };
                            apiFiles.UploadFile(new UploadFileStream()
                            {
                                IdFile = current.IdFile.ToString(),
                                IdCompany = Global.Company.Id.ToString(),
                                Login = Global.User.Login,
                                Password = Global.User.Password,
                                Type = (int)current.Type,
                                Version = version,
                                Stream = progressStream
                            });

                            // The upload is only reported finished after the server confirms this
                            // version is complete; otherwise the task ends in Error.
                            if (!Global.CallAPI((x) => x.CheckFileCompleted(fileData.IdFile, fileData.Type, version), true))
                            {
                                current.ErrorMessage = "CheckFileCompleted returns false";
                                throw new Exception("Checking file fail");
                            }
                            // Invalidates both the directory listing and the file's own cache
                            // entries, so later loads see the new version.
                            Global.Cache.InvalidateDependency($"Files.{current.IdDirectory.ToString("N")}.ListChanged");
                            Global.Cache.InvalidateDependency(fileData.IdFile.ToString("N"));

                            await Global.ActionAsync(() =>
                            {
                                current.Progress = 1;
                            });
                        }
                        finally
                        {
                            try
                            {
                                (apiFiles as System.ServiceModel.IServiceChannel)?.Close();
                            }
                            catch { }
                        }
                    }

                    await Global.ActionAsync(() =>
                    {
                        current.Progress = null;
                        current.State = NoahFilesQueueState.Finish;
                    });
                    current.RaiseOnCompleted(current.LocalFilename);
                }
                catch (Exception ex)
                {
                    // ErrorMessage takes the exception text. OnCompleted(null) is raised inside
                    // the same callback.
                    await Global.ActionAsync(() =>
                    {
                        current.ErrorMessage = ex.Message;
                        current.Progress = null;
                        current.State = NoahFilesQueueState.Error;
                        current.RaiseOnCompleted(null);
                    });
                }
            });
        }

        /// <summary>
        /// Works out the cache path for a task and completes at once when a current copy is already
        /// there. Otherwise it creates the cache folders and queues a download. Any exception, such
        /// as a file that cannot be loaded, is reported as Error with OnCompleted(null).
        /// </summary>
        public static void DownloadFromCache(FileTask task)
        {
            try
            {
                var noahFileInfo = CacheObject.LoadFileInfo(task.IdFile, task.Version);

                // A Version of 0 is replaced by the version of the first data entry, so the task
                // carries a concrete number from here on.
                if (task.Version == 0 && noahFileInfo != null && noahFileInfo.Data != null && noahFileInfo.Data.Length > 0)
                {
                    task.Version = noahFileInfo.Data[0].Version;
                }

                // The layout is <temp>/NoahCache/<IdFile as 32 hex digits>/<name>. For a Type
                // other than File, the type name goes before the extension, so "report.pdf"
                // becomes "report.<Type>.pdf".
                var path = Path.Combine(Path.GetTempPath(), "NoahCache");
                var pathFolderGuid = Path.Combine(path, task.IdFile.ToString("N"));
                var filename = Path.Combine(pathFolderGuid, $"{Path.GetFileNameWithoutExtension(noahFileInfo.File.FileName)}{(task.Type == TypeFileData.File ? string.Empty : ("." + task.Type.ToString()))}{Path.GetExtension(noahFileInfo.File.FileName)}");
                task.LocalFilename = filename;

                var fileInfo = new FileInfo(filename);

                if (fileInfo.Exists)
                {
                    var currentFileData = noahFileInfo.Data.Where(x => x.Type == task.Type).FirstOrDefault();

                    // Compare date (without milliseconds)
                    if (Math.Abs(fileInfo.LastWriteTimeUtc.Subtract(currentFileData.UpdatedAt).TotalSeconds) < 1)
                    {
                        // A current cached copy completes synchronously on the caller's thread,
                        // without queueing anything.
                        task.RaiseOnCompleted(filename);
                        return;
                    }
                }

                if (!Directory.Exists(path))
                {
                    var directoryInfo = Directory.CreateDirectory(path);
                    // Only the NoahCache root is marked hidden; the per-file folders below it are
                    // not.
                    directoryInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                }

                if (!Directory.Exists(pathFolderGuid))
                {
                    Directory.CreateDirectory(pathFolderGuid);
                }

                // The returned Task is not awaited; the outcome arrives through OnCompleted.
                AddDownload(task);
            }
            catch (Exception ex)
            {
                Global.Action(() =>
                {
                    task.Progress = null;
                    task.State = NoahFilesQueueState.Error;
                    task.RaiseOnCompleted(null);
                });

            }
        }


        public delegate void NoahFilesOnCompletedEventHandler(string filename);

        public enum NoahFilesQueueState
        {
            Waiting,
            StartingDownload,
            Downloading,
            StartingUpload,
            Uploading,
            Finish,
            Error
        }

        /// <summary>
        /// The Task is created unstarted, and the worker starts it in queue order. A caller
        /// awaiting it therefore also waits for every earlier queued transfer.
        /// </summary>
        public static Task AddDownload(FileTask task)
        {
            rwTaskQueue.EnterWriteLock();
            try
            {
                var t = new Task(() =>
                {
                    DoDownload(task).GetAwaiter().GetResult();
                });
                TaskQueue.Enqueue(t);
                return t;
            }
            finally
            {
                rwTaskQueue.ExitWriteLock();
                // The event is set after the lock is released, so the woken worker can take the
                // queue at once.
                mreTask.Set();
            }
        }

        /// <summary>
        /// Queues an upload exactly the way AddDownload queues a download, returning the unstarted
        /// Task after the lock is released.
        /// </summary>
        internal static Task AddUpload(FileTask task)
        {
            Task t = null;
            rwTaskQueue.EnterWriteLock();
            try
            {
                t = new Task(() =>
                {
                    DoUpload(task).GetAwaiter().GetResult();
                });
                TaskQueue.Enqueue(t);
            }
            finally
            {
                rwTaskQueue.ExitWriteLock();
                mreTask.Set();
            }
            return t;
        }

        public static void OpenFromCache(FileTask task)
        {
            // The handler is attached before DownloadFromCache runs, because a current cached copy
            // raises OnCompleted during that call.
            task.OnCompleted += (filename) => { OpenFile(filename); };
            DownloadFromCache(task);
        }

        public static void OpenFile(string filename)
        {
            // A null filename comes from a failed transfer and is ignored.
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    // Opens the file with its associated application. If that throws, the shell's
                    // "openas" verb is used so an application can be chosen, with an error dialog
                    // enabled.
                    Process.Start(filename);
                }
                catch
                {
                    var processInfo = new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Normal,
                        FileName = filename,
                        Verb = "openas",
                        UseShellExecute = true,
                        ErrorDialog = true
                    };
                    Process.Start(processInfo);
                }
            }
        }

        /// <summary>
        /// Returns the whole content as text after gzip or zlib decompression when detected, taking
        /// the encoding from a byte order mark if present. Disposing the reader also disposes the
        /// intermediate MemoryStream.
        /// </summary>
        public static string ReadAllText(Stream stream, bool leaveOpen)
        {
            using (var decompressedStream = ReadAndDecompressStream(stream, leaveOpen))
            using (StreamReader streamReader = new StreamReader(decompressedStream, true))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// stream must be seekable and positioned at the start of the data. The result is a
        /// MemoryStream rewound to position 0, owned by the caller.
        /// </summary>
        public static MemoryStream ReadAndDecompressStream(Stream stream, bool leaveOpen)
        {
            bool isGzipStream, isDeflateStream;

            IsCompressedStream(stream, out isGzipStream, out isDeflateStream);

            if (isGzipStream)
            {
                return DecompressGzipStream(stream, leaveOpen);
            }
            else if (isDeflateStream)
            {
                // DeflateStream reads raw deflate data, so the two zlib header bytes are skipped.
                stream.Seek(2, SeekOrigin.Current);
                return DecompressDeflateStream(stream, leaveOpen);
            }

            // Uncompressed data is copied from the current position, and the source stays open
            // whatever leaveOpen says.
            return ReadStream(stream);
        }

        /// <summary>
        /// Peeks at two bytes from the current position and seeks back, leaving the position
        /// unchanged. A non-seekable stream throws, and a stream shorter than 2 bytes counts as
        /// uncompressed.
        /// </summary>
        public static void IsCompressedStream(Stream stream, out bool isGzipStream, out bool isDeflateStream)
        {
            isGzipStream = false;
            isDeflateStream = false;
            if (!stream.CanSeek)
            {
                throw new Exception("The stream need allow Seek");
            }
            if (stream.Length >= 2)
            {
                var header = new byte[2];

                stream.Read(header, 0, header.Length);
                stream.Seek(-header.Length, SeekOrigin.Current);
                isGzipStream = IsGzipStream(header);
                if (!isGzipStream)
                {
                    isDeflateStream = IsDeflateStream(header);
                }
            }
        }

        public static bool IsDeflateStream(byte[] header)
        {
            // This is the zlib header test from RFC 1950: compression method 8 in the low nibble
            // of the first byte, and a 16-bit header value divisible by 31. For example 0x78 0x9C
            // gives 0x789C = 30876 = 31 × 996.
            return header != null && header.Length >= 2
                ? (header[0] & 0x0F) == 0x08 && ((header[0] << 8) + header[1]) % 31 == 0
                : false;
        }

        public static bool IsGzipStream(byte[] header)
        {
            // Checks the two-byte gzip magic number 0x1F 0x8B.
            return header != null && header.Length >= 2
                ? header[0] == 0x1F && header[1] == 0x8B
                : false;
        }


        public static MemoryStream DecompressGzipStream(Stream stream, bool leaveOpen)
        {
            var outputStream = new MemoryStream();
            // Disposing the GZipStream closes the source unless leaveOpen is true. The output is
            // rewound so callers read from the start.
            using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen))
            {
                gzipStream.CopyTo(outputStream);
            }
            outputStream.Seek(0, SeekOrigin.Begin);
            return outputStream;
        }

        public static MemoryStream DecompressDeflateStream(Stream stream, bool leaveOpen)
        {
            var outputStream = new MemoryStream();
            // Expects raw deflate data, so a zlib header must already be skipped. Ownership of the
            // source follows leaveOpen, as for gzip.
            using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress, leaveOpen))
            {
                deflateStream.CopyTo(outputStream);
            }
            outputStream.Seek(0, SeekOrigin.Begin);
            return outputStream;
        }

        public static MemoryStream ReadStream(Stream stream)
        {
            var outputStream = new MemoryStream();
            stream.CopyTo(outputStream);
            outputStream.Seek(0, SeekOrigin.Begin);
            return outputStream;
        }

        /// <summary>
        /// Matching is case-insensitive. Both image/jpg and image/jpeg map to ".jpg", and any other
        /// type returns null.
        /// </summary>
        public static string GetExtensionFromContentType(string contentType)
        {
            switch (contentType.ToLower())
            {
                case "application/zip": return ".zip";
                case "application/xml": return ".xml";
                case "application/xml+gzip": return ".xml.gz";
                case "audio/aac": return ".aac";
                case "audio/mp3": return ".mp3";
                case "audio/ogg": return ".ogg";
                case "image/jpg": return ".jpg";
                case "image/jpeg": return ".jpg";
                case "image/png": return ".png";
                case "text/plain": return ".txt";
                default: return null;
            }
        }
    }
}
