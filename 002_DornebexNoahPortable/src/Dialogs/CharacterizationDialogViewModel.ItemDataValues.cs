/*
 * Turns one editable characterization cell into a record for saving and, on commit, makes its
 * current value, mode, segregation flag and notes the new baseline. On commit it also clears
 * pending flags on attached files, keeps a count of filled values, stamps the value date and, in
 * offline work, adds a history entry. GetCurrentValueParsed converts the stored value into a typed
 * value chosen by the data definition's type. MoveNext moves focus to the next editable cell, to
 * the right in horizontal input mode or downward in vertical mode, and finds grid columns through
 * the index stored on each column. LoadFrom copies edit state from another item, and three
 * factories return validators that give an error text or null for valid input.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Behavior;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;

namespace Dornebex.Noah.Portable.Dialogs
{
    public partial class CharacterizationDialogViewModel : BaseModel, DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, IWeakEventListener
    {
        public partial class CharacterizationItemData : BaseModel
        {
            /// <summary>
            /// Ajoute les values dans les paramètres ou bien la commit vers les valeurs courantes et valeur précédente
            /// </summary>
            /// <param name="values"></param>
            /// <param name="commit"></param>
            internal void GetValue(List<CharacterizationDataValue> values, bool commit, long? idOfflineWork, DateTime commitDate)
            {
                // A non-editable item adds no record and commits nothing, so its Old* baseline and
                // CountData stay as they were.
                if (!IsEditable)
                {
                    return;
                }
                // A null list means commit only: the baseline is updated below but no record is
                // collected.
                if (values != null)
                {
                    // Every call builds a new record with an empty Id and IsNew set. The group id
                    // falls back to Guid.Empty when the item has no row. CountData is copied here,
                    // before the commit block below adjusts it.
                    CharacterizationDataValue dataValue = new CharacterizationDataValue()
                    {
                        Id = Guid.Empty,
                        IsNew = true,
                        IdCharacterizationGroup = this.Row?.Concept.CharacterizationGroup.Id ?? Guid.Empty,
                        IdDataDefinition = DataDefinition.Id,
                        IsSegregate = this.IsSegregate,
                        UpdatedAt = commitDate,
                        Mode = Mode,
                        CountData = CountData,
                        AdditionalNote = AdditionalNotes,
                    };

                    // only the current value is to be saved on the server
                    if (CurrentValue != null)
                    {
                        // Most types send their ToString text. Enum sends the numeric value of the
                        // chosen option. Audio and Photo send the result of Clone rather than the
                        // item's own object. Any other type leaves both UIValue and DataFileValue
                        // unset.
                        switch (DataDefinition.Type)
                        {
                            case DataType.Bit: dataValue.UIValue = CurrentValue.ToString(); break;
                            case DataType.Decimal: dataValue.UIValue = CurrentValue.ToString(); break;
                            // The as-cast result is dereferenced directly, so the current value
                            // must be a CharacterizationItemDataEnumValues for this type.
                            case DataType.Enum: dataValue.UIValue = (CurrentValue as CharacterizationItemDataEnumValues).Enum.Value.ToString(); break;
                            case DataType.MultiEnum: dataValue.UIValue = CurrentValue.ToString(); break;
                            case DataType.Int: dataValue.UIValue = CurrentValue.ToString(); break;
                            case DataType.String: dataValue.UIValue = CurrentValue.ToString(); break;
                            case DataType.Audio: dataValue.DataFileValue = (CurrentValue as DataFileValue)?.Clone() as DataFileValue; break;
                            case DataType.Photo: dataValue.DataFileValue = (CurrentValue as DataFileValue)?.Clone() as DataFileValue; break;
                            // A DateTime becomes invariant year-month-day text with 4, 2 and 2
                            // digits. A value that is already a string is passed through
                            // unchanged.
                            case DataType.Date: dataValue.UIValue = (CurrentValue as DateTime?)?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? (CurrentValue as string); break;

                            default: break;
                        }
                    }

                    // Only photo items also send history, and only history whose files still have
                    // something pending.
                    switch (DataDefinition.Type)
                    {
                        case DataType.Photo:
                            if (History?.Length > 0)
                            {
                                // Keeps history entries that hold a file value with at least one
                                // nested file that is new, changed or marked for deletion, and
                                // sends clones of the whole file value for each.
                                var allOlderHistoricalDataFileValues = History
                                    .Where(x => x.CurrentValue is DataFileValue)
                                    .Select(x => x.CurrentValue as DataFileValue)
                                    .Where(x => x.EnumerateDataFileValues(null).Any(y => y.IsNew || y.IsChanged || y.Metadata.IsToDelete))
                                    .Select(x => x.Clone() as DataFileValue)
                                    .ToList()
                                    ;

                                // When nothing qualifies, the property is left unset rather than
                                // set to an empty list.
                                if (allOlderHistoricalDataFileValues?.Count > 0)
                                {
                                    dataValue.DataFileValueHistoric = allOlderHistoricalDataFileValues;
                                }
                            }
                            break;
                    }

                    // Without an offline work id, the record's data value id is set from the data
                    // definition. In offline work it keeps the empty Id set above.
                    if (idOfflineWork == null)
                    {
                        dataValue.SetIdDataValue(DataDefinition);
                    }
                    // The record is added before the commit block runs, so it reflects the state
                    // before commit.
                    values.Add(dataValue);
                }

                if (commit)
                {
                    // Read before the Old* fields are overwritten below, so it describes the edit
                    // being committed. It decides both the value date and the history entry.
                    var oldIsChaned = IsChanged != 0;

                    // Pending flags on every attached file value are cleared through
                    // CommitDataFileValue before the counts are adjusted.
                    foreach (var dataFileValue in EnumerateAllDataFileValues(true))
                    {
                        CommitDataFileValue(dataFileValue);
                    }
                    // For strings, null and empty both count as no data. For example, "" to "abc"
                    // adds 1, "abc" to "" subtracts 1, and "abc" to "xyz" leaves the count alone.
                    // Other types count only transitions to or from null. A null count is treated
                    // as 0.
                    if (CurrentValue is string)
                    {
                        if (string.IsNullOrEmpty(OldValue as string) && (false == string.IsNullOrEmpty(CurrentValue as string)))
                        {
                            CountData = CountData.GetValueOrDefault() + 1;
                        }
                        if ((false == string.IsNullOrEmpty(OldValue as string)) && string.IsNullOrEmpty(CurrentValue as string))
                        {
                            CountData = CountData.GetValueOrDefault() - 1;
                        }
                    }
                    else
                    {
                        if (OldValue == null && CurrentValue != null)
                        {
                            CountData = CountData.GetValueOrDefault() + 1;
                        }
                        if (OldValue != null && CurrentValue == null)
                        {
                            CountData = CountData.GetValueOrDefault() - 1;
                        }
                    }

                    // The value date moves only when something actually changed.
                    if (oldIsChaned)
                    {
                        ValueDate = commitDate;
                    }

                    // In offline work, with a history array present (even an empty one), a changed
                    // value is recorded and CountData becomes the history length, replacing the
                    // +1/-1 adjustment above. For example, 2 entries at other dates give 3, while
                    // an entry at the same commit date is replaced and the count stays 2.
                    if (idOfflineWork != null && (History != null) && oldIsChaned)
                    {
                        var item = new CharacterizationItemDataHistory()
                        {
                            Id = Guid.Empty,
                            Mode = Mode,
                            Date = commitDate,
                            IsSegregate = IsSegregate,
                            CurrentValue = CurrentValue,
                            AdditionalNote = AdditionalNotes,
                        };

                        // The user id and a UTC user timestamp are set only when a global user
                        // exists. The entry's Date uses commitDate instead.
                        item.IdUser = Global.User?.Id;
                        item.UserUpdatedAt = Global.User != null ? DateTime.UtcNow : (DateTime?)null;

                        AppendToHistory(item);

                        CountData = History.Length;
                    }
                    // Only an exact zero is stored as null, so "no data" is kept as a missing
                    // count rather than 0.
                    if (CountData == 0)
                    {
                        CountData = null;
                    }

                    // The new baseline: later comparisons of current against Old* values start
                    // from here.
                    OldValue = CurrentValue;
                    OldIsSegregate = IsSegregate;
                    OldMode = Mode;
                    OldAdditionalNotes = AdditionalNotes;

                    // Tells bindings to re-read the changed state now that the baseline has moved.
                    RaisePropertyChanged(nameof(IsChanged));
                }
            }

            /// <summary>
            /// Clears pending state on one file value. Deletion marks are first updated and deleted
            /// entries removed, then every remaining nested entry loses its new and changed flags,
            /// along with new photo-pack items and streams.
            /// </summary>
            private void CommitDataFileValue(DataFileValue dataFileValue)
            {
                dataFileValue.UpdateIsToDelete();
                dataFileValue.RemoveDeleted();

                foreach (var item in dataFileValue.EnumerateDataFileValues(null))
                {
                    item.IsNew = false;
                    item.IsChanged = false;

                    if (item.Metadata.PhotoPack != null)
                    {
                        // Pack items are skipped when absent or empty, but the streams are still
                        // walked.
                        if (item.Metadata.PhotoPack.Items?.Length > 0)
                        {
                            foreach (var itemItem in item.Metadata.PhotoPack.Items.Where(x => x.IsNew))
                            {
                                itemItem.IsNew = false;
                            }
                        }

                        foreach (var stream in item.Metadata.PhotoPack.EnumerateStreams().Where(x => x.IsNew))
                        {
                            stream.IsNew = false;
                        }
                    }
                }
            }


            /// <summary>
            /// Returns bool, decimal, the enum value, the multi-enum sum, long, string,
            /// DataFileValue or DateTime according to the type. It returns null when there is no
            /// value, parsing fails or the type matches no case.
            /// </summary>
            public object GetCurrentValueParsed()
            {
                if (CurrentValue != null)
                {
                    switch (DataDefinition.Type)
                    {
                        case DataType.Bit:
                            // bool.Parse accepts only true or false text (case ignored) and throws
                            // on anything else.
                            return bool.Parse(CurrentValue.ToString());

                        case DataType.Decimal:
                            // Only a string value is parsed, with NumberStyles.Any and the
                            // invariant culture, so "1,234.5" gives 1234.5. A non-string value or
                            // unparsable text ends at null.
                            if (decimal.TryParse(CurrentValue as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var vl1))
                            {
                                return vl1;
                            }
                            break;

                        case DataType.Enum:
                            return (CurrentValue as CharacterizationItemDataEnumValues).Enum.Value;

                        case DataType.MultiEnum:
                            // The value is comma-separated option text with each part trimmed. For
                            // example, "1, 4" with options 1, 2 and 4 sums to 5. A repeated part
                            // counts once because the sum runs over the definition's options, not
                            // over the parts.
                            string[] parts = (CurrentValue as string).Split(',').Select(x => x.Trim()).ToArray();
                            var value = DataDefinition.EnumValues
                                    .Where(x => parts.Where(y => y.Equals(x.Value.ToString()))
                                                .Any())
                                    .Sum(x => x.Value);
                            return value;

                        case DataType.Int:
                            // Same approach as Decimal, but into a long: NumberStyles.Any also
                            // lets in separators and signs, and a string that does not parse gives
                            // null.
                            if (long.TryParse(CurrentValue as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var vl2))
                            {
                                return vl2;
                            }
                            break;

                        case DataType.String:
                            return CurrentValue as string;

                        case DataType.Audio:
                            return CurrentValue as DataFileValue;

                        case DataType.Photo:
                            return CurrentValue as DataFileValue;

                        case DataType.Date:
                            // Only a string in exactly the year-month-day form parses. Any other
                            // value, including a DateTime, ends at null.
                            if (DateTime.TryParseExact(CurrentValue as string,
                                                        "yyyy-MM-dd",
                                                        System.Globalization.CultureInfo.InvariantCulture,
                                                        System.Globalization.DateTimeStyles.None,
                                                        out var vl3))
                            {
                                return vl3;
                            }
                            break;
                    }
                }
                return null;
            }

            /// <summary>
            /// Keeps history sorted newest first with one entry per Date. An existing entry with
            /// the same Date as the new one is dropped, then the new one is added.
            /// </summary>
            private void AppendToHistory(CharacterizationItemDataHistory historyItem)
            {
                if (History == null ||
                    History.Length == 0)
                {
                    History = new CharacterizationItemDataHistory[] { historyItem };
                }
                else
                {
                    History = History
                        .Where(x => x.Date != historyItem.Date)
                        .Union(new CharacterizationItemDataHistory[] { historyItem })
                        .OrderByDescending(x => x.Date)
                        .ToArray();
                }
            }

            /// <summary>
            /// Moves focus after input. It does nothing without a row, in FormExpanded mode, with
            /// input off, or in vertical mode on a form.
            /// </summary>
            public void MoveNext()
            {
                var row = Row;
                if (row == null)
                {
                    return;
                }

                if (row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.FormExpanded)
                {
                    return;
                }

                if (row.DialogViewModel.InputMode == InputModeValue.Off)
                {
                    return;
                }

                if (row.DialogViewModel.InputMode == InputModeValue.Vertical && 
                    (row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.Form ||
                    row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.FormExpanded))
                {
                    return;
                }

                // This item's position in its row, used as the column index in both directions.
                // The row is marked selected before the search.
                int currentColumn = Array.IndexOf(row.Data, this);

                row.IsSelected = true;

                if (row.DialogViewModel.InputMode == InputModeValue.Horizontal)
                {
                    int x;
                    // Scans cells to the right and stops at the first editable one. If the loop
                    // runs out, x ends past the last cell and nothing gets focus.
                    for (x = currentColumn + 1; x <= row.Data.Length; x++)
                    {
                        if (row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.Form ||
                           row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.FormExpanded)
                        {
                            // The loop lets x reach Data.Length, so that position has no cell to
                            // test.
                            if (x < row.Data.Length)
                            {
                                var data = row.Data[x];
                                // On a form, a cell is skipped when read-only, read-access,
                                // calculated by plugin or read-only for the row's concept type.
                                // Static values are skipped only outside ResearchPlant groups.
                                if ((false == (data.DataDefinition.CompanyData.ReadOnly ||
                                        data.DataDefinition.DataGroupAccessMode == RoleDataGroupMode.Read ||
                                        (data.DataDefinition.CompanyData.StaticValue &&
                                        row.Concept.CharacterizationGroup?.Type != CharacterizationGroupType.ResearchPlant) ||
                                        data.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInPortable) == true ||
                                        (row.Concept.Type == CharacterizationConcept.CharacterizationConceptType.TrialVariety &&
                                        data.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialVariety) == true) ||
                                        (row.Concept.Type == CharacterizationConcept.CharacterizationConceptType.TrialFruit &&
                                        data.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialFruit) == true) ||
                                        data.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.CalculatedByPlugin) == true)))
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // In the grid, the scan stops at an index with no tagged column or at
                            // a visible column without a ColumnHeader, and that index then gets
                            // focus if it is inside the row. Hidden columns are passed over.
                            var c = GetDataGridColumnFromDataDefinitionIndex(x);
                            if (c == null)
                            {
                                break;
                            }
                            if (c.Visibility == Visibility.Visible)
                            {
                                if (c.Header is ColumnHeader header)
                                {
                                    // Unlike the form test, static values here are always skipped,
                                    // whatever the group type.
                                    if ((false == (header.DataDefinition.CompanyData.ReadOnly ||
                                            header.DataDefinition.CompanyData.StaticValue ||
                                            header.DataDefinition.DataGroupAccessMode == RoleDataGroupMode.Read ||
                                            header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInPortable) == true ||
                                            (row.Concept.Type == CharacterizationConcept.CharacterizationConceptType.TrialVariety &&
                                            header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialVariety) == true) ||
                                            (row.Concept.Type == CharacterizationConcept.CharacterizationConceptType.TrialFruit &&
                                            header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialFruit) == true) ||
                                            header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.CalculatedByPlugin) == true)))
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Returning here keeps the vertical branch from also running for the same
                    // keystroke.
                    if (x < row.Data.Length)
                    {
                        row.Data[x].IsFocused = true;
                        return;
                    }
                }
                if (row.DialogViewModel.InputMode == InputModeValue.Vertical)
                {
                    if (row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.Form ||
                       row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.FormExpanded)
                    {
                        return;
                    }
                    // Searches rows below for one where the same column is editable, using the
                    // concept type of each candidate row. A hidden column is never tested, so the
                    // loop runs past the end and no row is chosen.
                    int next = row.DialogViewModel.Items.IndexOf(row) + 1;
                    while (next <= row.DialogViewModel.Items.Count)
                    {
                        // The column is looked up again on every pass with the same index. A
                        // missing column or a visible column without a header stops the scan at
                        // the current candidate row.
                        var column = GetDataGridColumnFromDataDefinitionIndex(Array.IndexOf(row.Data, this));
                        if (column == null)
                        {
                            break;
                        }

                        if (column.Visibility == Visibility.Visible)
                        {
                            if (column.Header is ColumnHeader header)
                            {

                                // At next == Count there is no row to test, so the loop steps past
                                // the end and nothing moves.
                                if (next < row.DialogViewModel.Items.Count)
                                {
                                    if ((false == (header.DataDefinition.CompanyData.ReadOnly ||
                                        header.DataDefinition.CompanyData.StaticValue ||
                                        header.DataDefinition.DataGroupAccessMode == RoleDataGroupMode.Read ||
                                        header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInPortable) == true ||
                                        (row.DialogViewModel.Items[next].Concept.Type == CharacterizationConcept.CharacterizationConceptType.TrialVariety &&
                                        header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialVariety) == true) ||
                                        (row.DialogViewModel.Items[next].Concept.Type == CharacterizationConcept.CharacterizationConceptType.TrialFruit &&
                                        header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.ReadOnlyInTrialFruit) == true) ||
                                        header.DataDefinition.CompanyData.Behaviour?.HasFlag(CompanyDataBehaviour.CalculatedByPlugin) == true)))
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        next++;
                    }
                    if (next < row.DialogViewModel.Items.Count)
                    {
                        // Selection switches at once, but focus is set later through the job
                        // schedule with delay 50. The closure uses the final value of next and the
                        // column index found earlier.
                        row.IsSelected = false;
                        row.DialogViewModel.Items[next].IsSelected = true;
                        Global.JobSchedule.AddDispatcher(50, () =>
                        {
                            row.DialogViewModel.Items[next].Data[currentColumn].IsFocused = true;
                        });
                    }
                }
            }

            /// <summary>
            /// Linear search for the first dialog column whose attached ColumnDataIntProperty holds
            /// this index. It returns null when none does or when the value is not an int, and it
            /// needs Row to be set.
            /// </summary>
            private DataGridColumn GetDataGridColumnFromDataDefinitionIndex(int dataDefinitionIndex)
            {
                for (int x = 0; x < Row.DialogViewModel.Columns.Count; x++)
                {
                    var val = Row.DialogViewModel.Columns[x].GetValue(ColumnDataIntProperty) as int?;
                    if (val.HasValue && val.Value == dataDefinitionIndex)
                    {
                        return Row.DialogViewModel.Columns[x];
                    }
                }
                return null;
            }

            /// <summary>
            /// Copies the value, baseline, mode, segregation, related data, changed state, count,
            /// date and notes. The data definition, row and history are not copied.
            /// </summary>
            internal void LoadFrom(CharacterizationItemData source)
            {
                this.CurrentValue = source.CurrentValue;
                this.OldValue = source.OldValue;
                this.Mode = source.Mode;
                this.OldMode = source.OldMode;
                this.IsSegregate = source.IsSegregate;
                this.OldIsSegregate = source.OldIsSegregate;
                this.RelatedData = source.RelatedData;
                this.IsChanged = source.IsChanged;
                this.CountData = source.CountData;
                this.ValueDate = source.ValueDate;
                this.AdditionalNotes = source.AdditionalNotes;
                this.OldAdditionalNotes = source.OldAdditionalNotes;
            }

            /// <summary>
            /// The returned closure reads the data definition each time it runs. Null means valid,
            /// so empty input is accepted.
            /// </summary>
            public Func<string, string> ValidateDecimal()
            {
                return (value) =>
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }
                    else if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var intValue))
                    {
                        // As in the int validator, a missing Validation means no bounds apply.
                        if (dataDefinition.Validation?.Decimal is DataDefinitionValidationDecimal validation)
                        {
                            // Both bounds are inclusive: with a minimum of 0, a value of 0 passes
                            // and -0.1 is too small.
                            if (intValue < validation.Minimum)
                            {
                                return "Value too small, min: " + validation.Minimum;
                            }
                            else if (intValue > validation.Maximum)
                            {
                                return "Value too big, max: " + validation.Maximum;
                            }
                        }
                        return null;
                    }
                    return "Invalid value";
                };
            }
            /// <summary>
            /// Accepts only integer text that fits in a long with the invariant culture, with or
            /// without the group separators that a loaded value shows. Inclusive bounds apply when an
            /// integer rule exists.
            /// </summary>
            public Func<string, string> ValidateInt()
            {
                return (value) =>
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }
                    else if (long.TryParse(value, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var intValue))
                    {
                        // For example, with a minimum of 0 and a maximum of 100, "-5" is too
                        // small, and "1,000" parses as 1000 and is too big.
                        if (dataDefinition.Validation?.Integer is DataDefinitionValidationInteger validation)
                        {
                            if (intValue < validation.Minimum)
                            {
                                return "Value too small, min: " + validation.Minimum;
                            }
                            else if (intValue > validation.Maximum)
                            {
                                return "Value too big, max: " + validation.Maximum;
                            }
                        }
                        return null;
                    }
                    return "Invalid value";
                };
            }
            /// <summary>
            /// Empty input is valid. Text of 4000 characters or more gives "Too long". Shorter text
            /// must match the rule's regex when there is one.
            /// </summary>
            public Func<string, string> ValidateString()
            {
                return (value) =>
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }
                    else if (value.Length < 4000)
                    {
                        if (dataDefinition.Validation?.String?.Regex != null)
                        {
                            // IsMatch succeeds on a match anywhere in the text, so the whole value
                            // is held to the rule only when the pattern is anchored.
                            if (!dataDefinition.Validation.String.Regex.IsMatch(value))
                            {
                                return "Invalid format";
                            }
                        }
                        return null;
                    }
                    else if (!(value.Length < 4000))
                    {
                        return "Too long";
                    }
                    return "Invalid value";
                };
            }
        }
    }
}
