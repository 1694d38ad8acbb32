using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Newtonsoft.Json;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Researches.ResearchPlants;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;
using static Dornebex.Noah.Portable.Tools.Behavior.DataGridDragCellBehavior;
using FileInfo = System.IO.FileInfo;

namespace Dornebex.Noah.Portable.Dialogs {

    /// <summary>
    /// The editor's rows and columns, its commands and its loading: what the other parts use.
    /// </summary>
    public partial class CharacterizationDialogViewModel : BaseModel, IDragCellSelectNotification, IDisposable, IWeakEventListener {

        #region Fields

        private VoiceControl voiceControl;
        private bool isVoiceControl;
        private int isVoiceControlDetected;
        private Guid idSetVoiceControlDetectedToFalse;
        private string windowTitle;
        private string objectCode;
        private Guid[] idDataDefinitions;
        private List<DataDefinition> dataDefinitions;
        private CharacterizationConcept[] concepts;
        private CharacterizationItemData lastFocused;
        private List<CharacterizationDialogCustomColumn> customColumns;
        private List<DataGridColumn> columns;
        private bool hideColumnFileBrowser;
        private bool characterizatorSaveGoesToFastScrollView;
        private bool disableReadOnlyInPortable;
        private bool showBtnEditNotes;
        private bool showBtnRemoveValue;
        private bool showGridOptions;
        private bool showDragCell;
        private Orientation orientation;
        private bool isLoading;
        private bool isFiltering;
        private DateTime selectedDate;
        private Dictionary<DateTime, int> highlightDays;
        private bool showNextAccessionButtons;
        private List<CharacterizationItem> items;
        private List<CharacterizationItem> filteredItems;
        private int currentItemIndex;
        private CharacterizationDialogModeEnum characterizationDialogMode;
        private string searchRow;
        private Guid? idFilterParentalMaleSet;
        private bool viewMore;
        private System.Threading.Timer autoSaveTimer;
        private ProgressDialog progressDialog;
        // The offline work that the "work offline" job creates (offlineConcent), its name and the
        // cancel signal of its calls.
        private long idWork = -1;
        private string offlineName;
        private Guid idCancelSignal = Guid.NewGuid();

        #endregion

        #region Properties

        // Written with the work; null while Serialize writes a header, whose rows go beside it.
        [JsonProperty]
        public List<CharacterizationItem> Items {
            get { return ItemsReturnNull ? null : items; }
            set {
                if (items != value) {
                    items = value;
                    RaisePropertyChanged("Items");
                    if (items != null) {
                        FilterList();
                    }
                }
            }
        }

        /// <summary>
        /// The rows that pass the column filters and the parental filters, in the order of Items.
        /// </summary>
        [JsonIgnore]
        public List<CharacterizationItem> FilteredItems {
            get { return filteredItems; }
            set {
                if (filteredItems != value) {
                    filteredItems = value;
                    RaisePropertyChanged("FilteredItems");
                }
            }
        }

