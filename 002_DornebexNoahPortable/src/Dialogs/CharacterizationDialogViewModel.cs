/*
 * Part of the view model for a grid of characterization items, covering three things: JSON
 * serialization of the dialog and its items for offline storage, a speech-driven input mode, and
 * the bindable settings the grid reads. Serialize first asks each custom column data context to
 * prepare for going offline, then writes the dialog itself and the chosen items, reporting
 * progress as it goes. The voice command creates a VoiceControl and wires five handlers to it;
 * those handlers select rows, focus cells and write enum values. DisposeVoiceControl undoes that
 * wiring. Most properties raise a change notification only when the new value differs from the
 * stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Behavior;

namespace Dornebex.Noah.Portable.Dialogs {

    public partial class CharacterizationDialogViewModel : BaseModel, DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, IWeakEventListener {

        #region Serializer

        /// <summary>
        /// Returns a map from item index to that item's JSON, and gives the dialog's own JSON
        /// through workData, or an empty string when serializeWorkData is false. When itemsToSave
        /// is null every item is written under its position in items. Otherwise only the listed
        /// positions are written, and a position that appears twice makes Dictionary.Add throw.
        /// Progress runs from 0 to 1 over one step for the work data plus one step per item
        /// written.
        /// </summary>
        public Dictionary<int, string> Serialize(bool serializeWorkData, out string workData, List<int> itemsToSave, Action<double> onProgress) {
            try {
                // The starting 1 is the work-data step. With onProgress set and itemsToSave
                // holding 3 indices, the total is 4, and the reports run 0, 0.25, 0.5, 0.75 and
                // 1.0. Without onProgress the total stays 1 and nothing is reported.
                var progressTotal = 1;
                var progresCurrent = 0;

                if (onProgress != null) {
                    progressTotal += itemsToSave == null ? items.Count : itemsToSave.Count;
                    onProgress?.Invoke((double)progresCurrent / progressTotal);
                }

                // This static flag and ItemsReturnNull hold only for the length of this call. The
                // finally block clears both to false, whatever they held before, even when an
                // exception is thrown.
                NoahWebService.Accession.IgnorePedigreeInfo = IgnorePedigreeInfo;

                ItemsReturnNull = true;

                var result = new Dictionary<int, string>();

                // For each custom column position i, every item's data context at slot i is asked
                // to prepare. If any of them returns false, the whole serialization is stopped by
                // an exception and no result is returned.
                if (CustomColumns != null) {
                    var i = default(int);
                    foreach (var customColumn in CustomColumns) {
                        for (var j = 0; j < items.Count; j++) {
                            var item = items[j];

                            // An item with no context list gets one with a null slot per custom
                            // column, so the [i] lookup below has a slot to read. An existing list
                            // must already reach index i.
                            if (item.Concept.CustomColumnDataContext == null) {
                                List<object> dataContext = new List<object>(CustomColumns?.Count ?? 0);
                                for (var p = 0; p < (CustomColumns?.Count ?? 0); p++) {
                                    dataContext.Add(null);
                                }
                                item.Concept.CustomColumnDataContext = dataContext;
                            }

                            // Slots that are null, or that do not implement the context interface,
                            // are skipped.
                            var ccdc = item.Concept.CustomColumnDataContext[i] as ICharacterizationDialogCustomColumnDataContext;

                            if (ccdc != null) {
                                if (!ccdc.BeforeGoOffline()) {
                                    throw new Exception("Error in BeforeGoOffline");
                                }
                            }
                        }
                        i++;
                    }
                }

                if (serializeWorkData) {
                    // The whole view model is written with the offline database's settings that
                    // ignore defaults, so members at their default value are left out of workData.
                    workData = JsonConvert.SerializeObject(this, GetType(), CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults);
                } else {
                    workData = string.Empty;
                }

                if (onProgress != null) {
                    progresCurrent += 1;
                    onProgress?.Invoke((double)progresCurrent / progressTotal);
                }

                if (itemsToSave == null) {
                    for (var i = 0; i < items.Count; i++) {
                        var item = items[i];
                        var itemData = JsonConvert.SerializeObject(item, item.GetType(), CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults);
                        result.Add(i, itemData);

                        if (onProgress != null) {
                            progresCurrent += 1;
                            onProgress?.Invoke((double)progresCurrent / progressTotal);
                        }
                    }
                } else {
                    // Each entry of itemsToSave is used both as the index into items and as the
                    // key in the result. The caller gets back the same positions it asked for.
                    for (var j = 0; j < (itemsToSave?.Count ?? 0); j++) {
                        var item = items[itemsToSave[j]];
                        var itemData = JsonConvert.SerializeObject(item, item.GetType(), CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults);
                        result.Add(itemsToSave[j], itemData);

                        if (onProgress != null) {
                            progresCurrent += 1;
                            onProgress?.Invoke((double)progresCurrent / progressTotal);
                        }
                    }
                }

                return result;

            } finally {
                NoahWebService.Accession.IgnorePedigreeInfo = false;
                ItemsReturnNull = false;
            }
        }

        #endregion

        #region VoiceControl

        /// <summary>
        /// Holds the active speech recognizer, or null while voice input is off. It is excluded
        /// from JSON.
        /// </summary>
        [JsonIgnore]
        public VoiceControl VoiceControl {
            get { return voiceControl; }
            set {
                if (voiceControl != value) {
                    voiceControl = value;
                    RaisePropertyChanged("VoiceControl");
                }
            }
        }

        [JsonIgnore]
        public bool IsVoiceControl {
            get { return isVoiceControl; }
            set {
                if (isVoiceControl != value) {
                    isVoiceControl = value;
                    RaisePropertyChanged("IsVoiceControl");
                }
            }
        }

        /// <summary>
        /// 0 means no recent recognition, 1 means a low-confidence match and 2 means a confident
        /// match, as set by VoiceControl_OnGrammarMatch. A positive value is reset to 0 by a job
        /// that runs one second later.
        /// </summary>
        [JsonIgnore]
        public int IsVoiceControlDetected {
            get { return isVoiceControlDetected; }
            set {
                if (isVoiceControlDetected != value) {
                    isVoiceControlDetected = value;

                    if (isVoiceControlDetected > 0) {
                        // Any pending reset is removed first, so the second is counted from the
                        // latest change. A value of 1 followed by 2 within the second keeps the
                        // indicator on for one second after the 2. Setting the same value again is
                        // stopped by the equality check, so the timer is not restarted in that
                        // case.
                        if (idSetVoiceControlDetectedToFalse != Guid.Empty) {
                            Global.JobSchedule.RemoveJob(idSetVoiceControlDetectedToFalse);
                        }

                        idSetVoiceControlDetectedToFalse = Global.JobSchedule.AddDispatcher(DateTime.UtcNow.AddSeconds(1), () => {
                            // The job id is cleared before the value is reset, so the nested
                            // setter call does not try to remove the job that is running.
                            idSetVoiceControlDetectedToFalse = Guid.Empty;
                            IsVoiceControlDetected = 0;
                        });
                    }

                    RaisePropertyChanged("IsVoiceControlDetected");
                }
            }
        }

        [JsonIgnore]
        public Tools.Commands.SimpleCommand VoiceControlCommand {
            get;
            set;
        }

        #region Command Function Implementation

        /// <summary>
        /// Builds a toggle command that can always run. If a recognizer exists it is disposed.
        /// Otherwise a new one is configured, subscribed and started.
        /// </summary>
        void CreateVoiceControlCommand() {

            VoiceControlCommand = new Tools.Commands.SimpleCommand((args) => {

                return true;
            }, (args) => {

                if (VoiceControl != null) {

                    DisposeVoiceControl();

                } else {
                    try {

                        // This local shadows the field of the same name. The field is assigned
                        // only through the VoiceControl property, after Start succeeds.
                        var voiceControl = new VoiceControl();

                        // The recognizer is configured with the Spanish (Spain) culture and the
                        // current data definitions. If that fails, the user is told and nothing
                        // else changes.
                        if (!voiceControl.Configure("es-ES", dataDefinitions)) {
                            NoahMessageBox.Show(
                                message: "Grammar files don't configured. Please contact with the administrator.",
                                typeButton: NoahMessageBox.TypeButton.Ok,
                                typeIcon: NoahMessageBox.TypeIcon.Info
                                );
                            return;
                        }

                        // All five handlers are attached before Start. DisposeVoiceControl must
                        // detach the same five.
                        voiceControl.OnSetCommand += VoiceControl_OnSetCommand;
                        voiceControl.OnGrammarMatch += VoiceControl_OnGrammarMatch;
                        voiceControl.OnSelectDataDefinition += VoiceControl_OnSelectDataDefinition;
                        voiceControl.OnSetValue += VoiceControl_OnSetValue;
                        voiceControl.OnMoveFocus += VoiceControl_OnMoveFocus;

                        voiceControl.Start(Properties.Settings.Default.DefaultInputAudioDevice);
                        VoiceControl = voiceControl;
                        IsVoiceControl = true;

                    } catch (Exception exc) {
                        NoahMessageBox.Show(
                            message: "Error starting voice control. " + exc.Message,
                            typeButton: NoahMessageBox.TypeButton.Ok,
                            typeIcon: NoahMessageBox.TypeIcon.Error
                            );
                        DisposeVoiceControl();
                    }
                }
            });

        }

        /// <summary>
        /// Moves focus to the cell for the spoken data definition in the first selected, editable
        /// row. Returns true when no such row exists or the definition is known, and false only
        /// when the id matches no definition.
        /// </summary>
        private bool VoiceControl_OnSelectDataDefinition(VoiceControl sender, Guid idDataDefinition) {

            var characterizationItem = Items
                .Where(x => x.IsSelected && !x.Concept.IsReadOnly)
                .FirstOrDefault();

            if (characterizationItem == null) {
                return true;
            }

            var definition = DataDefinitions
                .Where(x => x.Id == idDataDefinition)
                .FirstOrDefault();

            if (definition != null) {
                var cell = characterizationItem.Data
                    .Where(x => x.DataDefinition.Id == definition.Id)
                    .FirstOrDefault();

                // The focus change is passed through Global.Action and is done only if the cell is
                // not already focused.
                if (!cell.IsFocused) {
                    Global.Action(() => {
                        cell.IsFocused = true;
                    });
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes a spoken word into the last focused cell of the dialog, not the selected row's
        /// own last focused cell. Only enum cells accept input: the word is matched to an enum name
        /// ignoring case under the current culture. If "high" matches a value named "High", that
        /// value's number is stored and true is returned. Every other type, and any word that finds
        /// no match, returns false.
        /// </summary>
        private bool VoiceControl_OnSetValue(VoiceControl sender, string value) {

            var characterizationItem = Items
                .Where(x => x.IsSelected && !x.Concept.IsReadOnly)
                .FirstOrDefault();

            if (characterizationItem == null) {
                return true;
            }

            var cell = LastFocused;

            if (cell != null) {
                if (!cell.IsFocused) {
                    Global.Action(() => {
                        cell.IsFocused = true;
                    });
                }

                switch (cell.DataDefinition.Type) {
                    case NoahWebService.DataType.Boolean:
                        break;
                    case NoahWebService.DataType.DateTime:
                        break;
                    case NoahWebService.DataType.Double:
                        break;
                    case NoahWebService.DataType.Enum:
                        var enumValue = cell.DataDefinition.EnumValues
                            .Where(x => x.Name.Equals(value, StringComparison.CurrentCultureIgnoreCase))
                            .FirstOrDefault();

                        if (enumValue != null) {
                            cell.CurrentValue = enumValue.Value;
                            return true;
                        }
                        break;
                    case NoahWebService.DataType.Int:
                        break;
                    case NoahWebService.DataType.Scale:
                        break;
                    case NoahWebService.DataType.String:
                        break;
                    case NoahWebService.DataType.Unknown:
                        break;
                    default:
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the selected row by rowOffset and the focused cell by columnOffset, clamping both
        /// at the ends. Unlike the other handlers, read-only rows are not excluded here. It always
        /// returns true.
        /// </summary>
        private bool VoiceControl_OnMoveFocus(VoiceControl sender, int rowOffset, int columnOffset) {

            var characterizationItem = Items
                .Where(x => x.IsSelected)
                .FirstOrDefault();

            if (characterizationItem == null) {
                return true;
            }

            if (rowOffset != 0) {

                // Row movement works on FilteredItems, so hidden rows are skipped. If the selected
                // row is not in the filtered list, i stays -1 and the row does not move.
                var i = FilteredItems.IndexOf(characterizationItem);
                if (i > -1) {
                    // With the row at index 2 and rowOffset -5, i becomes -3 and is clamped to 0.
                    // Past the end, i is clamped to Count - 1.
                    i += rowOffset;
                    if (i < 0) {
                        i = 0;
                    }
                    if (i >= FilteredItems.Count) {
                        i = FilteredItems.Count - 1;
                    }
                }

                if (i > -1 && FilteredItems[i] != characterizationItem) {
                    characterizationItem.IsSelected = false;
                    characterizationItem = FilteredItems[i];
                    characterizationItem.IsSelected = true;
                    // Listeners are told to bring the newly selected row into view. This runs only
                    // when the selection actually changed.
                    DoScrollToSelected?.Invoke(this, EventArgs.Empty);
                }
            }

            if (columnOffset != 0 && characterizationItem != null && (characterizationItem.Data?.Length ?? 0) > 0) {

                // The column step starts from the row's own last focused cell, or from its first
                // cell if none was focused.
                var cell = characterizationItem.LastFocused ?? characterizationItem.Data[0];

                if (cell != null) {
                    var i = Array.IndexOf(characterizationItem.Data, cell);
                    if (i > -1) {
                        // With 4 cells, the current one at 3 and columnOffset +2, i becomes 5 and
                        // is clamped to 3. That is the same cell, so focus does not change.
                        i += columnOffset;
                        if (i < 0) {
                            i = 0;
                        }
                        if (i >= characterizationItem.Data.Length) {
                            i = characterizationItem.Data.Length - 1;
                        }

                        if (characterizationItem.Data[i] != cell) {
                            cell.IsFocused = false;
                            cell = characterizationItem.Data[i];
                            cell.IsFocused = true;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps recognition confidence onto IsVoiceControlDetected: 1 below
        /// VoiceControl.CONFIDENCE_LEVEL, 2 at or above it. This starts the one-second indicator.
        /// It always returns true.
        /// </summary>
        private bool VoiceControl_OnGrammarMatch(VoiceControl sender, System.Speech.Recognition.RecognizedPhrase recognition) {
            if (recognition.Confidence < VoiceControl.CONFIDENCE_LEVEL) {
                IsVoiceControlDetected = 1;
            } else if (recognition.Confidence >= VoiceControl.CONFIDENCE_LEVEL) {
                IsVoiceControlDetected = 2;
            }

            return true;
        }

        /// <summary>
        /// Sets an enum cell directly from a command that names both the data definition and the
        /// value. Returns true when no editable row is selected or when the value was written, and
        /// false otherwise.
        /// </summary>
        private bool VoiceControl_OnSetCommand(VoiceControl sender, Guid idDataDefinition, string value) {

            var characterizationItem = Items
                .Where(x => x.IsSelected && !x.Concept.IsReadOnly)
                .FirstOrDefault();

            if (characterizationItem == null) {
                return true;
            }

            var definition = DataDefinitions
                .Where(x => x.Id == idDataDefinition)
                .FirstOrDefault();

            // An unknown definition id, or a selected row with no cell for that definition, is
            // reported as not handled.
            if (definition == null) {
                return false;
            }

            var cell = characterizationItem.Data
                .Where(x => x.DataDefinition.Id == definition.Id)
                .FirstOrDefault();

            if (cell == null) {
                return false;
            }

            switch (definition.Type) {
                case NoahWebService.DataType.Boolean:
                    break;
                case NoahWebService.DataType.DateTime:
                    break;
                case NoahWebService.DataType.Double:
                    break;
                case NoahWebService.DataType.Enum:
                    // The value must be an integer string. int.Parse throws a FormatException for
                    // any other text. The number is matched against EnumValues by Value, not by
                    // name.
                    var intValue = int.Parse(value);
                    var enumValue = cell.DataDefinition.EnumValues
                        .Where(x => x.Value == intValue)
                        .FirstOrDefault();

                    if (enumValue == null) {
                        return false;
                    }

                    cell.CurrentValue = enumValue.Value;
                    // Focus is set on the cell directly here, not through Global.Action as in
                    // VoiceControl_OnSelectDataDefinition.
                    cell.IsFocused = true;

                    return true;
                case NoahWebService.DataType.Int:
                    break;
                case NoahWebService.DataType.Scale:
                    break;
                case NoahWebService.DataType.String:
                    break;
                case NoahWebService.DataType.Unknown:
                    break;
                default:
                    break;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Detaches the five handlers before disposing, so the instance raises nothing back into
        /// this view model afterwards. It does nothing when no recognizer exists.
        /// </summary>
        private void DisposeVoiceControl() {
            if (voiceControl != null) {
                voiceControl.OnSetCommand -= VoiceControl_OnSetCommand;
                voiceControl.OnGrammarMatch -= VoiceControl_OnGrammarMatch;
                voiceControl.OnSelectDataDefinition -= VoiceControl_OnSelectDataDefinition;
                voiceControl.OnSetValue -= VoiceControl_OnSetValue;
                voiceControl.OnMoveFocus -= VoiceControl_OnMoveFocus;
                voiceControl.Dispose();
                // The field is cleared directly, so no VoiceControl change is raised. Only
                // IsVoiceControl notifies the view.
                voiceControl = null;

                IsVoiceControl = false;
            }
        }

        #endregion

        #region Var

        public Window ParentWindow {
            get;
            set;
        }

        public Window Window {
            get;
            set;
        }

        /// <summary>
        /// Copied into the static Accession flag by Serialize for the duration of that call.
        /// </summary>
        [JsonProperty]
        public bool IgnorePedigreeInfo {
            get;
            set;
        }

        [JsonProperty]
        public string WindowTitle {
            // Reads as "Characteristics" while no title has been stored. Assigning null keeps that
            // fallback.
            get { return windowTitle ?? "Characteristics"; }
            set {
                if (windowTitle != value) {
                    windowTitle = value;
                    RaisePropertyChanged("WindowTitle");
                }
            }
        }

        [JsonProperty]
        public string ObjectCode {
            get { return objectCode; }
            set {
                if (objectCode != value) {
                    objectCode = value;
                    RaisePropertyChanged("ObjectCode");
                }
            }
        }

        [JsonIgnore]
        public double RowHeight {
            get { return rowHeight; }
            set {
                if (rowHeight != value) {
                    rowHeight = value;
                    RaisePropertyChanged("RowHeight");
                }
            }
        }

        [JsonProperty]
        public Guid[] IdDataDefinitions {
            get { return idDataDefinitions; }
            set {
                // This is a reference comparison. Changing elements inside the same array raises
                // no change.
                if (idDataDefinitions != value) {
                    idDataDefinitions = value;
                    RaisePropertyChanged("IdDataDefinitions");
                }
            }
        }

        /// <summary>
        /// Every non-null definition is added to Global.Cache under "DataDefinition." followed by
        /// its id in "N" format (32 hex digits, no hyphens), with an expiry ten years from now in
        /// UTC. Caching happens only when a different list reference is assigned. Items added to
        /// the list later are not cached.
        /// </summary>
        [JsonProperty]
        public List<NoahWebService.DataDefinition> DataDefinitions {
            get { return dataDefinitions; }
            set {
                if (dataDefinitions != value) {
                    dataDefinitions = value;

                    if (value != null) {
                        var year = DateTime.UtcNow.AddYears(10);

                        foreach (var item in value) {
                            if (item != null) {
                                var key = "DataDefinition." + item.Id.ToString("N");
                                Global.Cache.Add(key, item, year, item.Id.ToString("N"));
                            }
                        }
                    }

                    RaisePropertyChanged("DataDefinitions");
                }
            }
        }

        [JsonIgnore]
        public CharacterizationConcept[] Concepts {
            get { return concepts; }
            set {
                if (concepts != value) {
                    concepts = value;

                    if (value != null) {
                        // Each concept's Index is set to its position in the array. This happens
                        // only when a new array is assigned.
                        for (int i = 0; i < concepts.Length; i++) {
                            concepts[i].Index = i;
                        }
                    }

                    RaisePropertyChanged("Concepts");
                }
            }
        }

        [JsonIgnore]
        public CharacterizationItemData LastFocused {
            get { return lastFocused; }
            set {
                if (lastFocused != value) {
                    lastFocused = value;
                    RaisePropertyChanged("LastFocused");
                }
            }
        }

        [JsonProperty]
        public List<CharacterizationDialogCustomColumn> CustomColumns {
            get { return customColumns; }
            set {
                if (customColumns != value) {
                    customColumns = value;
                    RaisePropertyChanged("CustomColumns");
                }
            }
        }

        /// <summary>
        /// Gives the position of the first FastScroll entry in CustomColumns, or null when there is
        /// none or the list is null. This position is the same slot index used in each item's
        /// CustomColumnDataContext.
        /// </summary>
        [JsonIgnore]
        public int? FastScrollColumnIndex {
            get {
                if (CustomColumns != null) {
                    var i = default(int);
                    foreach (var column in CustomColumns) {
                        if (column.CustomColumnType == CharacterizationDialogCustomColumn.CustomColumnTypeEnum.FastScroll) {
                            return i;
                        }
                        i++;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gives the position of the first Pedigree custom column, or null if there is none. It is
        /// counted the same way as FastScrollColumnIndex.
        /// </summary>
        [JsonIgnore]
        public int? PedigreeColumnIndex {
            get {
                if (CustomColumns != null) {
                    var i = default(int);
                    foreach (var column in CustomColumns) {
                        if (column.CustomColumnType == CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Pedigree) {
                            return i;
                        }
                        i++;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gives the position of the first Summary custom column, or null if there is none.
        /// </summary>
        [JsonIgnore]
        public int? SummaryColumnIndex {
            get {
                if (CustomColumns != null) {
                    var i = default(int);
                    foreach (var column in CustomColumns) {
                        if (column.CustomColumnType == CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Summary) {
                            return i;
                        }
                        i++;
                    }
                }
                return null;
            }
        }

        [JsonIgnore]
        public List<DataGridColumn> Columns {
            get { return columns; }
            set {
                if (columns != value) {
                    columns = value;
                    RaisePropertyChanged("Columns");
                }
            }
        }

        [JsonProperty]
        public bool HideColumnFileBrowser {
            get { return hideColumnFileBrowser; }
            set {
                if (hideColumnFileBrowser != value) {
                    hideColumnFileBrowser = value;
                    RaisePropertyChanged("HideColumnFileBrowser");
                }
            }
        }

        [JsonProperty]
        public bool CharacterizatorSaveGoesToFastScrollView {
            get { return characterizatorSaveGoesToFastScrollView; }
            set {
                if (characterizatorSaveGoesToFastScrollView != value) {
                    characterizatorSaveGoesToFastScrollView = value;
                    RaisePropertyChanged("CharacterizatorSaveGoesToFastScrollView");
                }
            }
        }

        [JsonIgnore]
        public bool DisableReadOnlyInPortable {
            get { return disableReadOnlyInPortable; }
            set {
                if (disableReadOnlyInPortable != value) {
                    disableReadOnlyInPortable = value;
                    RaisePropertyChanged("DisableReadOnlyInPortable");
                }
            }
        }

        [JsonProperty]
        public bool ShowBtnEditNotes {
            get { return showBtnEditNotes; }
            set {
                if (showBtnEditNotes != value) {
                    showBtnEditNotes = value;
                    RaisePropertyChanged("ShowBtnEditNotes");
                }
            }
        }

        [JsonProperty]
        public bool ShowBtnRemoveValue {
            get { return showBtnRemoveValue; }
            set {
                if (showBtnRemoveValue != value) {
                    showBtnRemoveValue = value;
                    RaisePropertyChanged("ShowBtnRemoveValue");
                }
            }
        }

        [JsonProperty]
        public bool ShowGridOptions {
            get { return showGridOptions; }
            set {
                if (showGridOptions != value) {
                    showGridOptions = value;
                    RaisePropertyChanged("ShowGridOptions");
                }
            }
        }

        [JsonIgnore]
        public bool ShowDragCell {
            get { return showDragCell; }
            set {
                if (showDragCell != value) {
                    showDragCell = value;
                    RaisePropertyChanged("ShowDragCell");
                }
            }
        }

        /// <summary>
        /// Numbers are left aligned in both form modes and right aligned in every other mode. This
        /// is computed on each read and raises no change of its own.
        /// </summary>
        [JsonIgnore]
        public TextAlignment NumberAlignment {
            get {
                if (CharacterizationDialogMode == CharacterizationDialogModeEnum.Form || CharacterizationDialogMode == CharacterizationDialogModeEnum.FormExpanded) {
                    return TextAlignment.Left;
                }
                return TextAlignment.Right;
            }
        }

        [JsonProperty]
        public Orientation Orientation {
            get { return orientation; }
            set {
                if (orientation != value) {
                    orientation = value;
                    // The header template is rebuilt before the change is raised, so bindings that
                    // react to Orientation see the updated template.
                    UpdateColumnHeaderTemplate();
                    RaisePropertyChanged("Orientation");
                }
            }
        }

        [JsonIgnore]
        public bool IsLoading {
            // Reads true while either loading or filtering. The setter writes only the loading
            // flag, so setting false can still read true while a filter is running.
            get { return isLoading || isFiltering; }
            set {
                if (isLoading != value) {
                    isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        [JsonIgnore]
        public bool IsFiltering {
            get { return isFiltering; }
            set {
                if (isFiltering != value) {
                    isFiltering = value;
                    RaisePropertyChanged("IsFiltering");
                    // IsLoading is raised too, because its value depends on filtering.
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        [JsonIgnore]
        public DateTime SelectedDate {
            get { return selectedDate; }
            set {
                if (selectedDate != value) {
                    // Only the date part is kept, marked as UTC. The check above compares the full
                    // value, so assigning the same day at 10:00 still passes it, clears the
                    // frequency data and reloads.
                    selectedDate = new DateTime(value.Date.Ticks, DateTimeKind.Utc);

                    CleanFrecuencyData();

                    if (!WorkingOffline) {
                        // When online, the groups are reloaded on a background task that is not
                        // awaited, so the setter returns before the reload finishes.
                        Task.Run(async () => await ReloadCharacterizationGroupsAsync());
                    }

                    RaisePropertyChanged("SelectedDate");
                }
            }
        }

        [JsonIgnore]
        public Dictionary<DateTime, int> HighlightDays {
            get { return highlightDays; }
            set {
                if (highlightDays != value) {
                    highlightDays = value;
                    RaisePropertyChanged("HighlightDays");
                }
            }
        }

        [JsonProperty]
        public InputModeValue InputMode {
            get { return inputMode; }
            set {
                if (inputMode != value) {
                    inputMode = value;
                    // The three bool views below depend on this value, so each is raised along
                    // with it.
                    RaisePropertyChanged("InputMode");
                    RaisePropertyChanged("InputModeOff");
                    RaisePropertyChanged("InputModeHorizontal");
                    RaisePropertyChanged("InputModeVertical");
                }
            }
        }

        /// <summary>
        /// Read-only in effect: the empty setter ignores any assignment, so a binding can write to
        /// it without changing InputMode.
        /// </summary>
        public bool InputModeOff {
            get { return InputMode == InputModeValue.Off; }
            set { }
        }
        public bool InputModeHorizontal {
            get { return InputMode == InputModeValue.Horizontal; }
            set { }
        }
        public bool InputModeVertical {
            get { return InputMode == InputModeValue.Vertical; }
            set { }
        }

        public bool AutoOpenOnSearch {
            get { return autoOpenOnSearch; }
            set {
                if (autoOpenOnSearch != value) {
                    autoOpenOnSearch = value;
                    RaisePropertyChanged("AutoOpenOnSearch");
                }
            }
        }

        [JsonProperty]
        public double GridScale {
            get { return gridScale; }
            set {
                if (gridScale != value) {
                    // The value is clamped to at least 0.3 after the equality check, so assigning
                    // 0.1 stores 0.3. The inverse is raised too, because it is derived from the
                    // stored scale.
                    gridScale = Math.Max(value,0.3);
                    RaisePropertyChanged("GridScale");
                    RaisePropertyChanged("GridScaleInverse");
                }
            }
        }

        public double GridScaleInverse {
            // This is the reciprocal of the stored scale: 0.5 gives 2, and the 0.3 floor gives
            // about 3.33.
            get { return 1.0 / gridScale; }
        }

        [JsonProperty]
        public int ColumnsInExpandedForm {
            get { return columnsInExpandedForm; }
            set {
                if (columnsInExpandedForm != value) {
                    columnsInExpandedForm = value;
                    RaisePropertyChanged("ColumnsInExpandedForm");
                }
            }
        }

        [JsonProperty]
        public bool ShowNextAccessionButtons {
            get { return showNextAccessionButtons; }
            // Unlike the other setters, this one raises a change on every assignment, even when
            // the value is the same.
            set { showNextAccessionButtons = value; RaisePropertyChanged("ShowNextAccessionButtons"); }
        }

        #endregion
    }
}
