/*
 * Runs a WPF file-browser window whose view model does the browsing, and lets files pushed over
 * the global Bluetooth listener be uploaded through that view model's upload command. The
 * constructor can turn a trial code found in the photo metadata into a metadata filter and then
 * starts the view model. On load the window subscribes to three listener events and saves the
 * listener's current send-allowed status. On close it unsubscribes, aborts pending receives and
 * re-sends that saved status. Each incoming file is tracked by task id with two progress subtasks,
 * one for the Bluetooth download and one for the upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dornebex.Velnelin.BluetoothServices;
using Dornebex.Velnelin.BluetoothServices.Protocol;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Controls.FileBrowser
{
    /// <summary>
    /// Lógica de interacción para Dialog.xaml
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        public DialogViewModel ViewModel
        {
            get
            {
                // The view model comes from the window resource "MyViewModel"; the as cast yields
                // null for any other type, and every handler below dereferences it without a
                // check.
                return Resources["MyViewModel"] as DialogViewModel;
            }
        }
        /// <summary>
        /// Set only in the constructor; when false, every Bluetooth subscription, status message
        /// and allowed-check in this window is skipped.
        /// </summary>
        private readonly bool allowBluetoothUploads;

        public Dialog(
            ObjectType objectType,
            Guid idObject,
            string title = null,
            string root = null,
            string photoFilenamePattern = null,
            string photoMetadata = null,
            bool allowBluetoothUploads = true )
        {
            InitializeComponent();

            // In design mode the constructor stops here, so the flag keeps its default of false
            // and the view model is never started.
            if (Global.IsInDesignMode)
                return;

            this.allowBluetoothUploads = allowBluetoothUploads;

            Dornebex.Noah.Portable.NoahWebService.FileMetadataFilter[] metadataFilters = null;
            // A filter is built only when the metadata contains "<trial>" and a non-empty <code>
            // element; the lazy match takes the first code element. For
            // "<trial><code>T12</code></trial>" the filter matches the first /metadata/trial/code
            // node as nvarchar(64) equal to "T12".
            if (!string.IsNullOrEmpty(photoMetadata))
            {
                Match matchTrial = Regex.Match(photoMetadata, "<trial>");
                if (matchTrial.Success)
                {
                    Match matchCode = Regex.Match(photoMetadata, "<code>(.*?)</code>");
                    if (matchCode.Success && matchCode.Groups?.Count >= 2 && !string.IsNullOrEmpty(matchCode.Groups[1]?.Value))
                    {
                        string code = matchCode.Groups[1]?.Value;
                        metadataFilters = new Dornebex.Noah.Portable.NoahWebService.FileMetadataFilter[]
                        {
                            new Dornebex.Noah.Portable.NoahWebService.FileMetadataFilter()
                            {
                                XmlPath = "(/metadata/trial/code)[1]",
                                SqlType = "nvarchar(64)",
                                Value = code
                            }
                        };
                        // If no title was passed, the null title concatenates as empty, so the
                        // title becomes just the suffix.
                        title += string.Format(" [Only photos from Trial {0}]", code);
                    }
                }
            }

            ViewModel.Start(objectType, idObject, title, root, photoFilenamePattern, photoMetadata, metadataFilters);
            // The handler is attached after Start, so property changes raised inside Start are not
            // seen here.
            ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        /// <summary>
        /// Snapshot of the listener's status taken on load, so that the status in force before this
        /// dialog can be sent again on close.
        /// </summary>
        private Dornebex.Velnelin.BluetoothServices.IOBlocks.SendFileAllowedStatusBlock LastSendFileAllowedStatusBlock { get; set; }

        /// <summary>
        /// Keyed by ReceiveFileTask.Id; the array holds the download subtask at index 0 and the
        /// upload subtask at index 1. All access takes a lock on the dictionary itself.
        /// </summary>
        private Dictionary<Guid, Tuple<ReceiveFileTask, ProgressBarViewModel.SubTask[]>> BluetoothReceiveFileTasks { get; set; } = new Dictionary<Guid, Tuple<ReceiveFileTask, ProgressBarViewModel.SubTask[]>>();

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.SelectedFile))
            {
                if (ViewModel.SelectedFile != null)
                {
                    ctrFiles.ScrollIntoView(ViewModel.SelectedFile);
                }
            }

            // A directory change can change whether the upload command can execute, so the allowed
            // status is announced again.
            if (e.PropertyName == nameof(ViewModel.CurrentDirectory))
            {
                SendFileAllowedStatus();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Window = this;

            // Each handler added here is removed in NoahWindow_Closed; removing through a new
            // delegate works because delegates compare equal by target and method.
            if (allowBluetoothUploads && Global.BluetoothListener != null)
            {
                Global.BluetoothListener.OnNewFileRequest +=
                    new ClientConnectionNewFileRequestEventHandler(BluetoothListener_OnNewFileRequest);
                Global.BluetoothListener.OnFileTransferComplete +=
                    new ClientConnectionFileTransferCompleteEventHandler(BluetoothListener_OnFileTransferComplete);

                Global.BluetoothListener.OnCheckSendFileAllowed +=
                    new CheckSendFileAllowedEventHandler(BluetoothListener_OnCheckSendFileAllowed);

                // Saved before this window sends any status of its own, so the value restored on
                // close is the earlier one.
                LastSendFileAllowedStatusBlock = Global.BluetoothListener.LastSendFileAllowedStatusBlock;
                Global.BluetoothListener.Send(
                    new Dornebex.Velnelin.BluetoothServices.IOBlocks.ListConceptsResultBlock()
                    {
                        Name = "FileBrowserDialog"
                    });
            }
        }

        private void NoahWindow_Closed(object sender, EventArgs e)
        {
            if (allowBluetoothUploads && Global.BluetoothListener != null)
            {
                Global.BluetoothListener.OnNewFileRequest -=
                    new ClientConnectionNewFileRequestEventHandler(BluetoothListener_OnNewFileRequest);
                Global.BluetoothListener.OnFileTransferComplete -=
                    new ClientConnectionFileTransferCompleteEventHandler(BluetoothListener_OnFileTransferComplete);
                Global.BluetoothListener.OnCheckSendFileAllowed -=
                    new CheckSendFileAllowedEventHandler(BluetoothListener_OnCheckSendFileAllowed);

                lock (BluetoothReceiveFileTasks)
                {
                    foreach (var receiveFileTask in BluetoothReceiveFileTasks.Values)
                    {
                        // Every pending receive is aborted with AbortMode.Finish; the entries stay
                        // in the dictionary.
                        receiveFileTask.Item1.Abort(AbortMode.Finish);
                    }
                }

                Global.BluetoothListener.SendFileAllowedStatusBlock(
                    LastSendFileAllowedStatusBlock);
            }
        }

        private void SendFileAllowedStatus()
        {
            // Builds a fresh block, fills it through the same check the listener's request uses,
            // and pushes it unasked.
            if (allowBluetoothUploads && Global.BluetoothListener != null)
            {
                SendFileAllowedStatusBlock block = new SendFileAllowedStatusBlock();
                OnCheckSendFileAllowed(block);

                Global.BluetoothListener.SendFileAllowedStatusBlock(
                    block);
            }
        }

        void BluetoothListener_OnFileTransferComplete(ClientConnection sender, ClientConnectionFileTransferCompleteEventArgs fileTransferComplete)
        {
            Guid id = fileTransferComplete.ReceiveFileTask.Id;
            // Only transfers this window registered are marked handled; any other id is left
            // untouched and unhandled.
            lock (BluetoothReceiveFileTasks)
            {
                if (BluetoothReceiveFileTasks.ContainsKey(id))
                {
                    fileTransferComplete.Handled = true;

                    ReceiveFileTask receiveFileTask = BluetoothReceiveFileTasks[id].Item1;
                    ProgressBarViewModel.SubTask progressDownloadFromBluetooth = BluetoothReceiveFileTasks[id].Item2[0];
                    ProgressBarViewModel.SubTask progressUpload = BluetoothReceiveFileTasks[id].Item2[1];

                    // The entry is removed before the upload starts, so a second completion for
                    // the same id finds nothing and does nothing.
                    BluetoothReceiveFileTasks.Remove(id);

                    if (progressDownloadFromBluetooth != null)
                    {
                        progressDownloadFromBluetooth.IsFinished = true;
                    }

                    FileInfo fileInfo = fileTransferComplete.Filename != null ? new FileInfo(fileTransferComplete.Filename) : null;
                    // With no filename or a missing file, the upload subtask is finished at once
                    // so the progress bar does not wait on it.
                    if (fileInfo?.Exists??false)
                    {
                        // The parameter carries the full path, the extension, the sender's
                        // filename only when ForceFilename is set (else null), this window as
                        // owner, the upload subtask and a true flag.
                        var uploadFilesCommandParameter = new Tuple<string, string, string, Window, ProgressBarViewModel.SubTask, bool>(
                            fileInfo.FullName, fileInfo.Extension,
                            fileTransferComplete.ReceiveFileTask.StartSendFileBlock.ForceFilename ? fileTransferComplete.ReceiveFileTask.StartSendFileBlock.Filename : null,
                             this,
                             progressUpload, true);
                        Global.ActionAsync(new Action(() =>
                        {
                            // CanExecute is checked again when the action runs, since the command
                            // may have become unavailable since the request; if it fails the
                            // upload subtask is closed.
                            if (ViewModel.UploadFileCommand.CanExecute(uploadFilesCommandParameter))
                            {
                                ViewModel.UploadFileCommand.Execute(uploadFilesCommandParameter);
                            }
                            else
                            {
                                if (progressUpload != null)
                                {
                                    progressUpload.IsFinished = true;
                                }
                            }

                        }));
                    }
                    else
                    {
                        if (progressUpload != null)
                        {
                            progressUpload.IsFinished = true;
                        }
                    }
                }


            }
        }

        void BluetoothListener_OnNewFileRequest(ClientConnection sender, ClientConnectionNewFileRequestEventArgs newFileRequest)
        {
            // The request is marked handled whether it is accepted or rejected.
            newFileRequest.Handled = true;

            // Acceptance rests only on whether the upload command can execute with a null
            // parameter.
            if (!ViewModel.UploadFileCommand.CanExecute(null))
            {
                newFileRequest.RejectFile = true;
            }
            else
            {
                newFileRequest.RejectFile = false;
                newFileRequest.Name = ViewModel.Title;

                lock (BluetoothReceiveFileTasks)
                {
                    var progressDownloadFromBluetooth = ViewModel.BackgroundProgress.AppendSubtask();
                    // Task progress is scaled into this range: a Progress of 0.5 gives Value 4.5,
                    // and a null Progress gives 0.
                    progressDownloadFromBluetooth.Maximum = 9;
                    var progressUpload = ViewModel.BackgroundProgress.AppendSubtask();

                    // A request reusing an id replaces the earlier entry and its subtasks.
                    if (BluetoothReceiveFileTasks.ContainsKey(newFileRequest.ReceiveFileTask.Id))
                    {
                        BluetoothReceiveFileTasks.Remove(newFileRequest.ReceiveFileTask.Id);
                    }

                    BluetoothReceiveFileTasks.Add(newFileRequest.ReceiveFileTask.Id,
                        new Tuple<ReceiveFileTask, ProgressBarViewModel.SubTask[]>(newFileRequest.ReceiveFileTask, new ProgressBarViewModel.SubTask[] { progressDownloadFromBluetooth, progressUpload }));

                    newFileRequest.ReceiveFileTask.OnProgressChanged += new RunningTaskProgressChangedEventHandler(
                        delegate (RunningTask t)
                        {
                            progressDownloadFromBluetooth.Value = t.Progress.GetValueOrDefault() * progressDownloadFromBluetooth.Maximum;
                        });

                    // Abort and finish both close the download subtask; the upload subtask is
                    // closed only in the completion handler or by the upload itself.
                    newFileRequest.ReceiveFileTask.OnAbort += new RunningTaskAbortEventHandler(
                        delegate (RunningTask t)
                        {
                            progressDownloadFromBluetooth.IsFinished = true;
                        });

                    newFileRequest.ReceiveFileTask.OnFinish += new RunningTaskOnFinishEventHandler(
                        delegate (RunningTask t)
                        {
                            progressDownloadFromBluetooth.IsFinished = true;
                        });
                }
            }
        }

        void BluetoothListener_OnCheckSendFileAllowed(ClientConnection sender, CheckSendFileAllowedEventArgs e)
        {
            // Fills the listener's own status object in place rather than sending a new block.
            OnCheckSendFileAllowed(e.Status);
        }

        void OnCheckSendFileAllowed(SendFileAllowedStatusBlock status)
        {
            // When uploads are not allowed the status is left exactly as received.
            if (allowBluetoothUploads)
            {
                if (!ViewModel.UploadFileCommand.CanExecute(null))
                {
                    status.IsAllowed = false;
                    // On rejection the label is cleared but FilenamePattern keeps whatever value
                    // the block already had.
                    status.Label = null;
                }
                else
                {
                    status.IsAllowed = true;
                    status.Label = ViewModel.Title;
                    status.FilenamePattern = ViewModel.PhotoFilenamePattern;
                }
            }
        }
    }
}
