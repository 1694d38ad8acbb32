/*
 * Lists offline characterization works stored in a local SQLite database one page at a time, and
 * drives opening, trashing, deleting, restoring and uploading them from a WPF dialog. The nested
 * OfflineWorkItem loads a work's row and statistics by Id and receives upload progress through
 * UpdateStatus. The dialog view model builds the page query in ReloadCommand and turns each Id
 * into a reloaded item. Assigning Items subscribes to each item and registers it with
 * CharacterizationOfflineDatabase, so status pushes reach it; clearing Items or calling Dispose
 * undoes this. Command availability is refreshed from item property changes and from the
 * database's IsUploadingChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using SQLiteUtilities = UtilitiesLibrary.Data.SQLiteUtilities;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;
using static UtilitiesLibrary.Data.Cryptography;
using static Dornebex.Noah.Portable.Dialogs.NoahMessageBox;

namespace Dornebex.Noah.Portable.Controls.CharacterizationOffline {
    /// <summary>
    /// View model for the offline works dialog; the same class serves the normal list and, with
    /// ShowTrash set, the trash list.
    /// </summary>
    public class DialogViewModel : BaseModel, IDisposable {
        #region Classes
        /// <summary>
        /// One offline work row. Its values come from Reload, and CharacterizationOfflineDatabase
        /// pushes upload state into it through UpdateStatus once the dialog has registered it.
        /// </summary>
        public class OfflineWorkItem : BaseModel, CharacterizationOfflineDatabase.IOfflineWorkStatus {
            #region Fields
            private long id;
            private String name;
            private int numRows;
            private int numColumns;
            private DateTime createdAt;
            private DateTime? deletedAt;
            private int totalCommits;
            private int totalCommitsUploaded;
            private int? totalFiles;
            private long totalLength;
            private bool? ignoreUpload;
            private DateTime? lastUploadDate;
            private bool hasAutoSave;
            private bool isUploading;
            private bool hasError;
            private String firstException;
            private double progress;
            private String totalUploaded_totalSaves;
            private String progresLabel;
            #endregion
            #region Properties
            public long Id {
                get => id; set {
                    if(id != value) {
                        id = value;
                        RaisePropertyChanged(nameof(Id));
                    }
                }
            }

            public String Name {
                get => name; set {
                    if(name != value) {
                        name = value;
                        RaisePropertyChanged(nameof(Name));
                    }
                }
            }

            public int NumRows {
                get => numRows; set {
                    if(numRows != value) {
                        numRows = value;
                        RaisePropertyChanged(nameof(NumRows));
                    }
                }
            }

            public int NumColumns {
                get => numColumns; set {
                    if(numColumns != value) {
                        numColumns = value;
                        RaisePropertyChanged(nameof(NumColumns));
                    }
                }
            }

            public DateTime CreatedAt {
                get => createdAt; set {
                    if(createdAt != value) {
                        createdAt = value;
                        RaisePropertyChanged(nameof(CreatedAt));
                    }
                }
            }

            public DateTime? DeletedAt {
                get => deletedAt; set {
                    if(deletedAt != value) {
                        deletedAt = value;
                        RaisePropertyChanged(nameof(DeletedAt));
                    }
                }
            }

            /// <summary>
            /// Raises NeedUpload as well because NeedUpload is computed from this value and
            /// TotalCommitsUploaded.
            /// </summary>
            public int TotalCommits {
                get => totalCommits; set {
                    if(totalCommits != value) {
                        totalCommits = value;
                        RaisePropertyChanged(nameof(TotalCommits));
                        RaisePropertyChanged(nameof(NeedUpload));
                    }
                }
            }

            public int TotalCommitsUploaded {
                get => totalCommitsUploaded; set {
                    if(totalCommitsUploaded != value) {
                        totalCommitsUploaded = value;
                        RaisePropertyChanged(nameof(TotalCommitsUploaded));
                        RaisePropertyChanged(nameof(NeedUpload));
                    }
                }
            }

            /// <summary>
            /// Reload stores null here instead of 0, so null means a work with no files.
            /// </summary>
            public int? TotalFiles {
                get => totalFiles; set {
                    if(totalFiles != value) {
                        totalFiles = value;
                        RaisePropertyChanged(nameof(TotalFiles));
                        RaisePropertyChanged(nameof(NeedUpload));
                    }
                }
            }

            public long TotalLength {
                get => totalLength; set {
                    if(totalLength != value) {
                        totalLength = value;
                        RaisePropertyChanged(nameof(TotalLength));
                        RaisePropertyChanged(nameof(totalLength));
                    }
                }
            }

            /// <summary>
            /// The getter treats a never-set value as false. The database is written only when a
            /// value that was already set changes: the first assignment (from the first Reload)
            /// only stores it. Later changes call ChangeAllowUpload with the inverse, so
            /// IgnoreUpload true is saved as AllowUpload false.
            /// </summary>
            public bool IgnoreUpload {
                get => ignoreUpload ?? false; set {
                    if(ignoreUpload != value) {
                        bool? oldValue = ignoreUpload;
                        ignoreUpload = value;
                        if(oldValue != null) {
                            CharacterizationOfflineDatabase.ChangeAllowUpload(Id, !ignoreUpload.Value);
                        }
                        RaisePropertyChanged(nameof(IgnoreUpload));
                    }
                }
            }

            /// <summary>
            /// True while some saves are not yet uploaded; for example 3 uploaded of 5 saves gives
            /// true, 5 of 5 gives false.
            /// </summary>
            public bool NeedUpload => TotalCommitsUploaded < TotalCommits;



            public DateTime? LastUploadDate {
                get => lastUploadDate; set {
                    if(lastUploadDate != value) {
                        lastUploadDate = value;
                        RaisePropertyChanged(nameof(LastUploadDate));
                    }
                }
            }

            public bool HasAutoSave {
                get => hasAutoSave; set {
                    if(hasAutoSave != value) {
                        hasAutoSave = value;
                        RaisePropertyChanged(nameof(HasAutoSave));
                    }
                }
            }

            #endregion
            #region CharacterizationOfflineDatabase.IOfflineWorkStatus
            public bool IsUploading {
                get => isUploading; set {
                    if(isUploading != value) {
                        isUploading = value;
                        RaisePropertyChanged(nameof(IsUploading));
                    }
                }
            }
            public bool HasError {
                get => hasError; set {
                    if(hasError != value) {
                        hasError = value;
                        RaisePropertyChanged(nameof(HasError));
                    }
                }
            }
            /// <summary>
            /// The getter swaps any message containing ENDPOINTNOTFOUND, in any letter case, for a
            /// fixed user-facing text about the Internet connection and keeps the swapped text.
            /// That change is made on read and raises no PropertyChanged.
            /// </summary>
            public string FirstException {
                get {
                    if((firstException ?? string.Empty).ToUpper().Contains("ENDPOINTNOTFOUND")) {
                        firstException = "Problema en la conexión a Internet. Inténtelo de nuevo.";
                    }
                    return firstException;
                }
                set {
                    if(firstException != value) {
                        firstException = value;
                        RaisePropertyChanged(nameof(FirstException));
                    }
                }
            }
            public double Progress {
                get => progress; set {
                    if(progress != value) {
                        progress = value;
                        RaisePropertyChanged(nameof(Progress));
                    }
                }
            }
            public String TotalUploadedTotalSaves {
                get => totalUploaded_totalSaves; set {
                    if(totalUploaded_totalSaves != value) {
                        totalUploaded_totalSaves = value;
                        RaisePropertyChanged(nameof(TotalUploadedTotalSaves));
                    }
                }
            }
            public String ProgresLabel {
                get => progresLabel; set {
                    if(progresLabel != value) {
                        progresLabel = value;
                        RaisePropertyChanged(nameof(ProgresLabel));
                    }
                }
            }

            /// <summary>
            /// Called by the upload process through the IOfflineWorkStatus interface; the work runs
            /// inside Global.Action.
            /// </summary>
            public void UpdateStatus(bool isUploading, double progress, String totalUploaded_totalSaves, String progresLabel, bool isError) {
                Global.Action(() => {
                    // When the item goes from uploading to not uploading, the passed values are
                    // ignored and the row is read again from the database, so the final counts,
                    // error state and progress come from storage rather than from the last push.
                    if(IsUploading && !isUploading) {
                        Reload();
                    } else {
                        IsUploading = isUploading;
                        Progress = progress;
                        TotalUploadedTotalSaves = totalUploaded_totalSaves;
                        HasError = isError;
                        ProgresLabel = progresLabel;
                    }
                });
            }
            #endregion
            /// <summary>
            /// Opens its own connection and disposes it; ReloadCommand uses the overload below to
            /// share one connection for the whole page.
            /// </summary>
            internal void Reload() {
                using(var db = CharacterizationOfflineDatabase.GetDatabase()) {
                    Reload(db);
                }
            }
            internal void Reload(SQLiteUtilities.SQLiteConnector db) {
                // Reads one work joined with its statistics and size views. Because of the inner
                // joins, a work missing from either view returns no row and the item keeps its
                // current values.
                var info = db.SelectRow(@"SELECT OfflineWork.Id AS Id, 
	OfflineWork.Name AS Name, 
	OfflineWork.NumRows AS NumRows, 
	OfflineWork.NumColumns AS NumColumns,
	OfflineWork.AllowUpload AS AllowUpload, 
	OfflineWork.CreatedAt AS CreatedAt,
	OfflineWork.DeletedAt AS DeletedAt,
	ViewOfflineWorkStats.TotalSaves AS TotalSaves,
	ViewOfflineWorkStats.TotalSavesUploaded AS TotalSavesUploaded,
	ViewOfflineWorkStats.TotalSavesWithException AS TotalSavesWithException,
	ViewOfflineWorkStats.FirstException AS FirstException,
	ViewOfflineWorkStats.LastUploadedAt AS LastUploadedAt,
	ViewOfflineWorkStats.TotalFiles AS TotalFiles,
	ViewOfflineWorkStats.HasAutoSave AS HasAutoSave,
	ViewOfflineWorkSize.TotalLength AS TotalLength

FROM OfflineWork
INNER JOIN ViewOfflineWorkStats ON ViewOfflineWorkStats.IdOfflineWork = OfflineWork.Id
INNER JOIN ViewOfflineWorkSize ON ViewOfflineWorkSize.IdOfflineWork = OfflineWork.Id

WHERE OfflineWork.Id = {0}", Id);
                if(info != null) {
                    Id = info.Get("Id", 0L);
                    Name = info.Get<String>("Name", null);
                    NumRows = info.Get("NumRows", 0);
                    NumColumns = info.Get("NumColumns", 0);
                    // Stored dates are passed through ToLocalTime for display.
                    CreatedAt = info.Get("CreatedAt", default(DateTime)).ToLocalTime();
                    DeletedAt = info.Get<DateTime?>("DeletedAt", null)?.ToLocalTime();
                    TotalCommits = info.Get("TotalSaves", 0);
                    TotalCommitsUploaded = info.Get("TotalSavesUploaded", 0);
                    TotalFiles = info.Get("TotalFiles", 0);
                    HasAutoSave = info.Get("HasAutoSave", false);
                    // The stored column is AllowUpload, so it is inverted here; see the
                    // IgnoreUpload setter for when this writes back.
                    IgnoreUpload = !info.Get("AllowUpload", false);
                    FirstException = info.Get<String>("FirstException", null);
                    TotalLength = info.Get("TotalLength", 0L);
                    // A zero file count becomes null here, after TotalFiles has already been set
                    // from the row.
                    if(TotalFiles == 0) {
                        TotalFiles = null;
                    }
                    LastUploadDate = info.Get<DateTime?>("LastUploadedAt", null)?.ToLocalTime();
                    // Any save with an exception marks the whole work as failed. Selecting such an
                    // item turns on ShowForce.
                    HasError = info.Get("TotalSavesWithException", 0) > 0;
                    // Fraction from 0 to 1. For example 3 uploaded of 4 saves gives 0.75 and the
                    // label "3/4". With no saves, progress is 0 and the label is empty.
                    Progress = TotalCommits > 0 ? TotalCommitsUploaded / (double)TotalCommits : 0;
                    TotalUploadedTotalSaves = TotalCommits > 0 ? $"{TotalCommitsUploaded}/{TotalCommits}" : string.Empty;
                    // Reload ends any uploading state that UpdateStatus set earlier.
                    IsUploading = false;
                }
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Owner for the dialogs opened from this view model; it is cleared in Dispose.
        /// </summary>
        public System.Windows.Window Window { get; set; }
        /// <summary>
        /// Set from outside; CheckOnBeforeStartUpload refuses uploads while it is false.
        /// </summary>
        public bool IsConnectionAvailable { get; set; }
        private ObservableCollection<OfflineWorkItem> items;
        /// <summary>
        /// Swapping the collection runs Items_CollectionChanged by hand: first with a Remove event
        /// for the old items, then with an Add event for the new ones. This unhooks and unregisters
        /// the old items and hooks and registers the new ones, as if each had been removed or added
        /// one at a time.
        /// </summary>
        public ObservableCollection<OfflineWorkItem> Items {
            get {
                return this.items;
            }
            set {
                if(this.items != value) {
                    if(this.items != null) {
                        this.items.CollectionChanged -= Items_CollectionChanged;
                        this.Items_CollectionChanged(items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
                    }
                    this.items = value;
                    if(this.items != null) {
                        this.items.CollectionChanged += Items_CollectionChanged;
                        this.Items_CollectionChanged(items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items));
                    }
                    this.RaisePropertyChanged(nameof(this.Items));
                }
            }
        }

        private OfflineWorkItem selectedItem;
        /// <summary>
        /// ShowForce follows the error state of the selection, so the forced upload is offered only
        /// for a work whose last upload failed.
        /// </summary>
        public OfflineWorkItem SelectedItem {
            get {
                return this.selectedItem;
            }
            set {
                if(this.selectedItem != value) {
                    this.selectedItem = value;
                    this.ShowForce = selectedItem?.HasError ?? false;
                    this.RaisePropertyChanged(nameof(this.SelectedItem));
                }
            }
        }
        private int currentPage = 1;
        /// <summary>
        /// Changing the page runs ReloadCommand at once, before the change notification is raised.
        /// </summary>
        public int CurrentPage {
            get {
                return this.currentPage;
            }
            set {
                if(this.currentPage != value) {
                    this.currentPage = value;
                    this.ReloadCommand.Execute(this);
                    this.RaisePropertyChanged(nameof(this.CurrentPage));
                }
            }
        }
        private int totalPages = 0;
        public int TotalPages {
            get {
                return this.totalPages;
            }
            set {
                if(this.totalPages != value) {
                    this.totalPages = value;
                    this.RaisePropertyChanged(nameof(this.TotalPages));
                }
            }
        }
        /// <summary>
        /// Defaults to 10 and is shared by every dialog instance.
        /// </summary>
        private static int ItemsPerPage { get; set; } = 10;
        /// <summary>
        /// Reads the page size once from the app settings. A missing key keeps 10, a non-numeric
        /// value keeps the current size, and 0 or a negative number becomes 1.
        /// </summary>
        static DialogViewModel() {
            String strItems = System.Configuration.ConfigurationManager.AppSettings["CharacterizationOffline_ItemsPerPage"] ?? ItemsPerPage.ToString();
            int iItems;
            if(Int32.TryParse(strItems, out iItems)) {
                ItemsPerPage = Math.Max(1, iItems);
            }
        }
        /// <summary>
        /// Row count from the last reload's COUNT query; UpdateTotalPages uses it.
        /// </summary>
        private int totalRows = 0;
        private int worksPendingForUpload = 0;
        public int WorksPendingForUpload {
            get {
                return this.worksPendingForUpload;
            }
            set {
                if(this.worksPendingForUpload != value) {
                    this.worksPendingForUpload = value;
                    this.RaisePropertyChanged(nameof(this.WorksPendingForUpload));
                }
            }
        }
        /// <summary>
        /// True from the moment a work is being opened until the next reload; it disables
        /// OpenCommand through the property dependency.
        /// </summary>
        private bool opening;
        public bool Opening {
            get {
                return this.opening;
            }
            set {
                if(this.opening != value) {
                    this.opening = value;
                    this.RaisePropertyChanged(nameof(this.Opening));
                }
            }
        }
        private bool showTrash;

        public bool ShowTrash {
            get {
                return this.showTrash;
            }
            set {
                if(this.showTrash != value) {
                    this.showTrash = value;
                    this.RaisePropertyChanged(nameof(this.ShowTrash));
                }
            }
        }
        private bool showForce;
        public bool ShowForce {
            get {
                return this.showForce;
            }
            set {
                if(this.showForce != value) {
                    this.showForce = value;
                    this.RaisePropertyChanged(nameof(this.ShowForce));
                }
            }
        }

        /// <summary>
        /// Set true after every reload and after opening a work. DeleteCommand and RestoreCommand
        /// set it false before asking for confirmation.
        /// </summary>
        private bool needReload;
        public bool NeedReload {
            get {
                return this.needReload;
            }
            set {
                if(this.needReload != value) {
                    this.needReload = value;
                    this.RaisePropertyChanged(nameof(this.NeedReload));
                }
            }
        }
        #endregion
        #region Commands
        public SimpleCommand ReloadCommand { get; set; }
        public SimpleCommand OpenCommand { get; set; }
        public SimpleCommand OpenTrashCommand { get; set; }
        public SimpleCommand DeleteCommand { get; set; }
        public SimpleCommand RestoreCommand { get; set; }
        public SimpleCommand StartUploadCommand { get; set; }
        public SimpleCommand ForceSingleUploadCommand { get; set; }
        #endregion
        #region Constructor
        public DialogViewModel() {
            {
                // The event is reached through the type, not an instance, so this subscription
                // keeps the view model attached until Dispose removes it.
                CharacterizationOfflineDatabase.IsUploadingChanged += CharacterizationOfflineDatabase_IsUploadingChanged;
                // Rebuilds the current page: it clears the selection, counts matching works,
                // recomputes TotalPages, then loads the page's Ids and reloads each one on the
                // same connection.
                ReloadCommand = new SimpleCommand(
                    a => true,
                    (a) => {
                        try {
                            SelectedItem = null;
                            using(var db = CharacterizationOfflineDatabase.GetDatabase()) {
                                SQLiteUtilities.Table dt = null;
                                SQLiteUtilities.Query q = db.GetCommand();
                                StringBuilder sb = new StringBuilder();
                                sb.Append($"SELECT OfflineWork.Id AS Id FROM OfflineWork WHERE");
                                // The list shows trashed works (DeletedAt set) or live ones, never
                                // both.
                                if(ShowTrash) {
                                    sb.Append($" DeletedAt IS NOT NULL");
                                } else {
                                    sb.Append($" DeletedAt IS NULL");
                                }
                                // The company filter is added only when the current company has a
                                // Guid Id and is not new; otherwise works of all companies are
                                // listed.
                                if(Global.Company?.Id is Guid && Global.Company?.IsNew != true) {
                                    sb.Append($" AND IdCompany = @pIdCompany");
                                    q.AddParameter("@pIdCompany", Global.Company.Id);
                                }
                                if(ShowTrash) {
                                    sb.Append($" ORDER BY CreatedAt DESC");
                                } else {
                                    sb.Append($" ORDER BY CreatedAt DESC");
                                }

                                q.SQL = sb.ToString();

                                //Count all rows
                                var q2 = q.Clone() as SQLiteUtilities.Query;
                                q2.SQL = $"SELECT COUNT(*) FROM ({sb.ToString()}) TCount";
                                totalRows = db.GetScalar<int>(q2);
                                UpdateTotalPages();

                                //Fetch current page
                                var q3 = q.Clone() as SQLiteUtilities.Query;
                                // Pages start at 1. With 10 per page and CurrentPage 3, the offset
                                // is 20 and SQLite's "LIMIT 20, 10" returns rows 21 to 30.
                                int offset = (CurrentPage - 1) * ItemsPerPage;
                                q3.SQL = sb.ToString() + $" LIMIT {offset}, {ItemsPerPage}";
                                dt = db.Select(q3);

                                ObservableCollection<OfflineWorkItem> newItems = new ObservableCollection<OfflineWorkItem>();
                                foreach(SQLiteUtilities.TableRow row in dt.Rows) {
                                    var newItem = new OfflineWorkItem {
                                        Id = row.Get<long>("Id"),
                                    };
                                    // Each Id is filled by its own Reload query on the shared
                                    // connection, one query per row.
                                    newItem.Reload(db);
                                    newItems.Add(newItem);
                                }
                                // Assigning the new collection unregisters the previous page's
                                // items and registers these, through the Items setter.
                                Items = newItems;
                            }
                        } finally {
                            NeedReload = true;
                            Opening = false;
                        }
                    }
                    );

                // Not offered in the trash view or while a work is opening. The selection and
                // upload state are checked again when it runs.
                OpenCommand = new SimpleCommand(
                    a => !Opening && !ShowTrash,
                    (a) => {
                        var selectedItem = SelectedItem;
                        if(selectedItem == null || CharacterizationOfflineDatabase.IsUploading) {
                            NoahMessageBox.Show($"Please, select a work or reload this section.", TypeButton.Ok, TypeIcon.Error);
                            return;
                        }
                        bool runRecovery = false;
                        // A work with an auto-save is opened in recovery mode after an information
                        // message.
                        if(selectedItem.HasAutoSave) {
                            NoahMessageBox.Show($"Se recuperan los últimos datos tras cierren inesperado de la aplicación", TypeButton.Ok, TypeIcon.Info);
                            runRecovery = true;
                        }
                        // Opening disables this command until ReloadCommand clears it.
                        this.Opening = true;
                        this.NeedReload = true;
                        CharacterizationDialog.OpenOffline(selectedItem.Id, runRecovery, this.Window);
                    }
                    );
                OpenCommand.AddPropertyDependency(nameof(Opening), this);
                OpenCommand.AddPropertyDependency(nameof(ShowTrash), this);
                // Shared precondition for both upload commands. It checks a logged-in user, then
                // the non-trash view, then the connection, and shows only the first failure.
                Func<bool> CheckOnBeforeStartUpload = () => {
                    if(Global.User == null) {
                        NoahMessageBox.Show($"You must to log in in Noah Portable with your username and password.", TypeButton.Ok, TypeIcon.Error);
                        return false;
                    } else if(ShowTrash) {
                        NoahMessageBox.Show($"Upload process not allowed in trash. You must to restore the work that you want to upload.", TypeButton.Ok, TypeIcon.Error);
                        return false;
                    } else if(!IsConnectionAvailable) {
                        NoahMessageBox.Show($"No connection to Noah Service. Please, close application and login again.", TypeButton.Ok, TypeIcon.Error);
                        return false;
                    }
                    return true;
                };
                StartUploadCommand = new SimpleCommand(
                    a => {
                        // Available while at least one loaded item allows upload and has pending
                        // saves, and no upload is running.
                        return (this.Items?.Any(x => !x.IgnoreUpload && x.NeedUpload) ?? false) && !CharacterizationOfflineDatabase.IsUploading;
                    },
                    (a) => {
                        if(!CheckOnBeforeStartUpload()) {
                            return;
                        }
                        // Only items of the current page are in Items, so works on other pages are
                        // not part of this upload.
                        long[] ids = this.Items.Where(x => !x.IgnoreUpload && x.NeedUpload).Select(x => x.Id).ToArray();
                        if(NoahMessageBox.Show($"{ids.Count()} works are going to be uploaded. Are you sure?", TypeButton.YesNo, TypeIcon.Warning) == TypeButton.Yes) {
                            CharacterizationOfflineDatabase.StartUpload(Global.Company.Id, ids, new UploadOfflineWorksPreferences());
                        }
                    }
                    );
                // Offered only when the selected work has an error (ShowForce), still has pending
                // saves, and no upload is running.
                ForceSingleUploadCommand = new SimpleCommand(
                    a => {
                        return this.ShowForce && this.SelectedItem != null && this.SelectedItem.NeedUpload && !CharacterizationOfflineDatabase.IsUploading;
                    },
                    (a) => {
                        var selectedItem = SelectedItem;
                        if(!CheckOnBeforeStartUpload()) {
                            return;
                        }
                        // Asks repeatedly until a valid code starts the upload, the user cancels
                        // the input, or the user declines to retry.
                        while(true) {
                            String message = $"#{selectedItem.Id} - {selectedItem.Name}.\r\nEnter the unlock code:";
                            if(NoahInputBox.Show(out String unlockCode, message, string.Empty, null, false, true, false, null, System.Windows.Visibility.Collapsed) == NoahInputBox.TypeButton.Ok) {
                                // Input is trimmed and uppercased before both checks.
                                unlockCode = (unlockCode ?? string.Empty).Trim().ToUpper();
                                Regex rx = new Regex(@"^###(\d+)###$");
                                var m = rx.Match(unlockCode);
                                // An input of the form ###n### does not upload anything; it shows
                                // today's code for work n and leaves the loop.
                                if(m.Success) {
                                    String _unlockCode = CalculateUploadUnlockCode(long.Parse(m.Groups[1].Value));
                                    NoahMessageBox.Show($"Unlock Code: {_unlockCode}", TypeButton.Ok, TypeIcon.Info);
                                    return;
                                } else {
                                    // Today's code for the selected work; a match uploads this
                                    // single work and skips the missing characterization group and
                                    // research plant checks.
                                    String _unlockCode = CalculateUploadUnlockCode(selectedItem.Id);
                                    if(unlockCode.Equals(_unlockCode, StringComparison.InvariantCultureIgnoreCase)) {
                                        CharacterizationOfflineDatabase.StartUpload(Global.Company.Id, new long[] { selectedItem.Id }, new UploadOfflineWorksPreferences {
                                            IgnoreMissingCharacterizationGroups = true,
                                            IgnoreMissingResearchPlants = true
                                        });
                                        return;
                                    } else {
                                        if(NoahMessageBox.Show($"Bad unlock code. try again?", TypeButton.YesNo, TypeIcon.Warning) != TypeButton.Yes) {
                                            return;
                                        }
                                    }
                                }
                            } else {
                                return;
                            }
                        }
                    }
                    );
                ForceSingleUploadCommand.AddPropertyDependency(nameof(SelectedItem), this);
                ForceSingleUploadCommand.AddPropertyDependency(nameof(ShowForce), this);

                // Deletes in two stages: a live work goes to the trash, and a work already in the
                // trash is deleted permanently.
                DeleteCommand = new SimpleCommand(
                    a => SelectedItem != null && !CharacterizationOfflineDatabase.IsUploading,
                    (a) => {
                        NeedReload = false;
                        var selectedItem = SelectedItem;
                        // Holding Ctrl skips every confirmation and both pending-upload checks.
                        bool forceState = (Keyboard.Modifiers == ModifierKeys.Control);
                        if(forceState || NoahMessageBox.Show($"Do you want to {(selectedItem.DeletedAt != null ? "delete" : "send to trash")} the offline work {selectedItem.Name}?", TypeButton.YesNoCancel, TypeIcon.Info) == TypeButton.Yes) {
                            // A live work with pending saves needs a second confirmation before it
                            // goes to the trash.
                            if(selectedItem.DeletedAt == null && selectedItem.NeedUpload && !forceState) {
                                if(NoahMessageBox.Show($"The offline work has data without upload, do you want to send it to trash?", TypeButton.YesNoCancel, TypeIcon.Warning) != TypeButton.Yes) {
                                    return;
                                }
                            }
                            if(selectedItem.DeletedAt != null) {
                                // A trashed work with pending saves is never deleted permanently
                                // unless Ctrl is held.
                                if(selectedItem.NeedUpload && !forceState) {
                                    NoahMessageBox.Show("Offline work can't be deleted because have changes for uploading", TypeButton.Ok, TypeIcon.Error);
                                    return;
                                }
                                if(!forceState && NoahMessageBox.Show($"This action can't be undone!, are you sure do you want to delete the offline work \"{selectedItem.Name}\"?", TypeButton.YesNoCancel, TypeIcon.Warning) != TypeButton.Yes) {
                                    return;
                                }
                                // The list is refreshed only when the database reports that the
                                // delete succeeded.
                                if(CharacterizationOfflineDatabase.DeleteOfflineWork(selectedItem.Id)) {
                                    this.SelectedItem = null;
                                    this.ReloadCommand.Execute(null);
                                }
                            } else {
                                if(CharacterizationOfflineDatabase.MoveWorkToTrash(selectedItem.Id, true)) {
                                    this.SelectedItem = null;
                                    this.ReloadCommand.Execute(null);
                                }
                            }
                        }
                    }
                    );
                DeleteCommand.AddPropertyDependency(nameof(SelectedItem), this);

                // Available only for a trashed work (DeletedAt set) while no upload is running.
                RestoreCommand = new SimpleCommand(
                    a => SelectedItem != null && !CharacterizationOfflineDatabase.IsUploading && SelectedItem.DeletedAt != null,
                    (a) => {
                        NeedReload = false;
                        var selectedItem = SelectedItem;
                        if(NoahMessageBox.Show($"Do you want to restore the offline work \"{selectedItem.Name}\"?", TypeButton.YesNoCancel, TypeIcon.Info) == TypeButton.Yes) {
                            // Passing false takes the work back out of the trash. DeletedAt is
                            // cleared locally as well, so the command's availability updates
                            // before the reload.
                            if(CharacterizationOfflineDatabase.MoveWorkToTrash(selectedItem.Id, false)) {
                                selectedItem.DeletedAt = null;
                                this.SelectedItem = null;
                                this.ReloadCommand.Execute(null);
                            }
                        }
                    }
                    );
                RestoreCommand.AddPropertyDependency(nameof(SelectedItem), this);
                // Also watches DeletedAt of the selected item, so the command's availability
                // changes when that value changes without a new selection.
                RestoreCommand.AddPropertyDependency(nameof(SelectedItem), nameof(SelectedItem.DeletedAt), this);

                // Shows the trash in a modal copy of this dialog. After it closes, this list is
                // reloaded, since works may have been restored there.
                OpenTrashCommand = new SimpleCommand(
                    a => !ShowTrash,
                    (a) => {
                        DialogViewModel dialogViewModel = new DialogViewModel {
                            ShowTrash = true
                        };
                        Dialog dialog = new Dialog(dialogViewModel);
                        dialog.Owner = this.Window;
                        dialog.ShowDialog();
                        this.ReloadCommand.Execute(null);
                    }
                    );
            }
            OpenTrashCommand.AddPropertyDependency(nameof(ShowTrash), this);
        }

        /// <summary>
        /// Day-bound code for a work. It hashes "#&lt;id&gt; " followed by today's local date as
        /// yyyyMMdd with ToHexMD5 and keeps the last three characters in upper case. The same Id
        /// gives a different code on a different day.
        /// </summary>
        private String CalculateUploadUnlockCode(long id) {
            String source = $"#{id} " + DateTime.Now.ToString("yyyyMMdd");
            String hash = ToHexMD5(source);
            return $"{hash.Substring(hash.Length - 3)}".ToUpper();
        }

        private void UpdateTotalPages() {
            // Integer ceiling of rows per page. With 10 per page, 23 rows give 3 pages, 20 rows
            // give 2, and 0 rows give 0.
            TotalPages = (int)Math.Ceiling((totalRows) / (float)ItemsPerPage);
        }

        /// <summary>
        /// When the global upload state changes, the commands whose availability depends on it
        /// re-evaluate inside Global.Action.
        /// </summary>
        private void CharacterizationOfflineDatabase_IsUploadingChanged(object sender, EventArgs e) {
            Global.Action(() => {
                this.OpenCommand.RaiseCanExecuteChanged();
                this.DeleteCommand.RaiseCanExecuteChanged();
                this.UpdateStartUploadCommand();
            });
        }

        /// <summary>
        /// Keeps items tied to the upload process. Removed items are unhooked and unregistered by
        /// Id, added ones are hooked and registered so UpdateStatus reaches them, and the pending
        /// count is refreshed in both cases.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if(e.OldItems != null && e.OldItems.Count > 0) {
                foreach(OfflineWorkItem row in e.OldItems.Cast<OfflineWorkItem>()) {
                    row.PropertyChanged -= OfflineWorkItem_PropertyChanged;
                    CharacterizationOfflineDatabase.UnRegisterOfflineWorkStatus(row.Id, row);
                }
                Global.Action(() => {
                    this.UpdateStartUploadCommand();
                });
            }

            if(e.NewItems != null && e.NewItems.Count > 0) {
                foreach(OfflineWorkItem row in e.NewItems.Cast<OfflineWorkItem>()) {
                    row.PropertyChanged += OfflineWorkItem_PropertyChanged;
                    CharacterizationOfflineDatabase.RegisterOfflineWorkStatus(row.Id, row);
                }
                Global.Action(() => {
                    this.UpdateStartUploadCommand();
                });
            }
        }

        private void UpdateStartUploadCommand() {
            // Counts the loaded items that allow upload and have pending saves; with no collection
            // the count is 0.
            this.WorksPendingForUpload = (this.Items != null) ? this.Items.Where(x => x.NeedUpload && !x.IgnoreUpload).Count() : 0;
            this.StartUploadCommand.RaiseCanExecuteChanged();
        }

        private void OfflineWorkItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(sender is OfflineWorkItem item) {
                // Only changes that can affect upload eligibility or the running state refresh the
                // pending count; other property changes are ignored.
                if(e.PropertyName == nameof(item.IgnoreUpload) || e.PropertyName == nameof(item.NeedUpload) || e.PropertyName == nameof(item.IsUploading) || e.PropertyName == nameof(item.HasError)) {
                    Global.Action(() => {
                        this.UpdateStartUploadCommand();
                    });
                }
            }
        }
        #endregion
        #region IDisposable
        /// <summary>
        /// Setting Items to null runs the Remove path of Items_CollectionChanged, which unregisters
        /// every loaded item before the static event is released.
        /// </summary>
        public void Dispose() {
            if(this.Items != null) {
                this.Items = null;
            }
            CharacterizationOfflineDatabase.IsUploadingChanged -= CharacterizationOfflineDatabase_IsUploadingChanged;
            this.Window = null;
        }
        #endregion
    }
}
