using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;
using Directory = Dornebex.Noah.Portable.NoahWebService.Directory;

namespace Dornebex.Noah.Portable.Controls.FileBrowser
{
    /// <summary>
    /// The files of one object (a trial, an accession, an inventory task …): its root directory
    /// on the server, the subdirectories and files of the directory shown, and the transfers. The
    /// bytes go through NoahFiles' queue, so an upload goes on after the window closes.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        /// <summary>
        /// A row of the grid: a subdirectory or a file of the directory shown.
        /// </summary>
        public class Item
        {
            public string Name { get; protected set; }
            public long? Length { get; protected set; }
            public DateTime? UpdatedAt { get; protected set; }
            public bool IsDirectory => this is DirectoryItem;
        }

        public class DirectoryItem : Item
        {
            public DirectoryItem(Directory data, string name, DirectoryItem parent)
            {
                Data = data;
                Name = name;
                Parent = parent;
            }

            public Directory Data { get; }
            public DirectoryItem Parent { get; }

            /// <summary>
            /// The path from the root, as the window shows it.
            /// </summary>
            public string FullName => Parent == null ? Name : Parent.FullName + " / " + Name;
        }

        public class FileItem : Item
        {
            public FileItem(NoahWebService.FileInfo data)
            {
                Data = data;
                Name = data.File.FileName;
                var current = data.Data?.FirstOrDefault(x => x.Type == TypeFileData.File);
                Length = current?.Length;
                UpdatedAt = current?.UpdatedAt.ToLocalTime();
            }

            public NoahWebService.FileInfo Data { get; }
        }

        private string title;
        private DirectoryItem currentDirectory;
        private Item selectedFile;
        private Item[] rootFiles = new Item[0];

        /// <summary>
        /// The object's root directory, once the server has given it.
        /// </summary>
        public Guid idRootDirectory;

        public DialogViewModel()
        {
            OpenCommand = new SimpleCommand(
                o => SelectedFile != null,
                o =>
                {
                    if (SelectedFile is DirectoryItem directory)
                        ChangeDirectory(directory);
                    else
                        OpenFile((FileItem)SelectedFile);
                });
            OpenCommand.AddPropertyDependency(nameof(SelectedFile), this);

            UpCommand = new SimpleCommand(o => CurrentDirectory?.Parent != null, o => ChangeDirectory(CurrentDirectory.Parent));
            UpCommand.AddPropertyDependency(nameof(CurrentDirectory), this);

            RefreshCommand = new SimpleCommand(
                o => CurrentDirectory != null,
                o =>
                {
                    Global.Cache.InvalidateDependency($"Files.{CurrentDirectory.Data.Id.ToString("N")}.ListChanged");
                    PopulateFileList();
                });
            RefreshCommand.AddPropertyDependency(nameof(CurrentDirectory), this);

            // The parameter is a file to upload (full name, extension, name to give it or null,
            // the window that owns its messages, the progress to finish or null, sent by
            // Bluetooth). Without one the user picks the files.
            UploadFileCommand = new SimpleCommand(
                o => CurrentDirectory != null,
                o =>
                {
                    if (o is Tuple<string, string, string, Window, ProgressBarViewModel.SubTask, bool> t)
                        UploadFile(CurrentDirectory, t.Item1, t.Item2, t.Item3, t.Item4, t.Item5, t.Item6);
                    else
                        UploadFilesFromDisk();
                });
            UploadFileCommand.AddPropertyDependency(nameof(CurrentDirectory), this);

            TakePhotoCommand = new SimpleCommand(o => CurrentDirectory != null, o => TakePhoto());
            TakePhotoCommand.AddPropertyDependency(nameof(CurrentDirectory), this);
        }

        public Window Window { get; set; }

        public ObjectType ObjectType { get; private set; }
        public Guid IdObject { get; private set; }

        /// <summary>
        /// The name the root shows (the object's code); without one, the root directory's own.
        /// </summary>
        public string Root { get; private set; }