        /// <summary>
        /// The position of CurrentItem in Items, -1 with none. Setting it selects that row alone.
        /// </summary>
        [JsonIgnore]
        public int CurrentItemIndex {
            get { return currentItemIndex; }
            set {
                if (currentItemIndex != value) {
                    currentItemIndex = value;
                    var item = Items != null && value >= 0 && value < Items.Count ? Items[value] : null;
                    if (item != null) {
                        foreach (var other in Items) {
                            if (other != item) {
                                other.IsSelected = false;
                            }
                        }
                        item.IsSelected = true;
                    }
                    RaisePropertyChanged("CurrentItemIndex");
                    RaisePropertyChanged("CurrentItem");
                    DoScrollToSelected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        [JsonIgnore]
        public CharacterizationItem CurrentItem {
            get { return Items != null && currentItemIndex >= 0 && currentItemIndex < Items.Count ? Items[currentItemIndex] : null; }
            set { CurrentItemIndex = value == null || Items == null ? -1 : Items.IndexOf(value); }
        }

        [JsonProperty]
        public CharacterizationDialogModeEnum CharacterizationDialogMode {
            get { return characterizationDialogMode; }
            set {
                if (characterizationDialogMode != value) {
                    characterizationDialogMode = value;
                    RaisePropertyChanged("CharacterizationDialogMode");
                    RaisePropertyChanged("NumberAlignment");
                }
            }
        }

        [JsonIgnore]
        public string SearchRow {
            get { return searchRow; }
            set {
                if (searchRow != value) {
                    searchRow = value;
                    RaisePropertyChanged("SearchRow");
                }
            }
        }

        [JsonIgnore]
        public bool ShowButtonViewMore {
            get { return showButtonViewMore; }
            set {
                if (showButtonViewMore != value) {
                    showButtonViewMore = value;
                    RaisePropertyChanged("ShowButtonViewMore");
                }
            }
        }

        /// <summary>
        /// Each cell shows its extra data (date, count) while this is on.
        /// </summary>
        [JsonIgnore]
        public bool ViewMore {
            get { return viewMore; }
            set {
                if (viewMore != value) {
                    viewMore = value;
                    foreach (var data in (Items ?? new List<CharacterizationItem>()).SelectMany(x => x.Data)) {
                        data.ShowDataGroupInfo = value;
                    }
                    RaisePropertyChanged("ViewMore");
                }
            }
        }

        [JsonIgnore]
        public bool WorkingOffline {
            get { return workingOffline; }
            set {
                if (workingOffline != value) {
                    workingOffline = value;
                    RaisePropertyChanged("WorkingOffline");
                }
            }
        }

        [JsonIgnore]
        public WorkingOfflineData WorkOffline { get; set; }

        [JsonIgnore]
        public bool ShowButtonWorkOffline {
            get { return showButtonWorkOffline; }
            set {
                if (showButtonWorkOffline != value) {
                    showButtonWorkOffline = value;
                    RaisePropertyChanged("ShowButtonWorkOffline");
                }
            }
        }

        [JsonIgnore]
        public bool ShowButtonSave {
            get { return showButtonSave; }
            set {
                if (showButtonSave != value) {
                    showButtonSave = value;
                    RaisePropertyChanged("ShowButtonSave");
                }
            }
        }

        /// <summary>
        /// Loads each value's previous one too, so a cell can mark a value that differs from it.
        /// </summary>
        [JsonProperty]
        public bool ShowPreviousData {
            get { return showPreviousData; }
            set {
                if (showPreviousData != value) {
                    showPreviousData = value;
                    RaisePropertyChanged("ShowPreviousData");
                }
            }
        }

        [JsonProperty]
        public Guid? FilterParentalFemaleSet {
            get { return idFilterParentalFemaleSet; }
            set {
                if (idFilterParentalFemaleSet != value) {
                    idFilterParentalFemaleSet = value;
                    RaisePropertyChanged("FilterParentalFemaleSet");
                }
            }
        }

        [JsonProperty]
        public Guid? FilterParentalMaleSet {
            get { return idFilterParentalMaleSet; }
            set {
                if (idFilterParentalMaleSet != value) {
                    idFilterParentalMaleSet = value;
                    RaisePropertyChanged("FilterParentalMaleSet");
                }
            }
        }

        [JsonProperty]
        public CharacterizationDialogExtraDataTemplate ExtraDataTemplateMode {
            get { return extraDataTemplateMode; }
            set {
                if (extraDataTemplateMode != value) {
                    extraDataTemplateMode = value;
                    RaisePropertyChanged("ExtraDataTemplateMode");
                }
            }
        }

        /// <summary>
        /// The online auto-save record of this work (AutoSaveOnlineDatabase), or null.
        /// </summary>
        [JsonIgnore]
        public long? IdAutoSave { get; set; }

        [JsonProperty]
        public string NameForOfflineWork { get; set; }

        [JsonProperty]
        public bool AllowEditStaticValue { get; set; }

        /// <summary>
        /// Data that custom column contexts share, by key (a research plant's selection data).
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, object> CustomData { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Called with each row that a save stored.
        /// </summary>
        [JsonIgnore]
        public Action<CharacterizationItem> OnSaveConcept { get; set; }

        /// <summary>
        /// The template of the first column, the row's concept (the window's resource).
        /// </summary>
        [JsonIgnore]
        public DataTemplate ConceptTemplate { get; set; }

        /// <summary>
        /// Raised when the view should bring the selected row into sight.
        /// </summary>
        public event EventHandler DoScrollToSelected;

        [JsonIgnore] public SimpleCommand NextAccessionCommand { get; set; }
        [JsonIgnore] public SimpleCommand ToggleShowGridOptionsCommand { get; set; }
        [JsonIgnore] public SimpleCommand ToggleShowBtnEditNotesCommand { get; set; }
        [JsonIgnore] public SimpleCommand ToggleShowBtnRemoveValueCommand { get; set; }
        [JsonIgnore] public SimpleCommand SaveCommand { get; set; }
        [JsonIgnore] public SimpleCommand ChangeCharacterizatorSaveGoesToFastScrollView { get; set; }
        [JsonIgnore] public SimpleCommand DisableReadOnlyInPortableCommand { get; set; }
        [JsonIgnore] public SimpleCommand CopyCommand { get; set; }
        [JsonIgnore] public SimpleCommand PasteCommand { get; set; }
        [JsonIgnore] public SimpleCommand ClearCommand { get; set; }
        [JsonIgnore] public SimpleCommand FilterParental { get; set; }
        [JsonIgnore] public SimpleCommand OpenFilesCommand { get; set; }
        [JsonIgnore] public SimpleCommand OnCloseCommand { get; set; }
        [JsonIgnore] public SimpleCommand ChangeOrientationCommand { get; set; }
        [JsonIgnore] public SimpleCommand ChangeModeCommand { get; set; }
        [JsonIgnore] public SimpleCommand ChangeModeAutoOpenOnSearchCommand { get; set; }
        [JsonIgnore] public SimpleCommand ChangeShowDragCellCommand { get; set; }
        [JsonIgnore] public SimpleCommand HandleEnterKeyCommand { get; set; }
        [JsonIgnore] public SimpleCommand ChangeGridScaleCommand { get; set; }
        [JsonIgnore] public SimpleCommand SetColumnsInExpandedForm { get; set; }
        [JsonIgnore] public SimpleCommand OpenHeaderContextMenuCommand { get; set; }
        [JsonIgnore] public SimpleCommand EditFilterCommand { get; set; }
        [JsonIgnore] public SimpleCommand ClearCopiedFlagCommand { get; set; }
        [JsonIgnore] public SimpleCommand ClearCopiedFlagsCommand { get; set; }
        [JsonIgnore] public SimpleCommand ClearValueCommand { get; set; }
        [JsonIgnore] public SimpleCommand RestoreValueCommand { get; set; }
        [JsonIgnore] public SimpleCommand ToggleIsSegregateCommand { get; set; }
        [JsonIgnore] public SimpleCommand EditAdditionalNotesCommand { get; set; }
        [JsonIgnore] public SimpleCommand SelectNextCommand { get; set; }
        [JsonIgnore] public SimpleCommand OpenAccessionCommand { get; set; }
        [JsonIgnore] public SimpleCommand SearchRowCommand { get; set; }
        [JsonIgnore] public SimpleCommand CancelSearchRowCommand { get; set; }
        [JsonIgnore] public SimpleCommand ShowScanDialogCommand { get; set; }
        [JsonIgnore] public SimpleCommand PasteTodayDateCommand { get; set; }
        [JsonIgnore] public SimpleCommand AutoadjustCommand { get; set; }
        [JsonIgnore] public SimpleCommand ShowColumnsCommand { get; set; }
        [JsonIgnore] public SimpleCommand ChangeExtraDataTemplateModeCommand { get; set; }
        [JsonIgnore] public SimpleCommand ShowValuesCommand { get; set; }
        [JsonIgnore] public SimpleCommand WorkOfflineCommand { get; set; }
        [JsonIgnore] public SimpleCommand ViewMoreCommand { get; set; }

        #endregion

        #region Loading

        /// <summary>
        /// Builds a row per concept with a cell per data definition (IdDataDefinitions) and loads
        /// the values of the selected day. The concepts' custom column contexts learn their row.
        /// </summary>
        public async Task LoadAsync() {
            IsLoading = true;
            try {
                var ids = IdDataDefinitions ?? new Guid[0];
                if (DataDefinitions == null) {
                    // The definitions that cannot be loaded are left out, so that a row's cells,
                    // DataDefinitions and IdDataDefinitions keep one order.
                    var loaded = await Task.Run(() => CacheObject.LoadDataDefinitionMultiple(ids));
                    DataDefinitions = ids.Select(id => loaded?.FirstOrDefault(x => x?.Id == id)).Where(x => x != null).ToList();
                    IdDataDefinitions = DataDefinitions.Select(x => x.Id).ToArray();
                }
                var list = new List<CharacterizationItem>();
                foreach (var concept in Concepts ?? new CharacterizationConcept[0]) {
                    var item = new CharacterizationItem(this) { Concept = concept };
                    item.Data = DataDefinitions.Select(dd => new CharacterizationItemData {
                        Row = item,
                        DataDefinition = dd,
                        Template = GetTemplate(dd, false),
                        TemplateExpanded = GetTemplate(dd, true)
                    }).ToArray();
                    AttachItem(item);
                    list.Add(item);
                }
                Items = list;
                CurrentItemIndex = -1;
                await ReloadCharacterizationGroupsAsync();
            } finally {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The view model and its rows as Serialize wrote them (workData and the rows by index),
        /// joined again to their data definitions, custom columns and this view model.
        /// </summary>
        public static CharacterizationDialogViewModel Deserialize(string workData, Dictionary<int, string> items) {
            var settings = CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults;
            var viewModel = JsonConvert.DeserializeObject<CharacterizationDialogViewModel>(workData, settings);
            var list = new List<CharacterizationItem>();
            // Handed no rows (the gateway's file), the rows are the ones the JSON holds.
            var read = items == null ? viewModel.Items ?? new List<CharacterizationItem>()
                : items.OrderBy(x => x.Key).Select(x => JsonConvert.DeserializeObject<CharacterizationItem>(x.Value, settings));
            foreach (var item in read) {
                viewModel.AttachItem(item);
                for (int i = 0; i < item.Data.Length; i++) {
                    item.Data[i].FixViewModel(item, viewModel.DataDefinitions[i], false);
                }
                list.Add(item);
            }
            viewModel.Concepts = list.Select(x => x.Concept).ToArray();
            viewModel.Items = list;
            return viewModel;
        }

        /// <summary>
        /// Listens to the row and gives its custom column contexts their row.
        /// </summary>
        internal void AttachItem(CharacterizationItem item) {
            item.DialogViewModel = this;
            PropertyChangedEventManager.AddListener(item, this, string.Empty);
            if (item.Concept?.CustomColumnDataContext != null) {
                for (int i = 0; i < item.Concept.CustomColumnDataContext.Count; i++) {
                    var context = item.Concept.CustomColumnDataContext[i];
                    if (context is ICharacterizationDialogCustomColumnDataContext column) {
                        column.Row = item;
                        column.CustomColumn = column.CustomColumn ?? CustomColumns?.ElementAtOrDefault(i);
                    }
                    if (context is ICharacterizationDialogCustomDataContextIsChanged changed) {
                        changed.Row = item;
                        if (context is INotifyPropertyChanged notify) {
                            PropertyChangedEventManager.AddListener(notify, this, "IsChanged");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads, for every row, the values of the selected day (and their previous values when
        /// ShowPreviousData) and puts them into the cells that hold no unsaved change.
        /// </summary>
        private async Task ReloadCharacterizationGroupsAsync() {
            var rows = Items;
            if (rows == null || rows.Count == 0 || DataDefinitions == null) {
                return;
            }
            IsLoading = true;
            try {
                var date = SelectedDate;
                var groups = rows.Select(x => x.Concept.CharacterizationGroup.Id).ToArray();
                var ids = DataDefinitions.Select(x => x.Id).ToArray();
                var values = await Task.Run(() => {
                    var result = CacheObject.LoadCharacterizationDataValuesMultiple(groups, ids, date, idCancelSignal, ShowPreviousData, false);
                    CacheObject.GetDataValueMultiple(result, true, false);
                    return result;
                });
                await Global.ActionAsync(() => {
                    for (int i = 0; i < rows.Count; i++) {
                        var row = rows[i];
                        for (int j = 0; j < row.Data.Length; j++) {
                            var value = values[i]?.ElementAtOrDefault(j);
                            var data = row.Data[j];
                            if (data.IsChanged != 0) {
                                continue;
                            }
                            data.ReloadData(value);
                            if (ShowPreviousData && value?.Previous != null) {
                                data.RelatedData = new CharacterizationItemData(false) { Row = row, DataDefinition = data.DataDefinition, Template = data.Template };
                                data.RelatedData.ReloadData(value.Previous, false);
                            }
                        }
                        SetNumberOfEvaluated(row);
                    }
                    SaveCommand?.RaiseCanExecuteChanged();
                });
            } finally {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Empties the unchanged cells that count per day or per week, whose values belong to
        /// another day once the date changes.
        /// </summary>
        private void CleanFrecuencyData() {
            foreach (var data in (Items ?? new List<CharacterizationItem>()).SelectMany(x => x.Data)) {
                var inputType = data.DataDefinition?.InputType;
                if ((inputType == DataDefinitionInputType.Frequency || inputType == DataDefinitionInputType.FrequencyWeek) && data.IsChanged == 0) {
                    data.OldValue = data.CurrentValue = null;
                    data.OldIsSegregate = data.IsSegregate = null;
                    data.OldAdditionalNotes = data.AdditionalNotes = null;
                }
            }
        }

        /// <summary>
        /// Adds the company's custom columns configured for the screen section ("trials"), each
        /// with its slot in every concept.
        /// </summary>
        public void AppendCompanyCustomColumns(string section) {
            CompanyConfiguration.CharacterizationCustomColumnSectionItem[] columnDefinitions = null;
            if (Global.Company?.Configuration?.CharacterizationCustomColumns?.TryGetValue(section, out columnDefinitions) != true || columnDefinitions == null) {
                return;
            }
            foreach (var columnDefinition in columnDefinitions) {
                switch (columnDefinition.Type) {
                    case "characterizationGroupIcons":
                        AppendCustomColumns_characterizationGroupIcons(columnDefinition);
                        break;
                    case "multipleClientSelection":
                        AppendCustomColumns_multipleClientSelection(columnDefinition);
                        break;
                }
            }
        }

        /// <summary>
        /// The cell template of a data type, a resource of the window ("CellTemplate.Int"); the
        /// expanded form's ("ExpandedCellTemplate.Int") falls back to it.
        /// </summary>
        internal DataTemplate GetTemplate(DataDefinition dataDefinition, bool expanded) {
            if (Window == null || dataDefinition == null) {
                return null;
            }
            var template = expanded ? Window.TryFindResource("ExpandedCellTemplate." + dataDefinition.Type) as DataTemplate : null;
            return template ?? Window.TryFindResource("CellTemplate." + dataDefinition.Type) as DataTemplate ?? Window.TryFindResource("CellTemplate.String") as DataTemplate;
        }

        #endregion

        #region Columns

        /// <summary>
        /// The grid's columns: the concept, the custom columns (each after the one it names in
        /// InsertAfter), then a column per data definition. Their headers follow Orientation.
        /// </summary>
        public void CreateColumns() {
            var list = new List<DataGridColumn>();
            list.Add(new DataGridTemplateColumn { CellTemplate = ConceptTemplate, Header = "Row" });
            if (CustomColumns != null) {
                var customList = new List<DataGridColumn>();
                for (int i = 0; i < CustomColumns.Count; i++) {
                    var customColumn = CustomColumns[i];
                    customColumn.CellTemplate = customColumn.CellTemplateName != null ? Window?.TryFindResource(customColumn.CellTemplateName) as DataTemplate : null;
                    var column = new DataGridTemplateColumn {
                        Header = customColumn,
                        Width = customColumn.Width,
                        Visibility = customColumn.Hidden ? Visibility.Collapsed : Visibility.Visible,
                        CellTemplate = CustomColumnCellTemplate(customColumn.CustomColumnType == CharacterizationDialogCustomColumn.CustomColumnTypeEnum.CharacterizationGroupIcons ? "." : $"Concept.CustomColumnDataContext[{i}]", customColumn.CellTemplate)
                    };
                    var after = customList.FindIndex(x => ((CharacterizationDialogCustomColumn)x.Header).Id == customColumn.InsertAfter);
                    customList.Insert(after + 1 > 0 ? after + 1 : customList.Count, column);
                }
                list.AddRange(customList);
            }
            for (int i = 0; i < (DataDefinitions?.Count ?? 0); i++) {
                var column = new DataGridTemplateColumn {
                    Header = new ColumnHeader { DataDefinition = DataDefinitions[i], FilterPopup = new System.Windows.Controls.Primitives.Popup { Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint } },
                    CellTemplate = DataCellTemplate(i),
                    SortMemberPath = null,
                };
                column.SetValue(ColumnDataIntProperty, i);
                list.Add(column);
            }
            Columns = list;
            UpdateColumnHeaderTemplate();
        }

        /// <summary>
        /// A cell showing the row's i-th value with that value's own template.
        /// </summary>
        private static DataTemplate DataCellTemplate(int i) {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding($"Data[{i}]"));
            presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding($"Data[{i}].Template"));
            return new DataTemplate { VisualTree = presenter };
        }

        /// <summary>
        /// A cell showing, with the column's template, the row concept's context for the column
        /// (path), or the row itself (".") for a column that keeps no context.
        /// </summary>
        private static DataTemplate CustomColumnCellTemplate(string path, DataTemplate template) {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(path));
            presenter.SetValue(ContentPresenter.ContentTemplateProperty, template);
            return new DataTemplate { VisualTree = presenter };
        }

        /// <summary>
        /// Gives every column the header template and style of the current orientation.
        /// </summary>
        private void UpdateColumnHeaderTemplate() {
            if (Columns == null || Window == null) {
                return;
            }
            var horizontal = Orientation == Orientation.Horizontal;
            foreach (var column in Columns) {
                if (column.Header is CharacterizationDialogCustomColumn customColumn) {
                    column.HeaderTemplate = Window.TryFindResource((horizontal ? customColumn.HeaderHorizontalTemplateName : customColumn.HeaderVerticalTemplateName) ?? string.Empty) as DataTemplate;
                    column.HeaderStyle = Window.TryFindResource((horizontal ? customColumn.HeaderHorizontalStyleName : customColumn.HeaderVerticalStyleName) ?? string.Empty) as Style;
                } else if (column.Header is ColumnHeader) {
                    column.HeaderTemplate = Window.TryFindResource(horizontal ? "ColumnHeaderHorizontalTemplate" : "ColumnHeaderVerticalTemplate") as DataTemplate;
                }
            }
        }

        /// <summary>
        /// Lets every column take the width of its content again.
        /// </summary>
        private void AutoResizeColumnWidth() {
            foreach (var column in Columns ?? new List<DataGridColumn>()) {
                var width = column.Width;
                column.Width = 0;
                column.Width = width.IsAbsolute ? DataGridLength.Auto : width;
            }
        }

        #endregion

        #region Rows

        /// <summary>
        /// Keeps the rows that match every column filter and the parental filters.
        /// </summary>
        private void FilterList() {
            IsFiltering = true;
            try {
                var filters = (Columns ?? new List<DataGridColumn>())
                    .Where(c => c.Header is ColumnHeader ch && ch.Filter != null && c.GetValue(ColumnDataIntProperty) is int)
                    .Select(c => new { Index = (int)c.GetValue(ColumnDataIntProperty), ((ColumnHeader)c.Header).Filter })
                    .ToList();
                FilteredItems = (Items ?? new List<CharacterizationItem>())
                    .Where(x => FilterParentalFemaleSet == null || x.Concept.Accession?.PedigreeInfo?.IdAccessionFemale == FilterParentalFemaleSet)
                    .Where(x => FilterParentalMaleSet == null || x.Concept.Accession?.PedigreeInfo?.IdAccessionMale == FilterParentalMaleSet)
                    .Where(x => filters.All(f => RowMatchesFilter(x, f.Index, f.Filter)))
                    .ToList();
            } finally {
                IsFiltering = false;
            }
        }

        /// <summary>
        /// The filtered rows after the current one, then from the first one up to it.
        /// </summary>
        private IEnumerable<CharacterizationItem> IterateFromCurrentItemOverFilteredList() {
            var list = FilteredItems ?? new List<CharacterizationItem>();
            var start = list.IndexOf(CurrentItem ?? Items?.FirstOrDefault(x => x.IsSelected)) + 1;
            for (int i = 0; i < list.Count; i++) {
                yield return list[(start + i) % list.Count];
            }
        }

        private void SetNumberOfEvaluated(CharacterizationItem item) {
            item.NumberOfEvaluated = item.Data.Count(x => x.CurrentValue != null);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsChanged" && !ignoreSaveCommandRaiseCanExecuteChanged) {
                SaveCommand?.RaiseCanExecuteChanged();
            }
            if (e.PropertyName == "IsSelected") {
                var item = (CharacterizationItem)sender;
                if (item.IsSelected && item != CurrentItem && Items != null) {
                    currentItemIndex = Items.IndexOf(item);
                    RaisePropertyChanged("CurrentItemIndex");
                    RaisePropertyChanged("CurrentItem");
                }
                CopyCommand?.RaiseCanExecuteChanged();
                PasteCommand?.RaiseCanExecuteChanged();
                ClearCommand?.RaiseCanExecuteChanged();
                ClearCopiedFlagsCommand?.RaiseCanExecuteChanged();
            }
            if (e.PropertyName == "IsSelectedForCopy") {
                PasteCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The rows and columns from one cell to another, as the grid shows them.
        /// </summary>
        private IEnumerable<CharacterizationItemData> CellRange(CharacterizationItem from, CharacterizationItem to, Guid fromIdDataDefinition, Guid toIdDataDefinition) {
            var rows = FilteredItems ?? new List<CharacterizationItem>();
            int r1 = rows.IndexOf(from), r2 = rows.IndexOf(to);
            int c1 = Array.IndexOf(IdDataDefinitions ?? new Guid[0], fromIdDataDefinition), c2 = Array.IndexOf(IdDataDefinitions ?? new Guid[0], toIdDataDefinition);
            if (r1 < 0 || r2 < 0 || c1 < 0 || c2 < 0) {
                yield break;
            }
            for (int r = Math.Min(r1, r2); r <= Math.Max(r1, r2); r++) {
                for (int c = Math.Min(c1, c2); c <= Math.Max(c1, c2); c++) {
                    yield return rows[r].Data[c];
                }
            }
        }

        /// <summary>
        /// Marks the cells of the range being dragged (a frame around each), clearing the last one.
        /// </summary>
        public void SetCellSelected(CharacterizationItem fromCellDataContext, CharacterizationItem toCellDataContext, Guid fromIdDataDefinition, Guid toIdDataDefinition) {
            foreach (var cell in lastCellSelected) {
                cell.CellFocusBorderThickness = new Thickness(0);
            }
            lastCellSelected.Clear();
            lastCellSelected.AddRange(CellRange(fromCellDataContext, toCellDataContext, fromIdDataDefinition, toIdDataDefinition));
            foreach (var cell in lastCellSelected) {
                cell.CellFocusBorderThickness = new Thickness(1);
            }
        }

        /// <summary>
        /// Copies the first cell's value and segregation into every editable cell of the range.
        /// </summary>
        public void DoFillRange(CharacterizationItem fromCellDataContext, CharacterizationItem toCellDataContext, Guid fromIdDataDefinition, Guid toIdDataDefinition) {
            var index = Array.IndexOf(IdDataDefinitions ?? new Guid[0], fromIdDataDefinition);
            var source = index < 0 ? null : fromCellDataContext?.Data[index];
            if (source == null) {
                return;
            }
            foreach (var cell in CellRange(fromCellDataContext, toCellDataContext, fromIdDataDefinition, toIdDataDefinition)) {
                if (cell != source && cell.IsEditable && cell.DataDefinition.Type == source.DataDefinition.Type) {
                    cell.CurrentValue = source.CurrentValue;
                    cell.IsSegregate = source.IsSegregate;
                }
            }
        }

        #endregion

        #region Modes

        /// <summary>
        /// "Off", "Horizontal" or "Vertical" set where the focus goes after a value (InputMode);
        /// "ShowAsDataGrid", "ShowAsDataGridFastScroll", "ShowAsForm" or "ShowAsFormExpanded" set
        /// the view, with its saved zoom.
        /// </summary>
        private void ChangeMode(string mode) {
            var ss = Properties.Settings.Default;
            switch (mode) {
                case "Off":
                case "Horizontal":
                case "Vertical":
                    InputMode = (InputModeValue)Enum.Parse(typeof(InputModeValue), mode);
                    break;
                case "ShowAsDataGrid":
                    CharacterizationDialogMode = CharacterizationDialogModeEnum.DataGrid;
                    GridScale = ss.ZoomScaleDataGrid;
                    break;
                case "ShowAsDataGridFastScroll":
                    CharacterizationDialogMode = CharacterizationDialogModeEnum.DataGridFastScroll;
                    GridScale = ss.ZoomScaleFastScroll;
                    break;
                case "ShowAsForm":
                    CharacterizationDialogMode = CharacterizationDialogModeEnum.Form;
                    GridScale = ss.ZoomScaleShowAsForm;
                    break;
                case "ShowAsFormExpanded":
                    CharacterizationDialogMode = CharacterizationDialogModeEnum.FormExpanded;
                    GridScale = ss.ZoomScaleShowAsFormExpanded;
                    break;
            }
        }

        private void CreateViewMoreCommand() {
            ViewMoreCommand = new SimpleCommand(o => true, o => ViewMore = !ViewMore);
        }

        #endregion

        #region Save

        /// <summary>
        /// Saves the offline work's changes into it (SaveOfflineWork), with a progress dialog.
        /// </summary>
        private void SaveCommandOffline() {
            progress.Value = 0;
            progressDialog = ProgressDialog.Create(progress, Window);
            Task.Run(async () => {
                try {
                    await SaveOfflineWork();
                    await SaveOfflineWorkFinish();
                } catch (Exception ex) {
                    Global.Log(ex);
                    await Global.ActionAsync(() => {
                        Hide();
                        NoahMessageBox.Show("Error saving the offline work: " + ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                    });
                }
            });
            progressDialog.ShowDialog();
        }

        /// <summary>
        /// Closes the view model's progress dialog.
        /// </summary>
        private void Hide() {
            progressDialog?.Close(progress);
        }

        /// <summary>
        /// Copies the files that the offline work's cells hold into the work (their bytes); the
        /// total length goes out.
        /// </summary>
        private void SaveOfflineFiles(out long totalOfflineLength) {
            totalOfflineLength = 0;
            var saves = new List<Task>();
            foreach (var data in Items.Where(x => x.IsChanged).SelectMany(x => x.Data).Where(x => x.IsChanged != 0)) {
                foreach (var file in data.EnumerateAllDataFileValues(false).Where(x => x.IsNew || x.IsChanged)) {
                    totalOfflineLength += file.Data?.Length ?? 0;
                    saves.Add(file.SaveOfflineAsync(WorkOffline.Id, false));
                }
            }
            Task.WaitAll(saves.ToArray());
        }

        /// <summary>
        /// Stops the auto-save while a save runs (pause), and starts it again after: every
        /// AutoSaveMinutesOnline (or Offline) minutes when the settings allow auto-saving.
        /// </summary>
        internal void ChangeAutoSaveTimer(bool pause) {
            var ss = Properties.Settings.Default;
            var minutes = WorkingOffline ? ss.AutoSaveMinutesOffline : ss.AutoSaveMinutesOnline;
            if (!ss.AllowAutoSave || minutes <= 0) {
                return;
            }
            var period = pause ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromMinutes(minutes);
            if (autoSaveTimer == null) {
                autoSaveTimer = new System.Threading.Timer(AutoSaveTimer_Tick);
            }
            autoSaveTimer.Change(period, period);
        }

        /// <summary>
        /// Writes the changed rows where a crash can be recovered from: into the offline work's
        /// items, or into an online auto-save.
        /// </summary>
        private void AutoSaveTimer_Tick(object state) {
            try {
                var changed = Items?.Select((x, i) => x.IsChanged ? i : -1).Where(i => i >= 0).ToList();
                if (changed == null || changed.Count == 0) {
                    return;
                }
                if (WorkingOffline) {
                    CharacterizationOfflineDatabase.SaveOfflineWorkDataItems(WorkOffline.IdData, Serialize(false, out string _, changed), true);
                } else if (Global.User != null) {
                    var items = Serialize(true, out string workData, changed);
                    IdAutoSave = AutoSaveOnlineDatabase.SaveAutoSave(IdAutoSave, Global.User.Id, WindowTitle, workData, items);
                }
            } catch (Exception ex) {
                Global.Log(ex);
            }
        }

        /// <summary>
        /// Serializes the rows (or those in itemsToSave), and the view model itself into workData
        /// when serializeWorkData; no progress is reported.
        /// </summary>
        public Dictionary<int, string> Serialize(bool serializeWorkData, out string workData, List<int> itemsToSave) {
            return Serialize(serializeWorkData, out workData, itemsToSave, null);
        }

        #endregion

        #region Commit history

        // The commit that the last save (save) kept, -1 with none.
        private long idCommit = -1;

        /// <summary>
        /// The offline work being edited, -1 online.
        /// </summary>
        private long IdWork => WorkingOffline && WorkOffline != null ? WorkOffline.Id : -1;

        /// <summary>
        /// Whether a work's saved state carries an undo state, or the photos being captured
        /// (OfflineWorkOptions); nothing sets them: the editor keeps neither.
        /// </summary>
        private bool GoOfflineConfigurationSetIntegrateUndoState { get; set; }

        private bool IntegratePhotoCapture { get; set; }

        private void Log(LogPriority priority, string message) {
            Global.Log(nameof(CharacterizationDialogViewModel), priority.ToString(), message);
        }

        /// <summary>
        /// Keeps a save (save) in the history of commits that an offline work holds, as
        /// SaveOfflineWork appends one: the work's state (workState, and its header workData)
        /// and the values and extras saved, to upload; idCommit is then that save. Online the
        /// values went to the server one by one and no work keeps a commit (-1). The columns'
        /// objects are in the header already (CustomColumns); no commit has a parent (0).
        /// </summary>
        private void CommitSave(long idParent, long startTime, int[] cel_Items, CharacterizationDataValue[] cel_DataValues, CharacterizationGroupExtra[] cel_ExtraValues, object[] col_SerializedCustomColumns, string cached_DataFile, CharacterizationOfflineDatabase.IOfflineWorkSave workState) {
            idCommit = -1;
            if (workState != null && workState.SaveOffline(IdWork)) {
                var settings = CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults;
                WorkOffline = CharacterizationOfflineDatabase.AppendOfflineCommit(IdWork, WorkOffline.IdData, cached_DataFile, null,
                    cel_DataValues.Length > 0 ? JsonConvert.SerializeObject(cel_DataValues, settings) : null,
                    cel_ExtraValues.Length > 0 ? JsonConvert.SerializeObject(cel_ExtraValues, settings) : null, out idCommit);
            }
            Log(LogPriority.Fatal, $"Commit {idCommit}: {cel_DataValues.Length} values of {cel_Items.Distinct().Count()} rows in {Global.MilliTime - startTime} ms");
        }

        #endregion

        #region Offline work

        /// <summary>
        /// "Work offline": asks the work's name, copies the rows (with their changes, history and
        /// files) into a new offline work, then goes on editing that work offline.
        /// </summary>
        private void CreateWorkOfflineCommand() {
            WorkOfflineCommand = new SimpleCommand(o => !WorkingOffline && Items != null && Items.Count > 0, o => {
                var name = (!string.IsNullOrEmpty(NameForOfflineWork) ? NameForOfflineWork : $"{ObjectCode} - {Global.User?.Login}") + " - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                if (NoahInputBox.Show(out offlineName, "Name for the offline work", name, owner: Window) != NoahInputBox.TypeButton.Ok) {
                    return;
                }
                idWork = -1;
                progress.Title = "Preparing offline work...";
                progress.IsIndeterminate = false;
                progress.AllowClose = false;
                progress.Maximum = 6;
                progress.Value = 0;
                progressDialog = ProgressDialog.Create(progress, Window);
                Task.Run(offlineConcent).ContinueWith(offlineConcentBg);
                progressDialog.ShowDialog();
            });
            WorkOfflineCommand.AddPropertyDependency("Items", this);
            WorkOfflineCommand.AddPropertyDependency("WorkingOffline", this);
        }

        /// <summary>
        /// After the offline work is made: the rows' changes went into it, so this window closes
        /// and the work opens offline.
        /// </summary>
        private void MainUIWork() {
            Hide();
            if (idWork == -1 || Items == null) {
                return;
            }
            foreach (var item in Items) {
                foreach (var data in item.Data) {
                    data.ResetSavedValues();
                }
                item.IsIconsChanged = false;
                item.Concept.CustomColumnDataContext?.OfType<ICharacterizationDialogCustomDataContextIsChanged>().ToList().ForEach(x => x.IsChanged = false);
            }
            var owner = ParentWindow;
            Window?.Close();
            Dialogs.CharacterizationDialog.OpenOffline(idWork, false, owner);
        }

        /// <summary>
        /// Offline, a row's files go through the offline work's files dialog: it takes a photo
        /// (camera), stores a given file, or shows them. The number of files it holds goes out.
        /// </summary>
        private void OpenFilesCommandOffline(CharacterizationItem character, bool useCameraCaptureOnStart, FileInfo file, string forceFilename, ProgressBarViewModel.SubTask progressSubTask, bool sentByBluetooth, ref int? totalImagesOffline) {
            var dialog = new OfflineWorkFilesDialog(WorkOffline.Id, character.Concept.FileBrowser) { Owner = Window };
            if (file != null) {
                UploadOfflineWorkFilesDialog(dialog, file, forceFilename, progressSubTask, sentByBluetooth);
            } else if (useCameraCaptureOnStart) {
                OpenOfflineWorkFilesDialog(dialog, file, forceFilename, progressSubTask, sentByBluetooth);
            }
            dialog.ShowDialog();
            totalImagesOffline = dialog.ViewModel.ListFilesBeforeOpen?.Count;
        }

        #endregion

        #region Nested

        /// <summary>
        /// What a row stands for: a characterization group, with its name, accession, files and
        /// the contexts of the custom columns (one slot per column).
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class CharacterizationConcept : BaseModel {
            private int rowColor;

            public enum CharacterizationConceptType {
                TrialVariety,
                TrialPlant,
                TrialFruit
            }

            [JsonProperty]
            public CharacterizationGroup CharacterizationGroup { get; set; }

            [JsonProperty]
            public string Name { get; set; }

            [JsonProperty]
            public Accession Accession { get; set; }

            [JsonProperty]
            public CharacterizationConceptFileBrowser FileBrowser { get; set; }

            [JsonProperty]
            public CharacterizationConceptType? Type { get; set; }

            [JsonProperty]
            public bool IsReadOnly { get; set; }

            [JsonProperty]
            public ResearchPlantItem ResearchPlantItem { get; set; }

            [JsonProperty]
            [JsonConverter(typeof(CurrentValueObjectSerializer))]
            public List<object> CustomColumnDataContext { get; set; }

            /// <summary>
            /// 0 or 1 alternate the rows' background by group; -1 shows none.
            /// </summary>
            [JsonProperty]
            public int RowColor {
                get { return rowColor; }
                set {
                    if (rowColor != value) {
                        rowColor = value;
                        RaisePropertyChanged("RowColor");
                    }
                }
            }

            /// <summary>
            /// The position in the view model's Concepts.
            /// </summary>
            public int Index { get; set; }

            public CharacterizationItem CharacterizationItem { get; set; }

            /// <summary>
            /// Called with the row's values before they are saved, and after.
            /// </summary>
            public Action<List<CharacterizationDataValue>> OnPreSave { get; set; }

            public Action<List<CharacterizationDataValue>> OnPostSave { get; set; }
        }

        /// <summary>
        /// Where a row's files are kept: the object (type and id) the file browser opens, its title,
        /// root and the name pattern and metadata of the photos taken for it.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class CharacterizationConceptFileBrowser : BaseModel {
            [JsonProperty]
            public Controls.FileBrowser.ObjectType ObjectType { get; set; }

            [JsonProperty]
            public Guid IdObject { get; set; }

            [JsonProperty]
            public string Title { get; set; }

            [JsonProperty]
            public string Root { get; set; }

            [JsonProperty]
            public string PhotoFilenamePattern { get; set; }

            [JsonProperty]
            public string PhotoMetadata { get; set; }

            [JsonProperty]
            public CharacterizationConceptFileBrowserDirectoryInfo DirectoryInfo { get; set; }
        }

        /// <summary>
        /// A row that heads a group of rows and stands for no concept: a save skips it.
        /// </summary>
        public class CharacterizationItemHeader : CharacterizationItem {
        }

        public partial class CharacterizationItemData {
            /// <summary>
            /// Takes the current value as the saved one.
            /// </summary>
            internal void ResetSavedValues() {
                GetValue(null, true, null, Row?.DialogViewModel.SelectedDate.Date ?? DateTime.UtcNow.Date);
            }
        }

        #endregion

        public partial class CharacterizationConceptFileBrowserDirectoryInfo {
            [JsonProperty]
            public int? TotalImages {
                get { return totalImages; }
                set {
                    if (totalImages != value) {
                        totalImages = value;
                        RaisePropertyChanged("TotalImages");
                    }
                }
            }

            [JsonProperty]
            public int? TotalImagesOffline {
                get { return totalImagesOffline; }
                set {
                    if (totalImagesOffline != value) {
                        totalImagesOffline = value;
                        RaisePropertyChanged("TotalImagesOffline");
                    }
                }
            }
        }
    }
}
