/*
 * Holds one cell of a characterization grid row: the value being edited alongside its original
 * value, segregate flag, notes and entry mode, with a graded change level derived from comparing
 * the two sets. Setters normalize enum input to shared wrapper objects, run an optional validator,
 * raise notifications and flag the owning Row as changed, and switch Mode to Manual once an edit
 * differs from the original. For multi-enum data the value is a comma-joined list of display
 * names, kept in step with each wrapper's IsSelected flag when the dropdown opens and closes.
 * Editability and background colour are computed on demand from the Row, its concept, the data
 * definition and company-data flags, and photo history items are watched so their file changes
 * count as changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using static Dornebex.Noah.Portable.Tools.Behavior.DataGridDragCellBehavior;

namespace Dornebex.Noah.Portable.Dialogs {
    public partial class CharacterizationDialogViewModel : BaseModel, IDragCellSelectNotification, IDisposable, System.Windows.IWeakEventListener {

        public partial class CharacterizationItemData : BaseModel {

            /// <summary>
            /// A non-null isEditable fixes IsEditable to that value; null lets IsEditable work it
            /// out from Row and DataDefinition each time it is read.
            /// </summary>
            public CharacterizationItemData(bool? isEditable = null) {
                this.isEditable = isEditable;
            }

            [JsonProperty]
            [JsonConverter(typeof(CurrentValueObjectSerializer))]
            public object CurrentValue {
                get { return currentValue; }
                set {
                    // The comparison uses the raw incoming value, so a long or numeric string is
                    // compared before it is turned into its enum wrapper below.
                    if (!object.Equals(currentValue, value)) {
                        currentValue = value;
                        // For Enum definitions a long or a numeric string is swapped for the
                        // matching entry of EnumValues; for example "3" parses to 3 and selects
                        // the wrapper whose Enum.Value is 3, or null if none matches.
                        if (DataDefinition?.Type == DataType.Enum && value is long) {
                            currentValue = EnumValues.Where(x => x.Enum.Value == (long)value).FirstOrDefault();
                        } else if (DataDefinition?.Type == DataType.Enum && value is string && long.TryParse((value as string), out var numValue)) {
                            currentValue = EnumValues.Where(x => x.Enum.Value == numValue).FirstOrDefault();
                        }


                        // An empty string is stored as null so that clearing a cell whose OldValue
                        // is null makes IsChanged return 0 instead of 1.
                        if (currentValue is string && (string)currentValue == string.Empty) {
                            currentValue = null;
                        }


                        DataEnumValue enumSelected = null;
                        if (currentValue is CharacterizationItemDataEnumValues) {
                            // A wrapper whose Enum.Id is Guid.Empty counts as no selection and
                            // clears the value.
                            if ((currentValue as CharacterizationItemDataEnumValues).Enum.Id == Guid.Empty) {
                                currentValue = null;
                            } else {
                                enumSelected = (currentValue as CharacterizationItemDataEnumValues).Enum;
                            }
                        }

                        // An enum entry that carries its own segregate setting copies it into
                        // IsSegregate, whose setter also raises the change notifications.
                        if (enumSelected != null) {
                            if (enumSelected.IsSegregate.HasValue) {
                                IsSegregate = enumSelected.IsSegregate.Value;
                            }
                        }


                        // The validator receives currentValue as string, so enum wrappers and
                        // other non-string values reach it as null; any earlier error for
                        // CurrentValue is removed first so at most one remains.
                        if (ValidateValue != null) {
                            var tmpError = ValidateValue(currentValue as string);
                            if (tmpError != null) {
                                RemoveError(nameof(CurrentValue));
                                AddError(nameof(CurrentValue), tmpError);
                                RaiseErrorsChanged(nameof(CurrentValue));
                            } else {
                                RemoveError(nameof(CurrentValue));
                            }

                        }

                        RaisePropertyChanged(nameof(CurrentValue));
                        RaisePropertyChanged(nameof(ShowPreviousDistinctMark));

                        UpdateIsEnumValuesSelected();


                        // The assigned number is ignored; the IsChanged setter only raises its
                        // notification and flags the Row, and the getter below then computes the
                        // real level.
                        IsChanged = 1;

                        // Any difference from the original makes this a manual entry; if the edit
                        // brings everything back to the old values, IsChanged is 0 and a Copied or
                        // Prediction mode is kept.
                        if (IsChanged != 0) {
                            this.Mode = CharacterizationDataValueMode.Manual;
                        }


                        // The colour depends on both Mode and the value, and both may have changed
                        // above.
                        RaisePropertyChanged(nameof(BackgroundBrush));
                    }
                }
            }


            [JsonProperty]
            public bool? OldIsSegregate {
                get { return oldIsSegregate; }
                set {
                    if (!object.Equals(oldIsSegregate, value)) {
                        oldIsSegregate = value;
                        RaisePropertyChanged(nameof(OldIsSegregate));
                        IsChanged = 1;
                    }
                }
            }

            [JsonProperty]
            public bool? IsSegregate {
                get { return isSegregate; }
                set {
                    if (!object.Equals(isSegregate, value)) {
                        isSegregate = value;
                        RaisePropertyChanged(nameof(IsSegregate));
                        IsChanged = 1;
                    }
                }
            }

            /// <summary>
            /// Change level: 0 means unchanged, 1 means a value entered where none existed or only
            /// notes or segregate differ, and 2 means an existing value was replaced, the mode
            /// differs from OldMode, or a photo history file changed. A null segregate flag counts
            /// as false, so null against false is unchanged. Example: OldValue "5" to "6" gives 2,
            /// null to "6" gives 1, and "5" kept with new notes gives 1.
            /// </summary>
            [JsonIgnore]
            public int IsChanged {
                get {
                    if (Mode != OldMode) {
                        return 2;
                    }

                    if (DataDefinition?.Type == DataType.Photo) {
                        if (IsHistoryValuesChanged()) {
                            return 2;
                        }
                    }

                    if (object.Equals(OldValue, CurrentValue)
                        && object.Equals(IsSegregate ?? false, OldIsSegregate ?? false)
                        && object.Equals(OldAdditionalNotes, AdditionalNotes)) {
                        return 0;
                    } else if (OldValue == null || ((OldValue as string) != null && (OldValue as string).Length == 0)) {
                        return 1;
                    } else if (!object.Equals(OldValue, CurrentValue)) {
                        return 2;
                    } else if (!object.Equals(OldAdditionalNotes, AdditionalNotes)
                        || !object.Equals(IsSegregate ?? false, OldIsSegregate ?? false)) {
                        return 1;
                    }


                    return 2;
                }
                // The setter stores nothing; writing any number just notifies bindings and marks
                // the owning Row as changed.
                set {
                    RaisePropertyChanged(nameof(IsChanged));
                    if (Row != null) {
                        Row.IsChanged = true;
                    }
                }
            }



            [JsonIgnore]
            public Brush BackgroundBrush {
                // Any exception while resolving the style yields null rather than propagating into
                // the binding.
                get {
                    try {
                        if (DataDefinition == null) {
                            return null;
                        }

                        if (!IsEditable) {
                            return Global.MakeSolidColorBrush(Color.FromRgb(233, 236, 239));
                        }

                        // Copied and Prediction modes use fixed colours regardless of the value;
                        // Manual and any other mode fall back to the data definition's style, and
                        // null if it has none.
                        switch (Mode) {
                            case CharacterizationDataValueMode.Copied:
                                return Global.MakeSolidColorBrush(Color.FromRgb(222, 242, 247));

                            case CharacterizationDataValueMode.Prediction:
                                return Global.MakeSolidColorBrush(Color.FromRgb(248, 241, 225));

                            case CharacterizationDataValueMode.Manual:
                            default:
                                if (DataDefinition.Style != null) {
                                    switch (DataDefinition.Type) {
                                        case DataType.Enum:
                                            // Enum styles are looked up by the selected entry's
                                            // Id, or null when nothing is selected; other types
                                            // use the parsed current value.
                                            return DataDefinition.Style.GetBackgroundColor((CurrentValue as CharacterizationItemDataEnumValues)?.Enum.Id);

                                        default:
                                            return DataDefinition.Style.GetBackgroundColor(GetCurrentValueParsed());
                                    }
                                }
                                break;
                        }
                    } catch (Exception) {
                        return null;
                    }

                    return null;
                }
            }


            [JsonIgnore]
            public bool IsEditable {
                // Checks run in order: an explicit constructor value wins, an item without a Row
                // is editable, then read-only concept, read-only group access, company-data flags,
                // static values and finally concept-type flags.
                get {
                    if (isEditable != null) {
                        return isEditable.Value;
                    }

                    if (Row == null) {
                        return true;
                    }


                    var refCompanyData = DataDefinition?.CompanyData;
                    if (Row.Concept.IsReadOnly
                        || DataDefinition?.DataGroupAccessMode == RoleDataGroupMode.Read
                        || refCompanyData?.ReadOnly == true
                        || (refCompanyData?.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInPortable) == true && !Row.DialogViewModel.DisableReadOnlyInPortable)
                        || refCompanyData?.Behaviour?.HasFlag(CompanyDataBehaviour.CalculatedByPlugin) == true) {
                        return false;
                    }

                    // Static values are locked unless the dialog allows editing them or the row
                    // belongs to a ResearchPlant group.
                    if (!Row.DialogViewModel.AllowEditStaticValue
                        && refCompanyData?.StaticValue == true
                        && Row.Concept.CharacterizationGroup?.Type != CharacterizationGroupType.ResearchPlant) {
                        return false;
                    }

                    if (Row.Concept.Type.HasValue) {
                        switch (Row.Concept.Type.Value) {
                            case CharacterizationConcept.CharacterizationConceptType.TrialVariety:
                                if (refCompanyData?.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialVariety) == true) {
                                    return false;
                                }
                                break;

                            case CharacterizationConcept.CharacterizationConceptType.TrialFruit:
                                if (refCompanyData?.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialFruit) == true) {
                                    return false;
                                }
                                break;

                            case CharacterizationConcept.CharacterizationConceptType.TrialPlant:
                            default:
                                break;
                        }
                    }

                    return true;
                }
            }
            /// <summary>
            /// Plain negation of IsEditable with no change notification of its own.
            /// </summary>
            public bool IsNotEditable {
                get {
                    return !IsEditable;
                }
            }


            [JsonIgnore]
            public Func<string, string> ValidateValue {
                get { return validateValue; }
                set {
                    if (validateValue != value) {
                        validateValue = value;
                        RaisePropertyChanged(nameof(ValidateValue));
                    }
                }
            }


            [JsonIgnore]
            public CharacterizationItemDataEnumValues[] EnumValues {
                get {
                    if (enumValues == null
                            && (DataDefinition.Type == DataType.Enum || DataDefinition.Type == DataType.MultiEnum)) {
                        // The cache key is built from the definition Id, so every item sharing a
                        // definition looks up the same entry, kept for 1440 minutes.
                        string cacheKey = $"{nameof(CharacterizationItemData)}.{nameof(EnumValues)}.{DataDefinition.Id.ToString("N")}";
                        CharacterizationItemDataEnumValues[] cacheValue = Global.Cache[cacheKey] as CharacterizationItemDataEnumValues[];
                        if (cacheValue == null) {
                            cacheValue = DataDefinition.EnumValues.Select(x => new CharacterizationItemDataEnumValues() { Enum = x }).ToArray();
                            Global.Cache.Add(cacheKey, cacheValue, DateTime.UtcNow.AddMinutes(1440));
                        }

                        // The array taken from or added to the cache is assigned directly, without
                        // copying, and goes through the setter so bindings are notified before
                        // selection flags are refreshed.
                        EnumValues = cacheValue;
                        UpdateIsEnumValuesSelected();
                    }

                    return enumValues;
                }
                set {
                    if (enumValues != value) {
                        enumValues = value;
                        RaisePropertyChanged(nameof(EnumValues));
                    }
                }
            }

            public IEnumerable<CharacterizationItemDataEnumValues> EnumValuesEnabled {
                get {
                    // Only entries whose Enabled flag is true are offered; non-enum types return
                    // null rather than an empty sequence.
                    if (DataDefinition.Type == DataType.Enum || DataDefinition.Type == DataType.MultiEnum) {
                        return EnumValues.Where(x => x.Enum.Enabled.Value);
                    }
                    return null;
                }
            }

            [JsonIgnore]
            public bool EnumValuesOpened {
                get { return enumValuesOpened; }
                // Only MultiEnum reacts: opening reloads the checkboxes from CurrentValue, and
                // closing writes the checked entries back into CurrentValue.
                set {
                    if (enumValuesOpened != value) {
                        enumValuesOpened = value;

                        if (enumValuesOpened) {
                            if (DataDefinition.Type == DataType.MultiEnum) {
                                UpdateIsEnumValuesSelected();
                            }
                        } else {
                            if (DataDefinition.Type == DataType.MultiEnum) {
                                LoadEnumValuesSelected();

                                // EnumValues is raised again after closing so list bindings
                                // refresh even though the array reference is unchanged.
                                RaisePropertyChanged(nameof(EnumValues));
                            }
                        }

                        RaisePropertyChanged(nameof(EnumValuesOpened));
                    }
                }
            }

            /// 根据当前值刷新所有枚举项的选中状态
            public void UpdateIsEnumValuesSelected() {
                if (DataDefinition != null && DataDefinition.Type == DataType.MultiEnum) {
                    // "A, B" splits to "A" and "B", which are matched exactly against DisplayName;
                    // a null, empty or non-string value leaves every entry unselected.
                    string[] selectedValues = (CurrentValue as string ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();

                    foreach (var item in EnumValues) {
                        item.IsSelected = selectedValues.Any(x => x == item.Enum.DisplayName);
                    }

                    // The group callbacks are reattached on every refresh, replacing the previous
                    // OnSelect of each entry.
                    ConfigureMultiEnumGroups(EnumValues);
                }
            }

            void ConfigureMultiEnumGroups(CharacterizationItemDataEnumValues[] enumValues) {
                // Does nothing unless the MultiEnum validation defines at least one group name.
                if (DataDefinition.Type != DataType.MultiEnum
                    || (DataDefinition.Validation?.MultiEnum?.GroupNames?.Length ?? 0) == 0) {
                    return;
                }

                Dictionary<long, CharacterizationItemDataEnumValues> tmpValues = new Dictionary<long, CharacterizationItemDataEnumValues>();
                foreach (var item in enumValues) {
                    // Entries are keyed by numeric value, so two entries with the same value make
                    // Dictionary.Add throw.
                    tmpValues.Add(Convert.ToInt64(item.Enum.Value), item);
                }

                var groupNames = DataDefinition.Validation.MultiEnum;

                foreach (var item in enumValues) {
                    // Selecting an entry clears every other entry in its group, making each group
                    // single-choice; for a group holding 1, 2 and 3, selecting 2 clears 1 and 3,
                    // and values outside any group affect nothing.
                    item.OnSelect = (s) => {
                        var groupValues = groupNames.GetGroupValues(Convert.ToInt64(s.Enum.Value));
                        if (groupValues != null) {
                            foreach (var gv in groupValues) {
                                if (gv == Convert.ToInt64(s.Enum.Value)) {
                                    continue;
                                }

                                if (tmpValues.TryGetValue(gv, out var tmp)) {
                                    tmp.IsSelected = false;
                                }

                            }
                        }
                    };
                }
            }

            /// 刷新 CurrentValue - 从已选中的枚举项
            public void LoadEnumValuesSelected() {
                // Writes through the CurrentValue setter, so validation, change tracking and the
                // switch to Manual all run; entries are joined with ", " ordered by Ordinal and
                // then Value, the format UpdateIsEnumValuesSelected splits again.
                CurrentValue = String.Join(", ", (
                    from item in EnumValues
                    where item.IsSelected
                    orderby item.Enum.Ordinal, item.Enum.Value
                    select item.Enum.DisplayName
                ));
            }

            [JsonProperty]
            public CharacterizationDataValueMode Mode {
                get { return mode; }
                // IsChanged is raised as well because any Mode that differs from OldMode makes the
                // change level 2.
                set {
                    if (mode != value) {
                        mode = value;

                        RaisePropertyChanged(nameof(Mode));

                        RaisePropertyChanged(nameof(IsChanged));
                        if (Row != null) {
                            Row.IsChanged = true;
                        }
                    }
                }
            }

            [JsonProperty]
            public CharacterizationDataValueMode OldMode {
                get { return oldMode; }
                set {
                    if (oldMode != value) {
                        oldMode = value;

                        RaisePropertyChanged(nameof(OldMode));

                        RaisePropertyChanged(nameof(IsChanged));
                        if (Row != null) {
                            Row.IsChanged = true;
                        }
                    }
                }
            }

            [JsonProperty]
            public CharacterizationItemData RelatedData {
                get { return relatedData; }
                set {
                    if (relatedData != value) {
                        relatedData = value;
                        RaisePropertyChanged(nameof(RelatedData));
                    }
                }
            }

            [JsonIgnore]
            public bool ShowPreviousDistinctMark {
                get {
                    // When there is no Row or group, the accession is loaded with Guid.Empty; the
                    // mark is re-raised by the CurrentValue setter.
                    return Global.ShowPreviousDistinctMark(
                            CacheObject.LoadAccession(Row?.Concept.CharacterizationGroup?.IdAccession ?? Guid.Empty),
                            CurrentValue,
                            IsSegregate,
                            RelatedData != null,
                            RelatedData?.CurrentValue,
                            RelatedData?.IsSegregate
                        );
                }
            }

            [JsonIgnore]
            public bool IsFocused {
                get {
                    return isFocused;
                }
                set {
                    if (isFocused != value) {
                        isFocused = value;

                        RaisePropertyChanged(nameof(IsFocused));

                        // Gaining focus registers this item with the Row as its last focused cell;
                        // losing focus reports nothing to the Row.
                        if (isFocused) {
                            if (Row != null) {
                                Row.SetLastFocused(this);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Left out of the JSON when null.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public CharacterizationItemDataHistory[] History {
                get { return history; }
                set {
                    if (history != value) {
                        // Handlers are removed from the old items before the new ones are
                        // subscribed, so replaced entries stop raising IsChanged and reassigning
                        // never doubles a subscription.
                        if (history != null) {
                            foreach (var item in history) {
                                item.PropertyChanged -= ItemHistory_PropertyChanged;
                            }
                        }

                        history = value;

                        if (history != null) {
                            foreach (var item in history) {
                                item.PropertyChanged += ItemHistory_PropertyChanged;
                            }
                        }

                        RaisePropertyChanged(nameof(History));
                    }
                }
            }

            private void ItemHistory_PropertyChanged(object sender, PropertyChangedEventArgs e) {
                if (sender is CharacterizationItemDataHistory item) {
                    // Only a history item's CurrentValue matters, and only for Photo data, where
                    // IsHistoryValuesChanged feeds the change level.
                    if (e.PropertyName == nameof(item.CurrentValue)) {
                        if (DataDefinition.Type == DataType.Photo) {
                            RaisePropertyChanged(nameof(IsChanged));
                        }
                    }
                }
            }

            /// <summary>
            /// True when any history entry holds a DataFileValue marked changed; entries holding
            /// other value types are ignored, and a null History gives false.
            /// </summary>
            private bool IsHistoryValuesChanged() {
                if (DataDefinition != null && DataDefinition.Type == DataType.Photo) {
                    var tmp = History?.Where(x => x.CurrentValue is DataFileValue).Select(x => x.CurrentValue as DataFileValue);
                    if (tmp != null) {
                        return tmp.Any(x => x.IsChanged);
                    }
                }
                return false;
            }


            public Thickness CellFocusBorderThickness {
                get {
                    return cellFocusBorderThickness;
                }
                // The stored thickness is twice the assigned one, and the change check compares
                // against that doubled value, so assigning 1 twice stores 2 both times and
                // notifies both times.
                set {
                    if (value != cellFocusBorderThickness) {
                        cellFocusBorderThickness = new Thickness(value.Left * 2, value.Top * 2, value.Right * 2, value.Bottom * 2);
                        RaisePropertyChanged(nameof(CellFocusBorderThickness));
                    }
                }
            }
        }
    }
}
