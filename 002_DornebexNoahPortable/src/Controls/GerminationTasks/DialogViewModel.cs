/*
 * Loads a germination task by its code and lists the items of each of its germinations, so the
 * user can record a germinated count and notes for one row at a time and open the task's files.
 * The code typed in GerminationTaskToLoad drives LoadGerminationTaskCommand, which looks the task
 * up through the cache. It then fills List germination by germination, while Progress reports the
 * steps to the window. Choosing a row copies its values into CurrentGerminatedString and
 * CurrentNotes, which SaveGerminationItemCommand checks and sends as a copy of the item. Errors
 * are kept per property name through AddError and RemoveError, and each command re-checks whether
 * it can run when the properties it depends on change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.GerminationTasks
{
    /// <summary>
    /// A germination task loaded by its code: one row per item of each of its germinations, where
    /// the user records how many seeds germinated. It holds no WPF type: the window shows Progress
    /// while IsLoading.
    /// </summary>
    public class DialogViewModel : BaseModel {
        public DialogViewModel() {
            List = new ObservableCollection<GerminationTaskItem>();

            LoadGerminationTaskCommand = new SimpleCommand(
                delegate (object o) {
                    // A second load cannot start while one is running, so the rows of two loads
                    // never go into List at once.
                    return !IsLoading && !String.IsNullOrEmpty(GerminationTaskToLoad);
                },
                async delegate (object o) {
                    // Raised before any work starts: the window opens the progress dialog on this
                    // change, and the command turns itself off until the load ends.
                    IsLoading = true;
                    if (Properties.Settings.Default.SoundBeepOnPressEnter) {
                        Global.PlayBeepSound();
                    }
                    // Rows from a previous task never mix with the new one.
                    SelectedItem = null;
                    List.Clear();
                    RemoveError("GerminationTaskToLoad");
                    Progress.Title = "Loading...";
                    Progress.Description = null;
                    Progress.Error = false;
                    Progress.IsIndeterminate = true;

                    // Captured so the lookup uses the code as it was when the load started, even
                    // if the box is edited during the awaits.
                    var code = GerminationTaskToLoad;
                    try {
                        // Cache and service calls run off the UI thread; rows are added back on it.
                        var germinationTask = await Task.Run(() => CacheObject.LoadGerminationTask(code));
                        // These errors are keyed to the code box, and its setter clears them as
                        // soon as the user types.
                        if (germinationTask == null) {
                            AddError("GerminationTaskToLoad", "Not exists");
                        } else if (germinationTask.State != GerminationTaskState.Pending) {
                            // Only tasks still pending can be worked on; the loaded task stays.
                            AddError("GerminationTaskToLoad", "Not allowed");
                        } else {
                            // Changes only for a pending task, so after a failed or refused load
                            // the previous task's code stays, and so does the files command.
                            GerminationTaskLoaded = germinationTask.Code;
                            Subject = germinationTask.Subject;
                            // A task with no germinations gives an empty list and a progress of 0
                            // of 0.
                            var idsGerminations = germinationTask.IdsGerminations ?? new Guid[0];
                            Progress.IsIndeterminate = false;
                            // Progress counts germinations, not items: with 3 germinations, Value
                            // steps 1, 2, 3, each step made before that germination's items are
                            // fetched.
                            Progress.Maximum = idsGerminations.Length;
                            Progress.Value = 0;
                            foreach (var idGermination in idsGerminations) {
                                Progress.Value++;
                                // Each germination's items are fetched in their own background
                                // call and awaited in turn, so the rows keep the order of the
                                // task's germinations.
                                foreach (var item in await Task.Run(() => LoadGerminationItems(idGermination))) {
                                    List.Add(item);
                                }
                            }
                        }
                    } catch (Exception ex) {
                        // The progress stays open in an error state so the user reads why.
                        Progress.Title = "Error";
                        // Any exception from the lookup or the item loads lands here, and rows
                        // already added stay in List.
                        Progress.Description = ex.Message;
                        Progress.IsIndeterminate = true;
                        Progress.Error = true;
                    }
                    // StatePercent has no backing field, so its change is raised by hand once List
                    // has been refilled.
                    RaisePropertyChanged("StatePercent");
                    // Raised last: the window closes the progress dialog here only when
                    // Progress.Error is false, and the load command becomes available again.
                    IsLoading = false;
                }
            );
            LoadGerminationTaskCommand.AddPropertyDependency("GerminationTaskToLoad", this);
            LoadGerminationTaskCommand.AddPropertyDependency("IsLoading", this);

            CancelLoadGerminationTaskCommand = new SimpleCommand(
                delegate (object o) {
                    return true;
                },
                delegate (object o) {
                    // Restores the code box to the loaded task, or clears it when nothing is loaded.
                    GerminationTaskToLoad = GerminationTaskLoaded ?? String.Empty;
                }
            );

            SaveGerminationItemCommand = new SimpleCommand(
                delegate (object o) {
                    return SelectedItem != null;
                },
                delegate (object o) {
                    // An empty box leaves the item without a result (pending again); otherwise the
                    // count must be whole, not negative and no more than the seeds sown.
                    int? germinated = null;
                    // A box that is empty or holds only spaces saves the item with no result.
                    if (!String.IsNullOrWhiteSpace(CurrentGerminatedString)) {
                        int value;
                        // When Seeds is null there is no upper limit. With Seeds = 50, "50"
                        // passes, while "51", "-1" and "12.5" all give "Invalid value".
                        if (int.TryParse(CurrentGerminatedString.Trim(), out value) && value >= 0 && (SelectedItem.Seeds == null || value <= SelectedItem.Seeds)) {
                            germinated = value;
                        } else {
                            AddError("CurrentGerminatedString", "Invalid value");
                            return;
                        }
                    }
                    // The edits go into a fresh item, so SelectedItem.Item keeps its old values
                    // until the save succeeds.
                    var copy = new GerminationItem();
                    Global.CopyProperties(SelectedItem.Item, copy);
                    copy.Germinated = germinated;
                    copy.Notes = CurrentNotes;
                    // The row changes only after the server reports success.
                    bool saved;
                    try {
                        // Only a FaultException is caught; any other exception from the call
                        // leaves the command unhandled.
                        saved = Global.CallAPI<bool>(x => x.SaveGerminationItem(copy), true);
                    } catch (System.ServiceModel.FaultException ex) {
                        AddError("CurrentGerminatedString", ex.Message);
                        return;
                    }
                    if (saved) {
                        // The cache entries for the item and its germination are keyed by their
                        // ids as 32 hex digits without hyphens; dropping them makes later loads
                        // fetch the saved values.
                        Global.Cache.InvalidateDependency(copy.Id.ToString("N"));
                        Global.Cache.InvalidateDependency(copy.IdGermination.ToString("N"));
                        copy.IsNew = false;
                        // Swaps the row's item and raises Germinated and Notes, so the list shows
                        // the saved values.
                        SelectedItem.Load(copy);
                        RaisePropertyChanged("StatePercent");
                        ToastDialog.ShowSaved();
                    } else {
                        AddError("CurrentGerminatedString", "Not saved");
                    }
                }
            );
            SaveGerminationItemCommand.AddPropertyDependency("SelectedItem", this);

            OpenGerminationTaskFilesCommand = new SimpleCommand(
                delegate (object o) {
                    // Only a task that loaded as pending sets GerminationTaskLoaded, so files open
                    // only for such a task.
                    return GerminationTaskLoaded != null;
                },
                delegate (object o) {
                    // The service makes no root directory for germination tasks: the task names
                    // its own directory, if it has one.
                    var germinationTask = CacheObject.LoadGerminationTask(GerminationTaskLoaded);
                    // A task that no longer loads and a task with no directory both end at this
                    // message.
                    if (germinationTask?.IdDirectory == null) {
                        NoahMessageBox.Show("This germination task has no files", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Info, null, null, null, true);
                        return;
                    }
                    new FileBrowser.Dialog(
                        FileBrowser.ObjectType.RootDirectory,
                        germinationTask.IdDirectory.Value,
                        $"Files of germination task: {germinationTask.Code}",
                        germinationTask.Code).Show();
                }
            );
            OpenGerminationTaskFilesCommand.AddPropertyDependency("GerminationTaskLoaded", this);
        }

        /// <summary>
        /// The most recent items of a germination, as rows.
        /// </summary>
        private GerminationTaskItem[] LoadGerminationItems(Guid idGermination) {
            // The germination's code labels every row; if the germination does not load, the rows
            // have a null Germination.
            var germination = CacheObject.LoadGermination(idGermination);
            // Ids whose item does not load are dropped, so a germination can give fewer rows than
            // ids.
            return (Global.CallAPI(x => x.ListGerminationItems(idGermination, true)) ?? new Guid[0])
                .Select(x => CacheObject.LoadGerminationItem(x))
                .Where(x => x != null)
                .Select(x => new GerminationTaskItem(germination?.Code, x))
                .ToArray();
        }

        /// <summary>
        /// One instance is reused across loads; the window hands it to the progress dialog each
        /// time IsLoading turns true.
        /// </summary>
        public ProgressDialogViewModel Progress { get; } = new ProgressDialogViewModel();

        private string germinationTaskToLoad;
        public string GerminationTaskToLoad {
            get {
                return germinationTaskToLoad;
            }
            set {
                if (germinationTaskToLoad != value) {
                    germinationTaskToLoad = value;
                    // Typing a new code clears a "Not exists" or "Not allowed" error from the last
                    // load.
                    RemoveError("GerminationTaskToLoad");
                    RaisePropertyChanged("GerminationTaskToLoad");
                }
            }
        }

        private string germinationTaskLoaded;
        public string GerminationTaskLoaded {
            get {
                return germinationTaskLoaded;
            }
            private set {
                if (germinationTaskLoaded != value) {
                    germinationTaskLoaded = value;
                    RaisePropertyChanged("GerminationTaskLoaded");
                }
            }
        }

        private bool isLoading;
        public bool IsLoading {
            get {
                return isLoading;
            }
            private set {
                if (isLoading != value) {
                    isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        private string subject;
        public string Subject {
            get {
                return subject;
            }
            set {
                if (subject != value) {
                    subject = value;
                    RaisePropertyChanged("Subject");
                }
            }
        }

        /// <summary>
        /// Never replaced, only cleared and refilled, so bindings to it stay attached across loads.
        /// </summary>
        public ObservableCollection<GerminationTaskItem> List { get; }

        private GerminationTaskItem selectedItem;
        public GerminationTaskItem SelectedItem {
            get {
                return selectedItem;
            }
            set {
                if (selectedItem != value) {
                    selectedItem = value;
                    // Choosing a row loads its values into the edit fields, and choosing none
                    // clears them; this also clears any error left on the count.
                    CurrentGerminatedString = selectedItem?.Germinated?.ToString();
                    CurrentNotes = selectedItem?.Notes;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Percentage of items with a result, from 0 to 100; null when the list is empty.
        /// </summary>
        public double? StatePercent {
            get {
                var total = List.Count;
                if (total > 0) {
                    // With 4 rows of which 1 has a result, this gives 1 × 100.0 / 4 = 25.0.
                    return List.Count(x => x.Germinated != null) * 100.0 / total;
                }
                return null;
            }
        }

        private string currentGerminatedString;
        public string CurrentGerminatedString {
            get {
                return currentGerminatedString;
            }
            set {
                if (currentGerminatedString != value) {
                    currentGerminatedString = value;
                    // Editing the count clears the error of the last save attempt.
                    RemoveError("CurrentGerminatedString");
                    RaisePropertyChanged("CurrentGerminatedString");
                }
            }
        }

        private string currentNotes;
        public string CurrentNotes {
            get {
                return currentNotes;
            }
            set {
                if (currentNotes != value) {
                    currentNotes = value;
                    RaisePropertyChanged("CurrentNotes");
                }
            }
        }

        #region Commands
        public SimpleCommand LoadGerminationTaskCommand { get; set; }
        public SimpleCommand CancelLoadGerminationTaskCommand { get; set; }
        public SimpleCommand SaveGerminationItemCommand { get; set; }
        public SimpleCommand OpenGerminationTaskFilesCommand { get; set; }
        #endregion

        #region Internal
        /// <summary>
        /// A list row: the code of its germination plus the item, whose values it reads through.
        /// </summary>
        public class GerminationTaskItem : BaseModel {
            public GerminationTaskItem(string germination, GerminationItem item) {
                Germination = germination;
                Load(item);
            }

            public string Germination { get; }

            public GerminationItem Item { get; private set; }

            /// <summary>
            /// These read straight from Item, so replacing the item through Load changes all of
            /// them at once.
            /// </summary>
            public Guid Id => Item.Id;

            public int? Seeds => Item.Seeds;

            public int? Germinated => Item.Germinated;

            public string Notes => Item.Notes;

            /// <summary>
            /// Raises changes only for Germinated and Notes, the two values a save can change.
            /// </summary>
            internal void Load(GerminationItem item) {
                Item = item;
                RaisePropertyChanged("Germinated");
                RaisePropertyChanged("Notes");
            }
        }
        #endregion
    }
}
