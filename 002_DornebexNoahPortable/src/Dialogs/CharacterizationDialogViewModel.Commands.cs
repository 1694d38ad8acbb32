/*
 * Builds every command of the characterization dialog's view model in its constructor, after
 * reading the stored user settings that set the starting mode, orientation, columns and auto-next
 * behaviour. The commands share the Items rows and their IsSelected, IsSelectedForCopy and
 * IsChanged flags. Selection made by search or by validation therefore feeds the copy, paste,
 * clear and file actions. Many commands branch on WorkingOffline: saving, file handling, closing
 * and value history take an online path through the remote API and its dialogs, or an offline path
 * backed by local storage. Display choices such as zoom, orientation and column count are written
 * back to the application settings as they change.
 */
namespace Dornebex.Noah.Portable.Dialogs 
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using FileInfo = System.IO.FileInfo;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Newtonsoft.Json;
    using Dornebex.Noah.Lib.Tools;
    using Dornebex.Noah.Portable.Controls.Common;
    using Dornebex.Noah.Portable.NoahWebService;
    using Dornebex.Noah.Portable.Tools;
    using Dornebex.Noah.Portable.Tools.Commands;

    public partial class CharacterizationDialogViewModel : BaseModel, Dornebex.Noah.Portable.Tools.Behavior.DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, IWeakEventListener
    {
        private bool showButtonViewMore = false;

        private bool workingOffline = false;

        private bool showButtonWorkOffline = true;

        private double rowHeight = 70; // value in DP

        private InputModeValue inputMode = InputModeValue.Off;

        private bool autoOpenOnSearch = false;

        private int columnsInExpandedForm = 12;

        private bool showButtonSave = true;

        private bool showPreviousData = true;

        private Guid? idFilterParentalFemaleSet = null;

        private CharacterizationDialogExtraDataTemplate extraDataTemplateMode = CharacterizationDialogExtraDataTemplate.NormalTemplate;

        /// <summary>
        /// Newtonsoft.Json leaves this field out of serialized state. SaveCommand sets it for the
        /// length of a save and clears it in its finally block, just before raising the save
        /// command's CanExecuteChanged once.
        /// </summary>
        [JsonIgnore]
        private bool ignoreSaveCommandRaiseCanExecuteChanged = false;

        /// <summary>
        /// Readonly, so the list instance is fixed for the model's life and only its contents can
        /// change.
        /// </summary>
        private readonly List<CharacterizationItemData> lastCellSelected = new List<CharacterizationItemData>();

        /// <summary>
        /// Every online save reuses this one progress model: SaveCommand creates a new progress
        /// dialog over it each time, and the send reports into it.
        /// </summary>
        private readonly ProgressDialogViewModel progress = new ProgressDialogViewModel();

        /// <summary>
        /// Reads the stored settings first, then creates the commands. Commands refer to each other
        /// only inside their lambdas, for example SearchRowCommand calling CancelSearchRowCommand,
        /// which is created later. That works because those bodies run only after construction has
        /// ended.
        /// </summary>
        public CharacterizationDialogViewModel()
        {
            this.CharacterizatorSaveGoesToFastScrollView = Properties.Settings.Default.CharacterizatorSaveGoesToFastScrollView;
            // Enum.Parse throws if the stored AutoNextMode text is not a name of InputModeValue,
            // and that failure ends the whole constructor.
            this.InputMode = (InputModeValue)Enum.Parse(typeof(InputModeValue), Properties.Settings.Default.AutoNextMode);
            this.AutoOpenOnSearch = Properties.Settings.Default.AutoOpenOnSearch;
            // -1 means no row is current yet, and SelectNextCommand steps from this index.
            // Example: from -1, ">" gives 0, which is allowed when at least one row is loaded.
            this.currentItemIndex = -1;
            // Any stored text other than "Horizontal", including an empty value, yields Vertical.
            this.Orientation = Properties.Settings.Default.InterfaceSettingsCharacterizationHeaderOrientation == "Horizontal" ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;
            // Takes today's local calendar date and only relabels its Kind as Utc. The clock value
            // is not converted, so 00:00 of the local day stays 00:00.
            this.SelectedDate = DateTime.SpecifyKind(DateTime.Now.Date, DateTimeKind.Utc);
            this.Columns = new List<DataGridColumn>();
            this.Items = new List<CharacterizationItem>();
            this.ColumnsInExpandedForm = Properties.Settings.Default.ColumnsInExpandedForm;
            // Enabled only while a row is current; the dependency names CurrentItem, the property
            // its CanExecute reads.
            this.NextAccessionCommand = new SimpleCommand(o => this.CurrentItem != null, this.GoToNextAccession);
            this.NextAccessionCommand.AddPropertyDependency("CurrentItem", this);
            // Enabled only when rows are loaded. Hiding the options runs AutoResizeColumnWidth;
            // showing them does not.
            this.ToggleShowGridOptionsCommand = new SimpleCommand(o => this.Items != null && this.Items.Count > 0, o =>
            {
                this.ShowGridOptions = ! this.ShowGridOptions;
                if (!this.ShowGridOptions)
                {
                    this.AutoResizeColumnWidth();
                }
            });
            this.ToggleShowGridOptionsCommand.AddPropertyDependency("Items", this);

            // Same pattern as the grid options toggle: hiding the notes button recomputes column
            // widths, and showing it does not.
            this.ToggleShowBtnEditNotesCommand = new SimpleCommand(o => this.Items != null && this.Items.Count > 0, o =>
            {
                this.ShowBtnEditNotes = !this.ShowBtnEditNotes;
                if (!this.ShowBtnEditNotes)
                {
                    this.AutoResizeColumnWidth();
                }
            });
            this.ToggleShowBtnEditNotesCommand.AddPropertyDependency("Items", this);

            // Same pattern again for the remove-value button, with widths recomputed only when it
            // is hidden.
            this.ToggleShowBtnRemoveValueCommand = new SimpleCommand(o => this.Items != null && this.Items.Count > 0, o =>
            {
                this.ShowBtnRemoveValue = !this.ShowBtnRemoveValue;
                if (!this.ShowBtnRemoveValue)
                {
                    this.AutoResizeColumnWidth();
                }
            });
            this.ToggleShowBtnRemoveValueCommand.AddPropertyDependency("Items", this);

            // Always enabled; a click with no changed row only shows a message. Otherwise the data
            // is validated first, then saved online through a modal progress dialog or offline
            // through SaveCommandOffline. The parameter "CloseAfterSave" closes the window once
            // the save path has ended.
            this.SaveCommand = new SimpleCommand(o => true, o =>
            {
                if (this.Items == null || ! this.Items.Where(x => x.IsChanged).Any())
                {
                    NoahMessageBox.Show("None changes to save", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Info);
                    return;
                }

                {
                    string columnName = string.Empty;
                    // First pass finds the first row holding any cell with validation errors. That
                    // row's first erroneous cell supplies the column name for the message.
                    CharacterizationItem characterWithError = this.Items.Where(x => x.Data.Where(y => y.HasErrors).Any()).FirstOrDefault();
                    if (characterWithError != null)
                    {
                        var cidata = characterWithError.Data.Where(x => x.HasErrors).First();
                        columnName = cidata.DataDefinition.Name;
                    }

                    // Check validations of the custom columns
                    if (characterWithError == null)
                    {
                        // Second pass runs only when no cell has errors. Each row's custom column
                        // data contexts are asked to Validate, and the pass stops at the first
                        // failure.
                        foreach (CharacterizationItem character in this.Items)
                        {
                            if (character.Concept.CustomColumnDataContext != null && character.Concept.CustomColumnDataContext.Count > 0)
                            {
                                int iColumn = 0;
                                // iColumn advances for every context, including ones that do not
                                // implement the validation interface. It therefore stays aligned
                                // with the position in CustomColumns used for the header title.
                                // Example: a failure in the third context reports
                                // CustomColumns[2].HeaderTitle.
                                foreach (object columnDataContext in character.Concept.CustomColumnDataContext)
                                {
                                    var valueHandler = columnDataContext as ICharacterizationDialogCustomColumnDataContext;
                                    if (valueHandler != null)
                                    {
                                        if (!valueHandler.Validate())
                                        {
                                            characterWithError = character;
                                            columnName = this.CustomColumns[iColumn].HeaderTitle;
                                            break;
                                        }
                                    }

                                    ++iColumn;
                                }
                            }

                            if (characterWithError != null)
                            {
                                break;
                            }
                        }
                    }

                    if (characterWithError != null)
                    {
                        // All selection is cleared so only the row with the error ends up
                        // selected. DoScrollToSelected then lets the view bring that row into
                        // sight before the message names its concept and column.
                        foreach (CharacterizationItem character in this.Items)
                        {
                            character.IsSelected = false;
                        }

                        characterWithError.IsSelected = true;
                        this.DoScrollToSelected?.Invoke(this, EventArgs.Empty);

                        NoahMessageBox.Show(string.Format("The data has validation errors, please fix it.\r\nRow: {0}\r\nColumn: {1}", characterWithError.Concept.Name,columnName), NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                    }
                    else
                    {
                        // While this flag is set, the save command's own CanExecuteChanged
                        // notifications are held back. The finally block clears it and raises a
                        // single notification after the save.
                        this.ignoreSaveCommandRaiseCanExecuteChanged = true;
                        try
                        {
                            // Called with true here and with false in the finally block, so every
                            // exit path makes the matching second call, including the early return
                            // for a missing connection.
                            this.ChangeAutoSaveTimer(true);

                            if (!this.WorkingOffline)
                            {
                                {
                                    // When an auto-save timer exists, its tick handler runs once
                                    // now, before the connection check and the send.
                                    if (this.autoSaveTimer != null)
                                    {
                                        this.AutoSaveTimer_Tick(null);
                                    }

                                    // The connection counts as unavailable if the cached
                                    // availability flag is false, if KeepAlive returns false, or
                                    // if calling KeepAlive throws. The exception is swallowed and
                                    // becomes a false result.
                                    var hasInternet = true;
                                    if (Global.TestInternetConnectionToNoah.ConnectionAvailable == false)
                                    {
                                        hasInternet = false;
                                    }

                                    if (hasInternet)
                                    {
                                        try
                                        {
                                            if (!Global.CallAPI(x => x.KeepAlive(), false))
                                            {
                                                hasInternet = false;
                                            }
                                        }
                                        catch
                                        {
                                            hasInternet = false;
                                        }
                                    }

                                    // Returning here still runs the finally block: the timer and
                                    // flag are restored, evaluation counts are recomputed and the
                                    // CloseAfterSave parameter is still checked.
                                    if (!hasInternet)
                                    {
                                        NoahMessageBox.Show("No connection available with Noah, you can create a Offline Work and upload later.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                                        return;
                                    }
                                }

                                // The dialog shows the progress field, which SendDataClickedAsync
                                // reports to; each save sends its own cancel signal.
                                var progressDialog = ProgressDialog.Create(progress, this.Window);
                                // Assigned on the UI thread before Task.Run starts, so the worker
                                // sees this save's id.
                                this.idCancelSignal = System.Guid.NewGuid();

                                System.Threading.Tasks.Task.Run(async () =>
                                {
                                    progress.SubTitle = "Sending data to Noah";
                                    // This runs on a worker thread. SendDataClickedAsync sends the
                                    // changed rows' values, files and extras in one call, dated by
                                    // the selected day; only when it succeeds are they committed
                                    // to the rows (OnSaveConcept, notifications, the auto-save
                                    // dropped). A failure is shown and the rows keep IsChanged, to
                                    // be saved again.
                                    await this.SendDataClickedAsync();

                                    // The dialog must be closed through its Dispatcher because
                                    // this code is on a worker thread. It closes whether the save
                                    // succeeded or not, once SendDataClickedAsync has ended.
                                    progressDialog.Dispatcher.Invoke(() => progressDialog.DialogResult = true);
                                });
                                // ShowDialog blocks this handler until the worker sets
                                // DialogResult. The finally block therefore runs only after the
                                // send has ended.
                                progressDialog.ShowDialog();
                            }
                            else
                            {
                                // Offline work saves locally through SaveCommandOffline, with no
                                // connection check and no progress dialog.
                                this.SaveCommandOffline();
                            }
                        }
                        finally
                        {
                            this.ChangeAutoSaveTimer(false);
                            this.ignoreSaveCommandRaiseCanExecuteChanged = false;
                            this.SaveCommand.RaiseCanExecuteChanged();

                            // Evaluation counts are recomputed for every row after any save
                            // outcome, successful or not.
                            foreach (CharacterizationItem item in this.Items)
                            {
                                this.SetNumberOfEvaluated(item);
                            }

                            if (o as string == "CloseAfterSave")
                            {
                                this.Window.Close();
                            }
                        }
                    }
                }
            });

            // Flips the flag and persists it at once, so the constructor reads the choice back the
            // next time the dialog is built.
            this.ChangeCharacterizatorSaveGoesToFastScrollView = new SimpleCommand(o => true, o =>
            {
                this.CharacterizatorSaveGoesToFastScrollView = !this.CharacterizatorSaveGoesToFastScrollView;
                var ss = Portable.Properties.Settings.Default;
                ss.CharacterizatorSaveGoesToFastScrollView = this.CharacterizatorSaveGoesToFastScrollView;
                ss.Save();
            });

            // After read-only handling is toggled, the mode is set to a different value and then
            // back to the original. The mode setter thus sees a real change twice, and any
            // reaction to a mode change runs again for the current mode under the new flag. The
            // final mode is unchanged.
            this.DisableReadOnlyInPortableCommand = new SimpleCommand(o => true, o =>
            {
                this.DisableReadOnlyInPortable = !this.DisableReadOnlyInPortable;
                var tmpCharacterizationDialogMode = this.CharacterizationDialogMode;
                if (tmpCharacterizationDialogMode != CharacterizationDialogModeEnum.Form)
                {
                    this.CharacterizationDialogMode = CharacterizationDialogModeEnum.Form;
                    this.CharacterizationDialogMode = tmpCharacterizationDialogMode;
                }
                else
                {
                    this.CharacterizationDialogMode = CharacterizationDialogModeEnum.DataGrid;
                    this.CharacterizationDialogMode = tmpCharacterizationDialogMode;
                }
            });

            // Enabled with exactly one selected row. The execute pass marks the selected row as
            // the copy source and unmarks every other row. Clicking again while that row is
            // already marked unmarks it. Example: A is selected and marked, B is not; afterwards A
            // is unmarked and B stays unmarked, so nothing is marked.
            this.CopyCommand = new SimpleCommand(o =>
            {
                return this.Items != null && this.Items.Where(x => x.IsSelected).Count() == 1;
            }, o =>
            {
                foreach (CharacterizationItem item in this.Items)
                {
                    if (item.IsSelected && item.IsSelectedForCopy)
                    {
                        item.IsSelectedForCopy = false;
                    }
                    else
                    {
                        item.IsSelectedForCopy = item.IsSelected;
                    }
                }
            });

            // Needs a copy source and at least one selected row other than the source.
            this.PasteCommand = new SimpleCommand(o =>
            {
                return this.Items != null && this.Items.Where(x => x.IsSelectedForCopy).Any() && this.Items.Where(x => x.IsSelected && !x.IsSelectedForCopy).Count() != 0;
            }, o =>
            {
                CharacterizationItem source = this.Items.Where(x => x.IsSelectedForCopy).FirstOrDefault();
                if (source != null)
                {
                    // Copies the value and the segregation flag into an editable target cell. Each
                    // is assigned only when it differs, so unchanged cells do not go through their
                    // setters.
                    Action<CharacterizationItemData, CharacterizationItemData> in_pasteValue = (s, t) =>
                    {
                        if (t.IsEditable)
                        {
                            if (!Equals(t.CurrentValue, s.CurrentValue))
                            {
                                t.CurrentValue = s.CurrentValue;
                            }

                            if (!Equals(t.IsSegregate, s.IsSegregate))
                            {
                                t.IsSegregate = s.IsSegregate;
                            }
                        }
                    };

                    // No parameter pastes the whole source row into every selected row that is not
                    // read-only, matching columns by position. The rows must share the same Data
                    // layout, because item.Data[i] is indexed over the source's length.
                    if (o == null)
                    {
                        foreach (CharacterizationItem item in this.Items.Where(x => x.IsSelected))
                        {
                            if (!item.Concept.IsReadOnly)
                            {
                                for (int i = 0; i < source.Data.Length; ++i)
                                {
                                    in_pasteValue(source.Data[i], item.Data[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With a cell as the parameter, only that column is pasted: the cell's
                        // position in its own row selects the matching source cell. Example: a
                        // target at index 4 receives source.Data[4]. Any other parameter type
                        // pastes nothing.
                        CharacterizationItemData target = o as CharacterizationItemData;
                        if (target != null)
                        {
                            int index = Array.IndexOf(target.Row.Data, target);
                            in_pasteValue(source.Data[index], target);
                        }
                    }
                }
            });

            this.ClearCommand = new SimpleCommand(o =>
            {
                return this.Items != null && this.Items.Where(x => x.IsSelected).Any();
            }, o =>
            {
                // Two confirmations are required; any answer but Yes to either one stops without
                // changes.
                if (NoahMessageBox.Show("Do you want to clear the selected rows?", NoahMessageBox.TypeButton.YesNo, NoahMessageBox.TypeIcon.Info) != NoahMessageBox.TypeButton.Yes)
                {
                    return;
                }

                if (NoahMessageBox.Show("Are you sure you want to clear the selected rows?", NoahMessageBox.TypeButton.YesNo, NoahMessageBox.TypeIcon.Warning) != NoahMessageBox.TypeButton.Yes)
                {
                    return;
                }
                // Read-only rows and non-editable cells are skipped. Editable cells lose their
                // value and segregation flag and go back to Manual mode.
                foreach (CharacterizationItem item in this.Items.Where(x => x.IsSelected))
                {
                    if (!item.Concept.IsReadOnly)
                    {
                        foreach (CharacterizationItemData data in item.Data)
                        {
                            if (data.IsEditable)
                            {
                                data.CurrentValue = null;
                                data.Mode = CharacterizationDataValueMode.Manual;
                                data.IsSegregate = null;
                            }
                        }
                    }
                }
            });

            // Registered on both CurrentItem and CurrentItem.Concept, so a change of the current
            // row's concept is also a dependency.
            this.FilterParental = new SimpleCommand(o => this.CurrentItem != null, this.ApplyFilterParental);
            this.FilterParental.AddPropertyDependency("CurrentItem", this);
            this.FilterParental.AddPropertyDependency("CurrentItem", "Concept", this);

            // CanExecute mirrors the three parameter shapes the execute part accepts. A row means
            // camera capture; a five-part tuple means upload of a given file, which must exist;
            // anything else means the current row. Each case needs the row's concept to have a
            // FileBrowser.
            this.OpenFilesCommand = new SimpleCommand(o =>
            {
                if (o is CharacterizationItem co)
                {
                    return co.Concept.FileBrowser != null;
                }
                else if (o is Tuple<CharacterizationItem, FileInfo, string, ProgressBarViewModel.SubTask, bool> o2)
                {
                    return o2.Item1.Concept.FileBrowser != null && o2.Item2.Exists;
                }
                else
                {
                    return this.CurrentItem != null && this.CurrentItem.Concept.FileBrowser != null;
                }
            }, o =>
            {
                CharacterizationItem character = null;
                bool useCameraCaptureOnStart = false;
                string forceFilename = null;
                FileInfo file = null;
                ProgressBarViewModel.SubTask progressSubTask = null;
                bool sentByBluetooth = false;

                // The tuple parts are the row, the file to upload, a forced file name, a progress
                // subtask and the sentByBluetooth flag.
                if (o is CharacterizationItem coo)
                {
                    character = coo;
                    useCameraCaptureOnStart = true;
                }
                else if (o is Tuple<CharacterizationItem, FileInfo, string, ProgressBarViewModel.SubTask, bool> o2)
                {
                    character = o2.Item1;
                    file = o2.Item2;
                    forceFilename = o2.Item3;
                    progressSubTask = o2.Item4;
                    sentByBluetooth = o2.Item5;
                }
                else
                {
                    // Without a parameter, the first selected row that has a FileBrowser is used.
                    // That row may differ from the CurrentItem that CanExecute checked.
                    character = this.Items.Where(x => x.IsSelected && x.Concept.FileBrowser != null).FirstOrDefault();
                }

                if (character == null)
                {
                    NoahMessageBox.Show("Please select 1 item.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Warning);
                    return;
                }

                // The external camera program is configured under this appSettings key. When the
                // key is missing or empty, camera mode falls through to the file browser dialog
                // below.
                const string photoCameraAppKey = "FitoBotCameraFilename";
                // The format uses placeholder {1}: the concept name with its double quotes
                // removed, so it stays one quoted argument. Example: a concept named Leaf "A"
                // yields /Name "Leaf A".
                const string photoCameraAppArguments = "/Name \"{1}\"";
                string fitoBotCameraFilename = ConfigurationManager.AppSettings[photoCameraAppKey];
                if (useCameraCaptureOnStart && !string.IsNullOrEmpty(fitoBotCameraFilename))
                {
                    var p = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = fitoBotCameraFilename,
                            Arguments = string.Format(
                                photoCameraAppArguments,
                                character.Concept.CharacterizationGroup.Id.ToString(),
                                character.Concept.Name.Replace("\"", "")),
                            UseShellExecute = false,
                        },
                    };
                    // The window stays disabled while the camera program runs. A thread-pool job
                    // polls HasExited every 100 ms and then re-enables the window through
                    // Global.Action.
                    this.Window.IsEnabled = false;
                    p.Start();
                    Global.ThreadPool.Enqueue(
                        () =>
                        {
                            while (!p.HasExited)
                            {
                                Thread.Sleep(100);
                            }

                            Global.Action(() => { this.Window.IsEnabled = true; });
                        });
                }
                else
                {
                    // Only the offline path fills this value, through a ref argument.
                    int? totalImagesOffline = null;
                    if (!this.WorkingOffline)
                    {
                        // The title falls back to the concept name and the root falls back to
                        // ObjectCode. The last argument is true only when neither camera capture
                        // nor a file upload was requested.
                        var dialog = new Controls.FileBrowser.Dialog(
                            character.Concept.FileBrowser.ObjectType,
                            character.Concept.FileBrowser.IdObject,
                            character.Concept.FileBrowser.Title ?? character.Concept.Name,
                            character.Concept.FileBrowser.Root ?? this.ObjectCode,
                            character.Concept.FileBrowser.PhotoFilenamePattern,
                            character.Concept.FileBrowser.PhotoMetadata,
                            !useCameraCaptureOnStart && file == null);
                        dialog.Loaded += (oo, ee) => 
                        {
                        };
                        dialog.Closing += (oo, ee) => 
                        {
                        };
                        dialog.Owner = this.Window;
                        // In camera mode the dialog is disabled and driven through its model. Once
                        // RootFiles is reported while the root directory is current, the handler
                        // unsubscribes itself, runs TakePhotoCommand when allowed and closes the
                        // dialog. The handler variable is declared null first so the lambda can
                        // refer to itself.
                        if (useCameraCaptureOnStart)
                        {
                            dialog.IsEnabled = false;
                            PropertyChangedEventHandler loadRootFinishHandler = null;
                            loadRootFinishHandler = (oo, ee) =>
                            {
                                if (ee.PropertyName == "RootFiles")
                                {
                                    if (dialog.ViewModel.CurrentDirectory.Data.Id == dialog.ViewModel.idRootDirectory)
                                    {
                                        dialog.ViewModel.PropertyChanged -= loadRootFinishHandler;

                                        // Force to take a photo with the camera
                                        if (dialog.ViewModel.TakePhotoCommand.CanExecute(null))
                                        {
                                            dialog.ViewModel.TakePhotoCommand.Execute(null);
                                        }

                                        dialog.Close();
                                    }
                                }
                                else if (ee.PropertyName == "ListFilesBeforeOpen")
                                {
                                    // The listing failed (a success sets RootFiles first): the
                                    // dialog closes instead of staying disabled.
                                    dialog.ViewModel.PropertyChanged -= loadRootFinishHandler;
                                    dialog.Close();
                                }
                            };
                            dialog.ViewModel.PropertyChanged += loadRootFinishHandler;
                        }

                        // File mode follows the same wait-for-root pattern, but runs
                        // UploadFileCommand with a six-part tuple: path, extension, forced name,
                        // owner window, progress subtask and the Bluetooth flag.
                        if (file != null)
                        {
                            dialog.IsEnabled = false;
                            PropertyChangedEventHandler loadRootFinishHandler = null;
                            loadRootFinishHandler = (oo, ee) =>
                            {
                                if (ee.PropertyName == "RootFiles")
                                {
                                    if (dialog.ViewModel.CurrentDirectory.Data.Id == dialog.ViewModel.idRootDirectory)
                                    {
                                        dialog.ViewModel.PropertyChanged -= loadRootFinishHandler;

                                        {
                                            var args = new Tuple<string, string, string, System.Windows.Window, ProgressBarViewModel.SubTask, bool>(
                                                file.FullName,
                                                file.Extension,
                                                forceFilename,
                                                this.Window,
                                                progressSubTask,
                                                sentByBluetooth);
                                            if (dialog.ViewModel.UploadFileCommand.CanExecute(args))
                                            {
                                                dialog.ViewModel.UploadFileCommand.Execute(args);
                                            }
                                        }

                                        dialog.Close();
                                    }
                                }
                                else if (ee.PropertyName == "ListFilesBeforeOpen")
                                {
                                    // The listing failed (a success sets RootFiles first): the
                                    // dialog closes instead of staying disabled.
                                    dialog.ViewModel.PropertyChanged -= loadRootFinishHandler;
                                    dialog.Close();
                                }
                            };
                            dialog.ViewModel.PropertyChanged += loadRootFinishHandler;
                        }

                        // Modal; in camera and file modes it returns once the handler has closed
                        // the dialog.
                        dialog.ShowDialog();
                    }
                    else
                    {
                        // The row is kept in a local so the background job below can use it.
                        var tmpSelected = character;
                        this.OpenFilesCommandOffline(character, useCameraCaptureOnStart, file, forceFilename, progressSubTask, sentByBluetooth, ref totalImagesOffline);

                        // When the offline call reports an image count, a background job copies it
                        // to every row whose FileBrowser points at the same object, meaning the
                        // same IdObject and ObjectType. DirectoryInfo is created where missing.
                        // Rows that share that object then all carry the same count.
                        if (totalImagesOffline.HasValue)
                        {
                            Global.ThreadPool.Enqueue(
                                () =>
                                {
                                    if (this.Items != null)
                                    {
                                        foreach (var ch in this.Items)
                                        {
                                            if (
                                                ch?.Concept?.FileBrowser != null &&
                                                tmpSelected?.Concept?.FileBrowser != null &&
                                                ch.Concept.FileBrowser.IdObject == tmpSelected.Concept.FileBrowser.IdObject &&
                                                ch.Concept.FileBrowser.ObjectType == tmpSelected.Concept.FileBrowser.ObjectType)
                                            {
                                                if (ch.Concept.FileBrowser.DirectoryInfo == null)
                                                {
                                                    ch.Concept.FileBrowser.DirectoryInfo = new CharacterizationConceptFileBrowserDirectoryInfo();
                                                }

                                                ch.Concept.FileBrowser.DirectoryInfo.TotalImagesOffline = totalImagesOffline;
                                            }
                                        }
                                    }
                                });
                        }
                    }
                }
            });
            this.OpenFilesCommand.AddPropertyDependency("CurrentItem", this);
            this.OpenFilesCommand.AddPropertyDependency("CurrentItem", "Concept", "FileBrowser", this);

            // Runs when a close is requested from the window's title bar; setting Cancel on the
            // event args keeps the window open.
            this.OnCloseCommand = new SimpleCommand(o => true, o =>
            {
                WindowTitleBarOnCloseEventArgs args = o as WindowTitleBarOnCloseEventArgs;

                if (this.Items != null && this.Items.Where(x => x.IsChanged).Any())
                {
                    // excc means "cancel the close". Yes or Cancel to the first question shows a
                    // reminder and cancels. No leads to a second question, where only Yes lets the
                    // close go ahead. Example: No then Yes closes and discards the changes; No
                    // then No keeps the window open.
                    bool excc = true;
                    var res = NoahMessageBox.Show("There are changes. Do you want to SAVE them?", NoahMessageBox.TypeButton.YesNoCancel, NoahMessageBox.TypeIcon.Warning);
                    if (res == NoahMessageBox.TypeButton.Yes || res == NoahMessageBox.TypeButton.Cancel)
                    {
                        NoahMessageBox.Show("Please, click on SAVE button before exit.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Info);
                        excc = true;
                    }
                    else
                    {
                        var res2 = NoahMessageBox.Show("Changes will be lost. Are you sure you want to EXIT?", NoahMessageBox.TypeButton.YesNoCancel, NoahMessageBox.TypeIcon.Warning);
                        if (res2 == NoahMessageBox.TypeButton.Yes)
                        {
                            excc = false;
                        }
                    }

                    if (excc)
                    {
                        args.Cancel = true;
                        return;
                    }
                }

                // Once the close goes ahead, the online auto-save record is removed unless its id
                // is absent or -1. During offline work, the offline auto-save for
                // WorkOffline.IdData is removed as well.
                if (this.IdAutoSave != null && this.IdAutoSave.Value != -1)
                {
                    AutoSaveOnlineDatabase.DeleteAutoSave(this.IdAutoSave.Value);
                }

                if (this.WorkingOffline)
                {
                    CharacterizationOfflineDatabase.DeleteAutoSave(WorkOffline.IdData);
                }
            });

            // Any string is written to the settings and saved, but only "Horizontal" and
            // "Vertical" change the current orientation. A later constructor reads anything other
            // than "Horizontal" as Vertical.
            this.ChangeOrientationCommand = new SimpleCommand(o => true, o =>
            {
                string v = o as string;
                Portable.Properties.Settings.Default.InterfaceSettingsCharacterizationHeaderOrientation = v;
                Portable.Properties.Settings.Default.Save();
                switch (v)
                {
                    case "Horizontal":
                        this.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        break;
                    case "Vertical":
                        this.Orientation = System.Windows.Controls.Orientation.Vertical;
                        break;
                }
            });

            // "Off" is always allowed, "Vertical" only in DataGrid mode, and "Horizontal" in any
            // mode but FormExpanded. Other or missing parameters are allowed and passed to
            // ChangeMode unchanged.
            this.ChangeModeCommand = new SimpleCommand(o =>
                {
                    switch (o as string)
                    {
                        case "Off":
                            return true;
                        case "Vertical":
                            return this.CharacterizationDialogMode == CharacterizationDialogModeEnum.DataGrid;
                        case "Horizontal":
                            return this.CharacterizationDialogMode != CharacterizationDialogModeEnum.FormExpanded;
                    }

                    return true;
                },
                o => this.ChangeMode(o as string));

            this.ChangeModeCommand.AddPropertyDependency("CharacterizationDialogMode", this);

            // Flips the flag and writes the new value to the settings object.
            this.ChangeModeAutoOpenOnSearchCommand = new SimpleCommand(o => true, o =>
            {
                this.AutoOpenOnSearch = !this.AutoOpenOnSearch;
                Portable.Properties.Settings.Default.AutoOpenOnSearch = this.AutoOpenOnSearch;
            });
            this.ChangeModeAutoOpenOnSearchCommand.AddPropertyDependency("AutoOpenOnSearch", this);

            // Drag cells can be toggled only in the grid modes, not in Form or FormExpanded.
            this.ChangeShowDragCellCommand = new SimpleCommand(o =>
            {
                return this.CharacterizationDialogMode != CharacterizationDialogModeEnum.Form && this.CharacterizationDialogMode != CharacterizationDialogModeEnum.FormExpanded;
            }, o =>
            {
                this.ShowDragCell = !this.ShowDragCell;
            });
            this.ChangeShowDragCellCommand.AddPropertyDependency("CharacterizationDialogMode", this);

            this.CreateVoiceControlCommand();

            this.HandleEnterKeyCommand = new SimpleCommand(o => true, o =>
            {
            });

            // The parameter is the scale as invariant-culture text. Both sides are rounded to two
            // decimals, and the command is disabled when the rounded values match. Example: "1.25"
            // against a GridScale of 1.249 gives 1.25 on both sides, so it is disabled.
            // double.Parse throws on text that is not a number.
            this.ChangeGridScaleCommand = new SimpleCommand(o =>
            {
                return Math.Round(double.Parse((string)o, NumberFormatInfo.InvariantInfo), 2) != Math.Round(this.GridScale, 2);
            }, o =>
            {
                this.GridScale = Math.Round(double.Parse((string)o, NumberFormatInfo.InvariantInfo), 2);

                // The scale is stored per dialog mode, so each mode keeps its own zoom. Saving
                // happens on the thread pool, so the UI thread does not wait for the settings
                // write.
                var ss = Portable.Properties.Settings.Default;
                switch (this.CharacterizationDialogMode)
                {
                    case CharacterizationDialogModeEnum.DataGrid: ss.ZoomScaleDataGrid = this.GridScale; break;
                    case CharacterizationDialogModeEnum.DataGridFastScroll: ss.ZoomScaleFastScroll = this.GridScale; break;
                    case CharacterizationDialogModeEnum.Form: ss.ZoomScaleShowAsForm = this.GridScale; break;
                    case CharacterizationDialogModeEnum.FormExpanded: ss.ZoomScaleShowAsFormExpanded = this.GridScale; break;
                }

                Global.ThreadPool.Enqueue(() =>
                {
                    ss.Save();
                });
            });
            this.ChangeGridScaleCommand.AddPropertyDependency("GridScale", this);

            // Available only in FormExpanded. The parameter is parsed as an invariant-culture
            // integer and saved at once; int.Parse throws on other text.
            this.SetColumnsInExpandedForm = new SimpleCommand(o => this.CharacterizationDialogMode == CharacterizationDialogModeEnum.FormExpanded, o =>
            {
                this.ColumnsInExpandedForm = int.Parse((string)o, NumberFormatInfo.InvariantInfo);
                var ss = Portable.Properties.Settings.Default;
                ss.ColumnsInExpandedForm = this.ColumnsInExpandedForm;
                ss.Save();
            });
            this.SetColumnsInExpandedForm.AddPropertyDependency("CharacterizationDialogMode", this);

            this.CreateWorkOfflineCommand();

            this.CreateViewMoreCommand();

            // Closes any open column filter popup before opening the header context menu, so the
            // two are not open together.
            this.OpenHeaderContextMenuCommand = new SimpleCommand(o => true, o =>
            {
                foreach (DataGridColumn c in this.Columns)
                {
                    var ch = c.Header as ColumnHeader;
                    if (ch != null)
                    {
                        if (ch.FilterPopup?.IsOpen ?? false)
                        {
                            ch.FilterPopup.IsOpen = false;
                        }
                    }
                }

                var grid = o as Grid;
                if (grid != null)
                {
                    // The menu is anchored to the grid and given the grid's DataContext, so its
                    // bindings resolve against the same model as the header.
                    grid.ContextMenu.PlacementTarget = grid;
                    grid.ContextMenu.DataContext = grid.DataContext;
                    grid.ContextMenu.IsOpen = true;
                }
            });

            this.EditFilterCommand = new SimpleCommand(o => true, o =>
            {
                ColumnHeader columnHeader = o as ColumnHeader;
                if (columnHeader != null)
                {
                    // The column index is the position of the header's data definition id in
                    // IdDataDefinitions, and every row's Data is indexed with it.
                    var columnIndex = Array.IndexOf(this.IdDataDefinitions, columnHeader.DataDefinition.Id);
                    IEnumerable<object> distinctValue = this.Items.Select(x => x.Data[columnIndex].CurrentValue).Distinct();
                    var filterWindow = new FilterEditor();
                    // For each distinct current value, the editor receives one representative cell
                    // from the column: the first row whose cell holds that value. Each value is
                    // thus offered once.
                    var vm = new FilterEditorViewModel(columnHeader.Filter, columnHeader.DataDefinition, distinctValue.Select(x => this.Items.Where(y => y.Data[columnIndex].CurrentValue == x).Select(y => y.Data[columnIndex]).FirstOrDefault()));
                    vm.Popup = columnHeader.FilterPopup;
                    EventHandler<PropertyChangedEventArgs> vm_PropertyChanged = (o2, e2) =>
                    {
                        if (e2.PropertyName == "Filter")
                        {
                            columnHeader.Filter = vm.Filter;
                            this.FilterList();
                        }
                    };
                    // PropertyChangedEventManager holds the handler through a weak event. Any
                    // change of Filter is copied to the header and the list is re-filtered right
                    // away.
                    PropertyChangedEventManager.AddHandler(vm, vm_PropertyChanged, string.Empty);
                    filterWindow.DataContext = vm;
                    EventHandler closedEventHandler = null;
                    // When the popup closes, this handler removes itself and the property handler
                    // and clears the popup child. Each opening therefore builds a fresh editor and
                    // model.
                    closedEventHandler = (sender, e) =>
                    {
                        columnHeader.FilterPopup.Closed -= closedEventHandler;
                        PropertyChangedEventManager.RemoveHandler(vm, vm_PropertyChanged, string.Empty);
                        columnHeader.FilterPopup.Child = null;
                    };

                    // The editor gets GridScaleInverse on both axes as its layout transform.
                    var scaleTransform = new ScaleTransform
                    {
                        CenterX = 0.5,
                        CenterY = 0.5,
                        ScaleX = this.GridScaleInverse,
                        ScaleY = this.GridScaleInverse,
                    };
                    filterWindow.LayoutTransform = scaleTransform;

                    columnHeader.FilterPopup.Closed += closedEventHandler;
                    columnHeader.FilterPopup.Child = filterWindow;
                    columnHeader.FilterPopup.VerticalOffset = -30;
                    columnHeader.FilterPopup.HorizontalOffset = -30;
                    // With StaysOpen false, a click outside closes the popup, which in turn runs
                    // the Closed cleanup.
                    columnHeader.FilterPopup.StaysOpen = false;
                    columnHeader.FilterPopup.IsOpen = true;
                }
            });

            // Toggles a cell between Manual mode and its OldMode. It is disabled only when the
            // cell is not editable, or when both Mode and OldMode are Manual. Example: a
            // non-Manual Mode becomes Manual; a Manual Mode with a non-Manual OldMode returns to
            // OldMode.
            this.ClearCopiedFlagCommand = new SimpleCommand(o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null)
                {
                    return data.IsEditable && (data.Mode != CharacterizationDataValueMode.Manual || data.Mode != data.OldMode);
                }

                return false;
            }, o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null && data.IsEditable)
                {
                    if (data.Mode != CharacterizationDataValueMode.Manual)
                    {
                        data.Mode = CharacterizationDataValueMode.Manual;
                    }
                    else
                    {
                        data.Mode = data.OldMode;
                    }
                }
            });

            // Enabled when exactly one selected row has a cell that is not in Manual mode. The
            // execute part then sets every cell of every selected row to Manual, editable or not.
            this.ClearCopiedFlagsCommand = new SimpleCommand(o =>
            {
                if (this.Items == null)
                {
                    return false;
                }

                return this.Items.Where(x => x.IsSelected && x.Data.Where(y => y.Mode != CharacterizationDataValueMode.Manual).Any()).Count() == 1;
            }, o =>
            {
                foreach (CharacterizationItem item in this.Items)
                {
                    if (item.IsSelected)
                    {
                        foreach (CharacterizationItemData data in item.Data)
                        {
                            data.Mode = CharacterizationDataValueMode.Manual;
                        }
                    }
                }
            });

            // Does nothing when the value is already null or an empty string. Otherwise it clears
            // the value and the segregation flag, and Mode stays as it was.
            this.ClearValueCommand = new SimpleCommand(o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null)
                {
                    return data.IsEditable;
                }

                return false;
            }, o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null && data.IsEditable)
                {
                    if (data.CurrentValue == null || ((data.CurrentValue is string) && string.IsNullOrEmpty(data.CurrentValue as string)))
                    {
                        return;
                    }

                    data.CurrentValue = null;
                    data.IsSegregate = null;
                }
            });

            // IsChanged is a number here, and any non-zero value enables the restore. Value,
            // segregation flag, mode and notes all return together to their Old counterparts.
            this.RestoreValueCommand = new SimpleCommand(o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data == null || !data.IsEditable)
                {
                    return false;
                }

                return data.IsChanged != 0;
            }, o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null && data.IsEditable)
                {
                    data.CurrentValue = data.OldValue;
                    data.IsSegregate = data.OldIsSegregate;
                    data.Mode = data.OldMode;
                    data.AdditionalNotes = data.OldAdditionalNotes;
                }
            });

            // Disabled for non-editable cells and for enum values whose Enum defines IsSegregate
            // itself, since that value then decides the flag. A null parameter or one that is not
            // a cell leaves the command enabled.
            this.ToggleIsSegregateCommand = new SimpleCommand(o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null)
                {
                    if (!data.IsEditable)
                    {
                        return false;
                    }

                    if (data.CurrentValue is CharacterizationItemDataEnumValues)
                    {
                        var cv = (CharacterizationItemDataEnumValues)data.CurrentValue;
                        if (cv.Enum.IsSegregate != null)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }, o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null && data.IsEditable)
                {
                    if (data.CurrentValue is DataEnumValue && (data.CurrentValue as DataEnumValue).IsSegregate != null)
                    {
                        return;
                    }

                    // A null flag counts as false, so the first toggle sets it to true.
                    data.IsSegregate = !data.IsSegregate.GetValueOrDefault();
                }
            });

            // The notes editor opens asynchronously, prefilled with the current notes, and the
            // callback writes only on Ok. Newlines are trimmed, and empty text stores null rather
            // than an empty string.
            this.EditAdditionalNotesCommand = new SimpleCommand(o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null)
                {
                    return data.IsEditable;
                }

                return false;
            }, o =>
            {
                CharacterizationItemData context = o as CharacterizationItemData;
                if (context != null && context.IsEditable)
                {
                    NoahInputBox.ShowAsync("Notes", (txt, b) =>
                    {
                        if (b == NoahInputBox.TypeButton.Ok)
                        {
                            txt = txt != null ? Global.TrimNewLines(txt) : null;
                            if (string.IsNullOrEmpty(txt))
                            {
                                context.AdditionalNotes = null;
                            }
                            else
                            {
                                context.AdditionalNotes = txt;
                            }
                        }
                    }, context.AdditionalNotes, owner: this.Window);
                }
            });

            // "<" and ">" move the candidate index down or up by one; any other parameter keeps
            // it. The command is enabled only when the result lies within 0..Items.Count-1; with
            // no Items, the upper bound is 0, so nothing qualifies. Example: index 0 with "<"
            // gives -1, which is disabled.
            this.SelectNextCommand = new SimpleCommand(o =>
            {
                string dir = o as string;

                int newIndex = this.CurrentItemIndex;
                switch (dir)
                {
                    case "<": --newIndex; break;
                    case ">": ++newIndex; break;
                }

                if (newIndex < 0)
                {
                    return false;
                }

                if (newIndex >= (this.Items?.Count ?? 0))
                {
                    return false;
                }

                return true;
            }, this.SelectNext);
            SelectNextCommand.AddPropertyDependency("CurrentItemIndex", this);
            SelectNextCommand.AddPropertyDependency("Items", this);

            // Accessions cannot be opened during offline work. Exactly one row must be selected,
            // and a row without IdAccession looks up Guid.Empty.
            this.OpenAccessionCommand = new SimpleCommand(o =>
            { 
                return !this.WorkingOffline;
            }, o =>
            {
                List<CharacterizationItem> selItems = this.Items.Where(x => x.IsSelected).ToList();
                if (selItems.Count != 1)
                {
                    NoahMessageBox.Show("Please choose 1 item.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                    return;
                }

                var accession = CacheObject.LoadAccession(selItems[0].Concept.CharacterizationGroup.IdAccession ?? Guid.Empty);
                if (accession != null)
                {
                    var dialog = new Controls.Accessions.Dialog();
                    // The load runs only on the dialog's first Loaded event, because the handler
                    // removes itself. It puts the accession code into the dialog and runs the
                    // dialog's load command.
                    RoutedEventHandler loadEvent = null;
                    loadEvent = (o2, e2) =>
                    {
                        dialog.Loaded -= loadEvent;
                        dialog.ViewModel.AccessionToLoad = accession.Code;
                        if (dialog.ViewModel.LoadAccessionCommand.CanExecute(null))
                        {
                            dialog.ViewModel.LoadAccessionCommand.Execute(null);
                        }
                    };
                    dialog.Closing += (o2, e2) =>
                    {
                    };
                    dialog.Loaded += loadEvent;
                    dialog.ShowDialog();
                }
            });

            // "Barcode" opens the scanner and, once a code arrives, runs this command again with
            // no parameter. Any other call searches for SearchRow and reports a miss as a
            // validation error on it.
            this.SearchRowCommand = new SimpleCommand(o =>
            {
                return true;
            }, o =>
            {
                if (o as string == "Barcode")
                {
                    ScanBarcodeDialog.Show(this.Window, code =>
                    {
                        this.SearchRow = code;

                        if (this.SearchRowCommand.CanExecute(null))
                        {
                            this.SearchRowCommand.Execute(null);
                        }
                    });
                    return;
                }
                else
                {
                    // Clears any earlier "Not found" error before searching. An empty search stops
                    // here, with nothing selected or changed.
                    this.CancelSearchRowCommand.Execute(null);

                    if (!string.IsNullOrEmpty(this.SearchRow))
                    {
                        CharacterizationItem result = null;
                        // The first search looks for a row whose concept name contains the text,
                        // ignoring case and diacritics, in the order
                        // IterateFromCurrentItemOverFilteredList yields the rows.
                        foreach (var item in this.IterateFromCurrentItemOverFilteredList())
                        {
                            if (Global.RemoveDiacritics(item.Concept.Name).IndexOf(Global.RemoveDiacritics(this.SearchRow), StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                result = item;
                                break;
                            }
                        }

                        if (result == null)
                        {
                            // The second search runs only when no name matched. The text is split
                            // on commas and spaces into tokens that must equal consecutive cell
                            // values, in order. String cells compare as they are, enum cells by
                            // DisplayName, and other cells as empty text. Example: "red, tall"
                            // matches a row with cells Red then Tall; a non-matching cell between
                            // them resets the count to 0.
                            var searchs = this.SearchRow.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (searchs.Any())
                            {
                                int index = 0;
                                foreach (var item in this.IterateFromCurrentItemOverFilteredList())
                                {
                                    foreach (var data in item.Data)
                                    {
                                        string val = string.Empty;
                                        if (data.CurrentValue is string)
                                        {
                                            val = (string)data.CurrentValue;
                                        }

                                        if (data.CurrentValue is CharacterizationItemDataEnumValues)
                                        {
                                            val = ((CharacterizationItemDataEnumValues)data.CurrentValue).Enum.DisplayName;
                                        }

                                        if (Global.RemoveDiacritics(searchs[index]).Equals(Global.RemoveDiacritics(val), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            ++index;
                                            if (index == searchs.Length)
                                            {
                                                result = item;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            index = 0;
                                        }
                                    }

                                    if (result != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // A hit is selected and DoScrollToSelected is raised. A miss clears all
                        // selection and attaches the error to SearchRow.
                        if (result != null)
                        {
                            result.IsSelected = true;
                            this.DoScrollToSelected?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            foreach (var item in this.Items)
                            {
                                item.IsSelected = false;
                            }

                            this.AddError("SearchRow", "Not found");
                        }
                    }
                }
            });

            // Removes the SearchRow error; SearchRowCommand calls this at the start of each
            // search.
            this.CancelSearchRowCommand = new SimpleCommand(o => true, o =>
            {
                this.RemoveError("SearchRow");
            });

            // Only a null or "SearchRow" parameter uses the scanned code, filling SearchRow and
            // running the search; other parameters ignore the scan.
            this.ShowScanDialogCommand = new SimpleCommand(o => true, o =>
            {
                ScanBarcodeDialog.Show(this.Window, code =>
                {
                    if (o == null || o as string == "SearchRow")
                    {
                        this.SearchRow = code;
                        if (this.SearchRowCommand.CanExecute(null))
                        {
                            this.SearchRowCommand.Execute(null);
                        }
                    }
                });
            });

            // Offered only for one fixed data definition id and one fixed company id. It writes
            // today's local date into the cell as dd/MM/yyyy text.
            this.PasteTodayDateCommand = new SimpleCommand(o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                return data != null
                    && data.DataDefinition.Id == new Guid("8ACF7C69-2247-409D-8507-45891CC933AB")
                    && Global.Company.Id == new Guid("692512C3-133D-4DCC-AC4F-43F7CFA7FEE2");
            }, o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                data.CurrentValue = DateTime.Now.ToString("dd/MM/yyyy");
            });

            this.AutoadjustCommand = new SimpleCommand(o => true, o =>
            {
                this.AutoResizeColumnWidth();
            });

            // Applies "Show", "Hide" or "Autoadjust" to all columns; any other parameter does
            // nothing.
            this.ShowColumnsCommand = new SimpleCommand(o => true, o =>
            {
                string name = o as string;
                if (name != null)
                {
                    Action<bool, DataGridColumn, ColumnHeader, CharacterizationDialogCustomColumn> showHideAutoadjust = (v, c, ch, cc) =>
                    {
                        // The concept column, the template column that uses ConceptTemplate, is
                        // never hidden or shown here.
                        if (c is DataGridTemplateColumn dgtc && dgtc.CellTemplate == this.ConceptTemplate)
                        {
                            return;
                        }

                        // The column's Visibility and the Hidden flag of either header kind are
                        // kept in step.
                        c.Visibility = v ? Visibility.Visible : Visibility.Collapsed;
                        if (ch != null)
                        {
                            ch.Hidden = !v;
                        }

                        if (cc != null)
                        {
                            cc.Hidden = !v;
                        }
                    };

                    foreach (var c in this.Columns)
                    {
                        var cc = c.Header as CharacterizationDialogCustomColumn;
                        var ch = c.Header as ColumnHeader;
                        switch (name)
                        {
                            case "Show":       showHideAutoadjust(true,  c, ch, cc); break;
                            case "Hide":       showHideAutoadjust(false, c, ch, cc); break;
                            case "Autoadjust": this.AutoResizeColumnWidth(); break;
                        }
                    }
                }
            });

            // The parameter names a CharacterizationDialogExtraDataTemplate value, and Enum.Parse
            // throws on an unknown name. The command is enabled only when that value differs from
            // the current mode.
            this.ChangeExtraDataTemplateModeCommand = new SimpleCommand(o =>
            {
                var c = (CharacterizationDialogExtraDataTemplate)Enum.Parse(typeof(CharacterizationDialogExtraDataTemplate), o as string);
                return c != this.ExtraDataTemplateMode;
            }, o =>
            {
                var c = (CharacterizationDialogExtraDataTemplate)Enum.Parse(typeof(CharacterizationDialogExtraDataTemplate), o as string);
                this.ExtraDataTemplateMode = c;
            });
            this.ChangeExtraDataTemplateModeCommand.AddPropertyDependency("ExtraDataTemplateMode", this);

            // Online the command is always enabled, because history is fetched from the API.
            // Offline it is enabled only for a cell carrying a non-empty local History.
            this.ShowValuesCommand = new SimpleCommand(o =>
            {
                if (!this.WorkingOffline)
                {
                    return true;
                }

                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null)
                {
                    return data.History != null && data.History.Length != 0;
                }

                return false;
            }, o =>
            {
                CharacterizationItemData data = o as CharacterizationItemData;
                if (data != null)
                {
                    var vm = new HistoryDialogViewModel
                    {
                        WindowTitle = string.Format("Values of: {0} -> {1}", data.Row.Concept.Name, data.DataDefinition.Name),
                    };

                    if (!this.WorkingOffline)
                    {
                        var idCharacterizationGroups = new Guid[] { data.Row.Concept.CharacterizationGroup.Id };
                        var idDataDefinitions = new Guid[] { data.DataDefinition.Id };
                        // Asks for the values of a single group and a single data definition, so
                        // the first result's first entry holds this cell's history.
                        var history = Global.CallAPI(
                            x => x.LoadCharacterizationDataValuesMultiple(
                                idCharacterizationGroups,
                                idDataDefinitions,
                                null,
                                null,
                                false,
                                true));

                        if (history != null && history.Length != 0 && history[0] != null)
                        {
                            var h = history[0][0].History;
                            if (h != null)
                            {
                                foreach (var res in HistoryDialogItemViewModel.Convert(data, h))
                                {
                                    vm.Items.Add(new HistoryDialogItemViewModel() { Value = res });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Offline, the history stored on the cell is converted entry by entry.
                        if (data.History != null)
                        {
                            foreach (var h in data.History)
                            {
                                vm.Items.Add(new HistoryDialogItemViewModel() { Value = h.ConvertToCharacterizationItemData(data) });
                            }
                        }
                    }

                    // Shown as a modal dialog owned by the dialog window.
                    HistoryDialog w = new HistoryDialog(vm) { Owner = this.Window };
                    w.ShowDialog();
                }
            });
        }
    }
}