        /// <summary>
        /// What a photo is called: the text with @YEAR, @MONTH, @DAY, @HOUR, @MINUTE and @SECOND
        /// replaced by the photo's time. The phone names its photos by it too.
        /// </summary>
        public string PhotoFilenamePattern { get; private set; }

        /// <summary>
        /// With filters, the listing holds only the files whose metadata passes them all (the
        /// server checks them).
        /// </summary>
        public FileMetadataFilter[] MetadataFilters { get; private set; }

        public ProgressBarViewModel BackgroundProgress { get; } = new ProgressBarViewModel();

        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    RaisePropertyChanged();
                }
            }
        }

        public DirectoryItem CurrentDirectory
        {
            get { return currentDirectory; }
            private set
            {
                if (currentDirectory != value)
                {
                    currentDirectory = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The rows of the directory shown: its subdirectories, then its files, each by name.
        /// Changed each time a listing ends.
        /// </summary>
        public Item[] RootFiles
        {
            get { return rootFiles; }
            private set
            {
                rootFiles = value;
                RaisePropertyChanged();
            }
        }

        public Item SelectedFile
        {
            get { return selectedFile; }
            set
            {
                if (selectedFile != value)
                {
                    selectedFile = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True once a listing has ended, and raised each time one that PopulateFileList started
        /// ends, even when it failed: callers that list before they open the window (or instead of
        /// opening it) wait for it.
        /// </summary>
        public bool ListFilesBeforeOpen { get; private set; }

        public SimpleCommand OpenCommand { get; }
        public SimpleCommand UpCommand { get; }
        public SimpleCommand RefreshCommand { get; }
        public SimpleCommand UploadFileCommand { get; }
        public SimpleCommand TakePhotoCommand { get; }

        /// <summary>
        /// Sets the object whose files are shown and lists its root directory.
        /// </summary>
        public void Start(ObjectType objectType, Guid idObject, string title, string root, string photoFilenamePattern, string photoMetadata, FileMetadataFilter[] metadataFilters)
        {
            // photoMetadata reaches the listing as the filters the window built from it.
            ObjectType = objectType;
            IdObject = idObject;
            Title = title;
            Root = root;
            PhotoFilenamePattern = photoFilenamePattern;
            MetadataFilters = metadataFilters;
            PopulateFileList();
        }

        /// <summary>
        /// Lists the directory shown (the root, found or created on the server, the first time)
        /// on a pool thread; the rows reach RootFiles on the UI thread.
        /// </summary>
        public void PopulateFileList()
        {
            var directory = CurrentDirectory;
            Global.ThreadPool.Enqueue(() =>
            {
                Item[] items = null;
                try
                {
                    if (directory == null)
                    {
                        idRootDirectory = GetRootDirectory(ObjectType, IdObject);
                        if (idRootDirectory == Guid.Empty)
                            throw new Exception("The server gives no directory for these files");
                        var data = CacheObject.LoadDirectory(idRootDirectory) ?? new Directory { Id = idRootDirectory };
                        directory = new DirectoryItem(data, Root ?? data.Name, null);
                    }
                    items = ListDirectory(directory);
                }
                catch (Exception ex)
                {
                    Global.Log("FileBrowser", "Exception", ex.ToString());
                    NoahMessageBox.Show(ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, Window);
                }
                Global.Action(() =>
                {
                    if (items != null && (CurrentDirectory == null || CurrentDirectory == directory))
                    {
                        CurrentDirectory = directory;
                        RootFiles = items;
                    }
                    ListFilesBeforeOpen = true;
                    RaisePropertyChanged(nameof(ListFilesBeforeOpen));
                });
            });
        }

        internal static Guid GetRootDirectory(ObjectType objectType, Guid idObject)
        {
            switch (objectType)
            {
                case ObjectType.Entry:
                    return Global.CallAPI(x => x.CreateEntryRootDirectory(idObject), true);
                case ObjectType.Accession:
                    return Global.CallAPI(x => x.CreateAccessionRootDirectory(idObject), true);
                case ObjectType.InventoryTask:
                    return Global.CallAPI(x => x.CreateInventoryTaskRootDirectory(idObject), true);
                case ObjectType.ResearchPlant:
                    return Global.CallAPI(x => x.CreateResearchPlantRootDirectory(idObject), true);
                case ObjectType.Trial:
                    return Global.CallAPI(x => x.CreateTrialRootDirectory(idObject), true);
                default:
                    // A root directory, or one of the directories related to an accession: the id
                    // is the directory's.
                    return idObject;
            }
        }

        private Item[] ListDirectory(DirectoryItem directory)
        {
            var id = directory.Data.Id;
            var directories = (Global.CallAPI(x => x.ListDirectories(id), true) ?? new Guid[0])
                .Select(x => CacheObject.LoadDirectory(x))
                .Where(x => x != null)
                .Select(x => new DirectoryItem(x, x.Name, directory))
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase);

            Guid[] idsFile;
            if (MetadataFilters == null)
            {
                idsFile = CacheObject.ListFiles(id);
            }
            else
            {
                var request = new ListFilesWithMetadataRequest { IdsDirectory = new[] { id }, Filters = MetadataFilters };
                idsFile = Global.CallAPI(x => x.ListFilesWithMetadata(request), true)?
                    .Where(x => x.Item1 == id)
                    .SelectMany(x => x.Item2)
                    .ToArray();
            }
            var files = (idsFile ?? new Guid[0])
                .Select(x => CacheObject.LoadFileInfo(x, 0))
                .Where(x => x != null)
                .Select(x => new FileItem(x))
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase);

            return directories.Cast<Item>().Concat(files).ToArray();
        }

        private void ChangeDirectory(DirectoryItem directory)
        {
            CurrentDirectory = directory;
            RootFiles = new Item[0];
            PopulateFileList();
        }

        /// <summary>
        /// Downloads the file to the local cache (unless the copy there is current) and opens it
        /// with its program.
        /// </summary>
        private void OpenFile(FileItem file)
        {
            var task = new NoahFiles.FileTask { IdFile = file.Data.File.Id };
            var progress = Follow(task);
            task.OnCompleted += filename =>
            {
                progress.IsFinished = true;
                if (filename == null)
                    NoahMessageBox.Show($"The file {file.Name} could not be downloaded", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, Window);
            };
            Global.ThreadPool.Enqueue(() => NoahFiles.OpenFromCache(task));
        }

        /// <summary>
        /// The photo's name from PhotoFilenamePattern at the given time, without extension.
        /// </summary>
        public string GetPhotoFilename(DateTime date)
        {
            return GetPhotoFilename(PhotoFilenamePattern, date);
        }

        internal static string GetPhotoFilename(string pattern, DateTime date)
        {
            return pattern
                .Replace("@YEAR", date.ToString("yyyy"))
                .Replace("@MONTH", date.ToString("MM"))
                .Replace("@DAY", date.ToString("dd"))
                .Replace("@HOUR", date.ToString("HH"))
                .Replace("@MINUTE", date.ToString("mm"))
                .Replace("@SECOND", date.ToString("ss"));
        }

        /// <summary>
        /// Queues the upload of a file into directory. Its name there is the one given; else, for
        /// a photo from the phone, the pattern's; else its own. A file of that name already in the
        /// directory gets a new version. The progress (a new one if none) ends with the upload.
        /// </summary>
        private void UploadFile(DirectoryItem directory, string fullName, string extension, string forceFilename, Window owner, ProgressBarViewModel.SubTask progress, bool byBluetooth)
        {
            var name = forceFilename
                ?? (byBluetooth && !string.IsNullOrEmpty(PhotoFilenamePattern) ? GetPhotoFilename(DateTime.Now) : Path.GetFileName(fullName));
            if (string.IsNullOrEmpty(Path.GetExtension(name)))
                name += extension ?? Path.GetExtension(fullName);

            if (!NoahFiles.ValidateFileName.IsMatch(name))
            {
                if (progress != null)
                    progress.IsFinished = true;
                NoahMessageBox.Show($"The name {name} is not a valid file name", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, owner);
                return;
            }

            // The server takes the name of the file sent: a file to rename is sent as a copy.
            string copyDirectory = null;
            var localFilename = fullName;
            if (name != Path.GetFileName(fullName))
            {
                copyDirectory = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NoahUpload", Guid.NewGuid().ToString("N"))).FullName;
                localFilename = Path.Combine(copyDirectory, name);
                System.IO.File.Copy(fullName, localFilename);
            }

            var existing = directory == CurrentDirectory
                ? RootFiles.OfType<FileItem>().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
                : null;
            var task = new NoahFiles.FileTask
            {
                IdDirectory = directory.Data.Id,
                IdFile = existing?.Data.File.Id ?? Guid.Empty,
                LocalFilename = localFilename
            };
            progress = Follow(task, progress);
            task.OnCompleted += filename =>
            {
                progress.IsFinished = true;
                if (copyDirectory != null)
                {
                    try { System.IO.Directory.Delete(copyDirectory, true); } catch (IOException) { }
                }
                if (filename == null)
                {
                    Global.Log("FileBrowser", "Upload", $"{name}: {task.ErrorMessage}");
                    NoahMessageBox.Show($"The file {name} could not be uploaded: {task.ErrorMessage}", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, owner);
                }
                else if (CurrentDirectory == directory)
                {
                    PopulateFileList();
                }
            };
            NoahFiles.AddUpload(task);
        }

        /// <summary>
        /// The transfer's progress shown on the background bar.
        /// </summary>
        private ProgressBarViewModel.SubTask Follow(NoahFiles.FileTask task, ProgressBarViewModel.SubTask progress = null)
        {
            progress = progress ?? BackgroundProgress.AppendSubtask();
            task.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(task.Progress) && task.Progress.HasValue)
                    progress.Value = task.Progress.Value * progress.Maximum;
            };
            return progress;
        }

        private void UploadFilesFromDisk()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Title = Title };
            if (dialog.ShowDialog(Window) == true)
            {
                foreach (var filename in dialog.FileNames)
                    UploadFile(CurrentDirectory, filename, null, null, Window, null, false);
            }
        }

        /// <summary>
        /// Opens the system's camera; once it is closed, the photos it saved meanwhile (in the
        /// Pictures' Camera Roll) go up into the directory shown, named by the pattern.
        /// </summary>
        private void TakePhoto()
        {
            var directory = CurrentDirectory;
            var owner = Window;
            TakePhotos(owner, photos =>
            {
                foreach (var photo in photos)
                {
                    var name = string.IsNullOrEmpty(PhotoFilenamePattern) ? null : GetPhotoFilename(photo.CreationTime);
                    UploadFile(directory, photo.FullName, photo.Extension, name, owner, null, false);
                }
            });
        }

        /// <summary>
        /// Opens the system's camera; once it is closed, taken gets (on the UI thread) the photos it
        /// saved meanwhile, oldest first.
        /// </summary>
        internal static void TakePhotos(Window owner, Action<System.IO.FileInfo[]> taken)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Camera Roll");
            var startedAt = DateTime.Now;
            try
            {
                Process.Start("microsoft.windows.camera:");
            }
            catch (Exception ex)
            {
                NoahMessageBox.Show($"The camera could not be opened: {ex.Message}", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, owner);
                return;
            }
            Global.ThreadPool.Enqueue(() =>
            {
                // The camera's process shows up within a few seconds of the launch.
                Process camera = null;
                for (int i = 0; i < 100 && camera == null; i++)
                {
                    Thread.Sleep(100);
                    camera = Process.GetProcessesByName("WindowsCamera").FirstOrDefault();
                }
                camera?.WaitForExit();

                var photos = System.IO.Directory.Exists(folder)
                    ? new System.IO.DirectoryInfo(folder).GetFiles().Where(x => x.CreationTime >= startedAt).OrderBy(x => x.CreationTime).ToArray()
                    : new System.IO.FileInfo[0];
                Global.Action(() => taken(photos));
            });
        }
    }
}
