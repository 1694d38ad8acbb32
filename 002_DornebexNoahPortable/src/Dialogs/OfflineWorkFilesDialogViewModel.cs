using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// The files that an offline work keeps for a row's object (its file browser): a file given
    /// or picked from disk, or the photos taken with the camera, are copied into the work's
    /// folder and go up into the object's root directory with the work's upload.
    /// </summary>
    public class OfflineWorkFilesDialogViewModel : BaseModel
    {
        private readonly long idOfflineWork;
        private readonly CharacterizationDialogViewModel.CharacterizationConceptFileBrowser fileBrowser;
        private List<string> listFilesBeforeOpen;

        public OfflineWorkFilesDialogViewModel(long idOfflineWork, CharacterizationDialogViewModel.CharacterizationConceptFileBrowser fileBrowser)
        {
            this.idOfflineWork = idOfflineWork;
            this.fileBrowser = fileBrowser;
            listFilesBeforeOpen = ListFiles();

            // The parameter is a file to keep (full name, extension, name to give it or null, the
            // progress to finish or null, the window that owns its messages, sent by Bluetooth);
            // without one the user picks the files.
            UploadFileCommand = new SimpleCommand(
                o => fileBrowser != null,
                o =>
                {
                    if (o is Tuple<string, string, string, ProgressBarViewModel.SubTask, Window, bool> t)
                        AddFile(t.Item1, t.Item2, t.Item3, t.Item4, t.Item5, t.Item6);
                    else
                        AddFilesFromDisk();
                });
            TakePhotoCommand = new SimpleCommand(
                o => fileBrowser != null,
                o => Controls.FileBrowser.DialogViewModel.TakePhotos(Window, photos =>
                {
                    foreach (var photo in photos)
                        AddFile(photo.FullName, photo.Extension, string.IsNullOrEmpty(fileBrowser.PhotoFilenamePattern) ? null : Controls.FileBrowser.DialogViewModel.GetPhotoFilename(fileBrowser.PhotoFilenamePattern, photo.CreationTime), null, Window, false);
                }));
        }

        public Window Window { get; set; }

        /// <summary>
        /// The names of the files kept; raised each time a listing that PopulateFileList started
        /// ends (callers that list before they open the window wait for it).
        /// </summary>
        public List<string> ListFilesBeforeOpen
        {
            get { return listFilesBeforeOpen; }
            private set
            {
                listFilesBeforeOpen = value;
                RaisePropertyChanged(nameof(ListFilesBeforeOpen));
            }
        }

        public SimpleCommand UploadFileCommand { get; }
        public SimpleCommand TakePhotoCommand { get; }

        /// <summary>
        /// Lists the files on a pool thread; the list reaches ListFilesBeforeOpen on the UI thread.
        /// </summary>
        public void PopulateFileList()
        {
            Global.ThreadPool.Enqueue(() =>
            {
                var files = ListFiles();
                Global.Action(() => ListFilesBeforeOpen = files);
            });
        }

        private List<string> ListFiles()
        {
            if (fileBrowser == null)
                return new List<string>();
            return CharacterizationOfflineDatabase.ListOfflineFiles(idOfflineWork, fileBrowser.ObjectType, fileBrowser.IdObject).Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// Keeps a copy of the file, named as given; else, for a photo from the phone, by the
        /// photo pattern; else by its own name.
        /// </summary>
        private void AddFile(string fullName, string extension, string forceFilename, ProgressBarViewModel.SubTask progress, Window owner, bool byBluetooth)
        {
            var name = forceFilename
                ?? (byBluetooth && !string.IsNullOrEmpty(fileBrowser.PhotoFilenamePattern) ? Controls.FileBrowser.DialogViewModel.GetPhotoFilename(fileBrowser.PhotoFilenamePattern, DateTime.Now) : Path.GetFileName(fullName));
            if (string.IsNullOrEmpty(Path.GetExtension(name)))
                name += extension ?? Path.GetExtension(fullName);
            try
            {
                if (!NoahFiles.ValidateFileName.IsMatch(name))
                    throw new Exception($"The name {name} is not a valid file name");
                var filename = Path.Combine(System.IO.Directory.CreateDirectory(Path.Combine(CharacterizationOfflineDatabase.GetWorkDirectory(idOfflineWork), Guid.NewGuid().ToString("N"))).FullName, name);
                System.IO.File.Copy(fullName, filename);
                CharacterizationOfflineDatabase.AppendOfflineFile(idOfflineWork, fileBrowser.ObjectType, fileBrowser.IdObject, filename);
            }
            catch (Exception ex)
            {
                Global.Log(ex);
                Global.Action(() => NoahMessageBox.Show($"The file {name} could not be kept: {ex.Message}", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, owner));
            }
            finally
            {
                if (progress != null)
                    progress.IsFinished = true;
            }
            ListFilesBeforeOpen = ListFiles();
        }

        private void AddFilesFromDisk()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Title = fileBrowser.Title };
            if (dialog.ShowDialog(Window) == true)
            {
                foreach (var filename in dialog.FileNames)
                    AddFile(filename, null, null, null, Window, false);
            }
        }
    }
}
