using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Common;
using Dornebex.Noah.Portable.Controls.Researches.ResearchPlants;
using Dornebex.Noah.Portable.NoahWebService;
using static Dornebex.Noah.Portable.NoahWebService.CompanyConfiguration;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Behavior;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// 表型鑑定表視圖模型
    /// </summary>
    public partial class CharacterizationDialogViewModel : BaseModel, DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, IWeakEventListener
    {
        private static double gridScale = 1d;

        [ThreadStatic]
        private static bool ItemsReturnNull = false;

        private void AppendCustomColumns_characterizationGroupIcons(CharacterizationCustomColumnSectionItem columnDefinition)
        {
            Guid id = Guid.NewGuid();
            CharacterizationDialogCustomColumn column = new CharacterizationDialogCustomColumn()
            {
                Id                         = id,
                GridHeaderTitle            = columnDefinition.GridHeaderTitle,
                HeaderTitle                = string.IsNullOrEmpty(columnDefinition.HeaderTitle) ? columnDefinition.GridHeaderTitle : columnDefinition.HeaderTitle,
                HeaderHorizontalTemplateName   = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate",
                HeaderHorizontalStyleName  = "CharacterizationDialogCustomColumnHeaderHorizontalStyle",
                HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate",
                HeaderVerticalStyleName    = "CharacterizationDialogCustomColumnHeaderVerticalStyle",
                CellTemplateName               = "CharacterizationDialogCustomColumnCharacterizationGroupIconsCellTemplate",
                InsertAfter                = Guid.Empty,
                Hidden                     = columnDefinition.StartHidden,

                CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.CharacterizationGroupIcons,
                Data = null
            };
            if(CustomColumns == null)
            {
                CustomColumns = new List<CharacterizationDialogCustomColumn>();
            }
            // The column is added to the list first so that each concept's CustomColumnDataContext
            // below gets one slot for it. This keeps slot positions lined up with the column
            // order.
            CustomColumns.Add(column); //把this.CustomColumns屬性往上拉是怕有人把CustomColumns給清空
            foreach (var concept in Concepts)
            {
                if (concept.CustomColumnDataContext == null)
                {
                    concept.CustomColumnDataContext = new List<object>();
                }
                // This column type keeps no per-row data, but a null slot is still added so later
                // columns keep their index.
                concept.CustomColumnDataContext.Add(null);
            }
        }

        private void AppendCustomColumns_multipleClientSelection(CharacterizationCustomColumnSectionItem columnDefinition)
        {
            Guid id = Guid.NewGuid();
            CharacterizationDialogCustomColumn column = new CharacterizationDialogCustomColumn()
            {
                Id                         = id,
                GridHeaderTitle            = columnDefinition.GridHeaderTitle,
                HeaderTitle                = string.IsNullOrEmpty(columnDefinition.HeaderTitle) ? columnDefinition.GridHeaderTitle : columnDefinition.HeaderTitle,
                HeaderHorizontalTemplateName   = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate",
                HeaderHorizontalStyleName  = "CharacterizationDialogCustomColumnHeaderHorizontalStyle",
                HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate",
                HeaderVerticalStyleName    = "CharacterizationDialogCustomColumnHeaderVerticalStyle",
                CellTemplateName               = "CharacterizationDialogCustomColumnMultipleClientsSelectorCellTemplate",
                InsertAfter                = Guid.Empty,
                Hidden                     = columnDefinition.StartHidden,

                CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.MultipleClientsSelector,
                Data = new CharacterizationDialogCustomColumnMultipleClientsSelector() { Name = columnDefinition.Name }
            };
            if(CustomColumns == null)
            {
                CustomColumns = new List<CharacterizationDialogCustomColumn>();
            }
            CustomColumns.Add(column); //把this.CustomColumns屬性往上拉是怕有人把CustomColumns給清空
            foreach (var concept in Concepts)
            {
                if (concept.CustomColumnDataContext == null)
                {
                    concept.CustomColumnDataContext = new List<object>();
                }
                var accession = concept.Accession;
                if (accession != null)
                {
                    var clients = new DataDefinitionCustomColumnMultipleClientsSelector() { CustomColumn = column };
                    // The client selector state for each row comes from the group's ExtraXml. Rows
                    // with no accession get a null slot, so every concept still gets exactly one
                    // entry for this column.
                    clients.Load(concept.CharacterizationGroup.ExtraXml);
                    concept.CustomColumnDataContext.Add(clients);
                }
                else
                {
                    concept.CustomColumnDataContext.Add(null);
                }
            }
        }

        public void Dispose()
        {
            if (autoSaveTimer != null)
            {
                autoSaveTimer.Dispose();
                autoSaveTimer = null;
            }
            if (Items != null)
            {
                // References are dropped rather than cleared, except Columns, which is emptied
                // first so the grid sees the columns removed.
                Items = null;
            }
            if (FilteredItems != null)
            {
                FilteredItems = null;
            }
            if (Columns != null)
            {
                Columns.Clear();
                Columns = null;
            }
            if (Concepts != null)
            {
                Concepts = null;
            }

            DisposeVoiceControl();
            Window = null;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                if (sender is CharacterizationItem)
                {
                    Item_PropertyChanged(sender, e as PropertyChangedEventArgs);
                }
                // Custom column data contexts copy their changed flag to their row, so edits in
                // custom columns mark the row as changed.
                ICharacterizationDialogCustomDataContextIsChanged icustom = sender as ICharacterizationDialogCustomDataContextIsChanged;
                if (icustom != null)
                {
                    icustom.Row.IsChanged = icustom.IsChanged;
                }
                return true;
            }
            return false;
        }

        public static readonly DependencyProperty ColumnDataIntProperty = DependencyProperty.Register("ColumnDataInt", typeof(int?), typeof(DataGridColumn), new UIPropertyMetadata(null));


        internal static DateTime ParseDate(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                DateTime result;
                // The format is dd/MM/yyyy read as UTC. An empty value or one that cannot be
                // parsed gives DateTime.MinValue.
                if (DateTime.TryParseExact(value, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal, out result))
                {
                    return result;
                }
            }
            return DateTime.MinValue;
        }

#if GATEWAY_WORKS
        // Out of the build: nothing calls it, and it needs the gateway's works (Post_WorkListAsync,
        // Post_NewCharacterizationOffilineWorkAsync, Work, QueryResultValue, WorkCategory),
        // CareMode.Work, IdSpaceProperty, WorkIdReservedEnum, LocalizedText, MessageBoxButtonNoah and
        // the progress's IdCancelSignal, which exist nowhere. The "work offline" job is
        // CreateWorkOfflineCommand (offlineConcent).
        private void AutosaveAsOfflineToUploadLater(object o)
        {
            if (Global.Company == null)
            {
                return;
            }
            string offlineName;
            // The default name is the saved offline name, or the object code plus the login,
            // followed by the current time. Cancelling the box does nothing.
            if (NoahInputBox.Show(out offlineName, "Name for the offline work", (!string.IsNullOrEmpty(NameForOfflineWork) ? NameForOfflineWork : $"{objectCode} - {Global.User.Login}") + " - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), validate: null, multiline: false, wide: true, password: false, owner: Window, visibility: Visibility.Collapsed) == NoahInputBox.TypeButton.Ok)
            {
                long idWork = -1;
                IsLoading = true;
                Global.Log("Offline 1");
                Guid idCancelSignal = Guid.NewGuid();
                ProgressDialogViewModel progress = new ProgressDialogViewModel()
                {
                    IsIndeterminate = false,
                    Maximum = 5,
                    Value = 0,
                    CancelSignal = idCancelSignal
                };
                var progressDialog = ProgressDialog.Create(progress, Window);
                Task task = Task.Run(async () =>
                {
                    // Step 01: 標記鎖定，並且以事務的方式，交出 idSpace
                    progress.Text = string.Format(LocalizedText.Get("CharacterizationDialog.Progress.Filter"), 1, 5);
                    progress.Value = 1;
                    try
                    {
                        Dictionary<string, string> filter = new Dictionary<string, string>();
                        filter.Add("IdUser", Global.User.Id.ToString()); // default filter by the user itself
                        filter.Add("ObjectCode", objectCode);
                        
                        QueryResultValue<NoahWebService.Work> works = await service.Post_WorkListAsync(Global.Cultural, filter, (int)WorkCategory.CharacterizationOffline, null, 1, 10);
                        // A missing result, a zero page size or a null item list counts as a
                        // failed call; the throw goes to the catch below, which warns and lets the
                        // flow continue to step 2 with idWork still -1.
                        if (works == null || works.PageSize == 0 || works.Items == null)
                        {
                            throw new InvalidOperationException(LocalizedText.Get("CharacterizationDialog.Message.WebServiceOperationFailed"));
                        }

                        // filter again because that the server may return more than the filter
                        NoahWebService.Work[] selectedWorks = works.Items.Where(w => w.ObjectCode == objectCode).ToArray();
                        if (selectedWorks.Length > 0)
                        {
                            CareMode.Work work = CareMode.Work.Load(selectedWorks[0], service);
                            if (work != null)
                            {
                                // Zero marks that an existing offline work for this object code
                                // was found, so step 2 reuses the reserved id space instead of
                                // creating a new work; -1 means a new work must be created.
                                idWork = 0; // using old work
                                try
                                {
                                foreach (var concept in Concepts)
                                {
                                    // Both lookups need the concept's accession: with no accession
                                    // the predicate is false for every row, row stays null, and
                                    // the row.Data access just below throws into the step catch.
                                    CharacterizationItem row = Items.FirstOrDefault(x => x.Concept != null && concept.Accession != null && x.Concept.Accession.Id == concept.Accession.Id);

                                    var cell = row.Data.FirstOrDefault(x => x.DataDefinition.Type == DataType.LongText);
                                    if (cell != null && cell.CurrentValue != null && !string.IsNullOrEmpty(cell.CurrentValue.ToString()))
                                    {
                                        concept["Notes"] = cell.CurrentValue.ToString();
                                        if (work.Submit(concept))
                                        {
                                            concept.Import(service);
                                        }
                                    }
                                }
                                }
                                finally
                                {
                                    work.Release();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.Log(ex);
                        MessageBox.Show(string.Format(LocalizedText.Get("CharacterizationDialog.Message.RetrieveServerItemFailed"), ex.Message), LocalizedText.Get("Common.MessageBox.Title.SomethingWrong"), MessageBoxButtonNoah.OK, MessageBoxImage.Warning);
                    }
                    
                    // Step 02: 建立
                    progress.Text = string.Format(LocalizedText.Get("CharacterizationDialog.Progress.Create"), 2, 5);
                    // Switching to indeterminate here signals that creation can no longer be
                    // cancelled, because the server-side work is being made.
                    progress.IsIndeterminate = true;                    // indicates that this step should not be cancelable
                    progress.Value = 2;

                    long idSpace;
                    try
                    {
                        if (idWork == -1)
                        {
                            var work = await service.Post_NewCharacterizationOffilineWorkAsync(Global.Cultural, objectCode);
                            idWork = work.Id;
                            // Three ids are reserved from the new work's space; idSpace then
                            // starts at the returned value and grows by one per concept in step 3.
                            idSpace = await IdSpaceProperty.getNextAsync(work.Id, 3); // reserve 3 for server id
                        }
                        else
                        {
                            // When an existing work is reused, numbering continues from the
                            // locally stored characterization id space value.
                            idSpace = new IdSpaceProperty().Load(WorkIdReservedEnum.Characterization).CurrentValue;
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.Log(ex);
                        MessageBox.Show(string.Format(LocalizedText.Get("CharacterizationDialog.Message.CreateOfflineWorkFailed"), ex.Message), LocalizedText.Get("Common.MessageBox.Title.SomethingWrong"), MessageBoxButtonNoah.OK, MessageBoxImage.Stop);
                        // Setting the cancel signal before calling progress_Cancel lets the cancel
                        // handler match this run, so the dialog closes and the flow stops.
                        progress.IdCancelSignal = idCancelSignal;
                        progress_Cancel(progress, null);
                        IsLoading = false;
                        return;
                    }

                    // Step 03: 對於每一個表型檔案，完成替換，逐一儲存
                    progress.Text = string.Format(LocalizedText.Get("CharacterizationDialog.Progress.Create"), 3, 5);
                    IsLoading = true;
                    Global.Log("Offline 12");

                    // Step 3 runs only while a cancel signal is set on the progress model; a
                    // cleared signal skips saving but still releases the work below.
                    if (progress.IdCancelSignal != null)
                    {
                        foreach (var concept in Concepts)
                        {
                            // Each concept is paired with its grid row by accession id; a concept
                            // with no accession leaves row null, and row.Data then throws into the
                            // catch that shows the save error and stops the run.
                            CharacterizationItem row = Items.FirstOrDefault(x => x.Concept != null && concept.Accession != null && x.Concept.Accession.Id == concept.Accession.Id);

                            // Each concept gets its own id from the reserved space, written to
                            // both the group and the IdCa field, and the counter moves on before
                            // its cells are saved. For example, starting at 100 with three
                            // concepts gives 100, 101 and 102.
                            concept.CharacterizationGroup.IdSpace = idSpace;
                            concept["IdCa"] = idSpace;

                            if (concept.Accession != null)
                            {
                                progress.Text = string.Format(LocalizedText.Get("CharacterizationDialog.Progress.Save"), 3, 5, concept.Accession.DisplayName);
                            }

                            idSpace++;
                            try
                            {
                                foreach (var cell in row.Data)
                                {
                                    if (cell != null)
                                    {
                                        var data = cell.CurrentValue;
                                        // Empty cells are skipped, so no value record is created
                                        // for them.
                                        if (data == null)
                                        {
                                            continue;
                                        }
                                        Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue cdv = concept.GetOrAdd(cell.DataDefinition);
                                        switch (cell.DataDefinition.Type)
                                        {
                                            case DataType.Enum:
                                                {
                                                    long enumValue = 0L;
                                                    CharacterizationItemDataEnumValues cidev = data as CharacterizationItemDataEnumValues;
                                                    if (cidev != null)
                                                    {
                                                        enumValue = cidev.Enum.Value;
                                                    }
                                                    else
                                                    {
                                                        enumValue = (long)Convert.ChangeType(data, typeof(long));
                                                    }

                                                    // Zero is not stored as an enum choice, so a cell
                                                    // whose value converts to 0 leaves the record unset.
                                                    if (enumValue != 0L) // not allow 0
                                                    {
                                                        cdv.Is(enumValue);
                                                    }

                                                    break;
                                                }
                                            case DataType.MultiEnum:
                                                {
                                                    int mask = (data as CharacterizationItemDataEnumValues) != null ? (int)((CharacterizationItemDataEnumValues)data).Enum.Value : 0;
                                                    // The value is read as a ", "-joined list of display
                                                    // names. Each name that matches an enum entry ORs
                                                    // its value into the bit mask, so "Red, Tall" with
                                                    // values 1 and 4 gives 5. Names that match nothing
                                                    // add no bits.
                                                    string text = (((data as CharacterizationItemDataEnumValues) != null) ? string.Empty : data.ToString());
                                                    string[] names = text.Split(new string[] { ", " }, StringSplitOptions.None);

                                                    foreach (DataEnumValue dataEnumValue in cell.DataDefinition.EnumValues)
                                                    {
                                                        for (int i = 0; i < names.Length; i++)
                                                        {
                                                            if (names[i] == dataEnumValue.DisplayName)
                                                            {
                                                                mask |= (int)dataEnumValue.Value;
                                                            }
                                                        }
                                                    }
                                                    cdv.Is(mask);
                                                    break;
                                                }
                                            case DataType.Integer:
                                                {
                                                    long value = (long)Convert.ChangeType(data, typeof(long));
                                                    cdv.Is(value);
                                                    break;
                                                }
                                            case DataType.Decimal:
                                                {
                                                    decimal value = (decimal)Convert.ChangeType(data, typeof(decimal));
                                                    cdv.Is(value);
                                                    break;
                                                }
                                            case DataType.ShortText:
                                                {
                                                    cdv.Is(data.ToString());
                                                    break;
                                                }
                                            case DataType.LongText:
                                                {
                                                    cdv.Is(data.ToString());
                                                    break;
                                                }
                                            case DataType.Date:
                                                {
                                                    // Dates are parsed as dd/MM/yyyy; a value that fails
                                                    // to parse is stored as DateTime.MinValue.
                                                    DateTime value = ParseDate(data.ToString());
                                                    cdv.Is(value);
                                                    break;
                                                }
                                            // Time and image cells are not written to the offline
                                            // record.
                                            case DataType.Time:
                                                break;
                                            case DataType.Image:
                                                break;
                                            default:
                                                {
                                                    cdv.Is((string)Convert.ChangeType(data, typeof(string)));
                                                    break;
                                                }
                                        }
                                    }
                                }
                                try
                                {
                                    // The concept is reset to unsubmitted with the default
                                    // originator before saving, so the save runs as a fresh local
                                    // submit.
                                    concept.Submitted = false;
                                    concept.Originator = CharacterizationItem.OriginatorEnum.Default;
                                    if (concept.Submit())
                                    {
                                        // The short sleep between successful saves makes each one
                                        // pause briefly before the next.
                                        System.Threading.Thread.Sleep(1);
                                    }
                                    else
                                    {
                                        Global.Log(LocalizedText.Get("CharacterizationDialog.Message.WildcardFailedToSave"));
                                    }
                                }
                                catch (Exception e)
                                {
                                    Global.Log(e);
                                }
                            }
                            catch (Exception ex)
                            {
                                Global.Log(ex);
                                MessageBox.Show(string.Format(LocalizedText.Get("CharacterizationDialog.Message.WildcardFailedToSaveWhy"), ex.Message), LocalizedText.Get("Common.MessageBox.FailedToSave"), MessageBoxButtonNoah.OK, MessageBoxImage.Exclamation);
                                progress.IdCancelSignal = idCancelSignal;
                                progress_Cancel(progress, null);
                                IsLoading = false;
                                // inner loop catch and break
                                return;
                            }
                        }
                    }
                Global.Log("Offline 13");

                    try
                    {
                        // The work is loaded again by id and released at the end, both for a new
                        // work and for a reused one. A release failure is only logged.
                        CareMode.Work currentWork = CareMode.Work.Load(idWork, service);
                        if (currentWork != null)
                        {
                            currentWork.Release();
                        }
                    }
                    catch (Exception e)
                    {
                        Global.Log(e);
                    }
                }).ContinueWith
                (
                async previousTask =>
                {
                    await previousTask;
                }
                ).ContinueWith
                (
                    // Step 04: 關閉等待框
                previousTask =>
                {
                    progressDialog.Stop();
                    IsLoading = false;
                }
                );

                // These two lines run at once, while the task may still be running; the task sets
                // IsLoading itself during step 3.
                Global.Log("Offline 14");
                IsLoading = false;
            }
        }
#endif

        /// <summary>
        /// 切換當前項目
        /// </summary>
        /// <param name="o"></param>
        private void GoToNextAccession(object o)
        {
            // With plant rows, moving compares the plant's accession id; otherwise it compares the
            // concept's accession id. Either way one move skips every following row of the same
            // group.
            if(CurrentItem?.Concept?.ResearchPlantItem != null)
            {
                var plant = CurrentItem?.Concept?.ResearchPlantItem;

                if ((string)o == "Next") // to next plant
                {
                    int nextItemIndex = CurrentItemIndex + 1;
                    for (int i = nextItemIndex; i < Items?.Count; i++)
                    {
                        var iCurrentPlant = Items[i].Concept?.ResearchPlantItem?.Plant?.IdAccession;
                        var iPlant = plant?.Plant?.IdAccession;
                        if (iCurrentPlant != iPlant)
                        {
                            CurrentItem = Items[i];
                            DoScrollToSelected?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                    }
                }
                else if ((string)o == "Previous") // to previous plant
                {
                    for (int i = CurrentItemIndex - 1; i >= 0; i--)
                    {
                        var iCurrentPlant = Items[i].Concept?.ResearchPlantItem?.Plant?.IdAccession;
                        var iPlant = plant?.Plant?.IdAccession;
                        if (iCurrentPlant != iPlant)
                        {
                            // For Previous the search first finds the last row of the earlier
                            // group, then walks back to that group's first row, so the selection
                            // always lands where that group starts.
                            CurrentItem = Items[i];
                            // start of plant
                            plant = Items[i].Concept?.ResearchPlantItem;
                            for (int j = i - 1; j >= 0; j--)
                            {
                                var jCurrentPlant = Items[j].Concept?.ResearchPlantItem?.Plant?.IdAccession;
                                var jPlant = plant?.Plant?.IdAccession;
                                if (jCurrentPlant == jPlant)
                                {
                                    CurrentItem = Items[j];
                                }
                            }
                            DoScrollToSelected?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                    }
                }
            }
            else
            {
                if ((string)o == "Next")
                {
                    int nextItemIndex = CurrentItemIndex + 1;
                    for (int i = nextItemIndex; i < Items?.Count; i++)
                    {
                        var item = Items[i];

                        var idAccession = item.Concept?.Accession?.Id;
                        if (idAccession != CurrentItem.Concept?.Accession?.Id)
                        {
                            CurrentItem = Items[i];
                            DoScrollToSelected?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                    }
                }
                else if ((string)o == "Previous")
                {
                    Guid? CurrentAccessionId = CurrentItem.Concept?.Accession?.Id;
                    for (int i = CurrentItemIndex - 1; i >= 0; i--)
                    {
                        var item = Items[i];

                        var idAccession = item.Concept?.Accession?.Id;
                        if (idAccession != CurrentItem.Concept?.Accession?.Id)
                        {
                            CurrentItem = Items[i];
                            // find start and select
                            CurrentAccessionId = Items[i].Concept?.Accession?.Id;
                            for (int j = i - 1; j >= 0; j--)
                            {
                                if (Items[j].Concept?.Accession?.Id == CurrentAccessionId)
                                {
                                    CurrentItem = Items[j];
                                }
                            }
                            DoScrollToSelected?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                    }
                }
            }
        }

        private bool DataDefinitionIdHasBeenSelected(Guid x)
        {
            return dataDefinitions.Any(y => y.Id == x);
        }

        private DataDefinition DataDefinitionIdHasDefinition(Guid x)
        {
            return dataDefinitions.FirstOrDefault(y => y.Id == x);
        }

        private bool ItemIdHasBeenDefined(Guid x)
        {
            return Items.Any(y => y.Id == x);
        }

        private void Arrow_Click()
        {
            if (CharacterizatorSaveGoesToFastScrollView)
            {
                ChangeMode("ShowAsDataGridFastScroll");
            }
        }

        #region Filter Pageable

        private void ApplyFilterParental(object o)
        {
            // Each menu item toggles its filter: the first click filters on the current item's
            // parent accession, and the next click clears it. If the current item has no pedigree,
            // a null value leaves the filter cleared.
            if (string.Compare(o as string, "Female", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                FilterParentalFemaleSet = FilterParentalFemaleSet == null ? CurrentItem.Concept.Accession?.PedigreeInfo?.IdAccessionFemale : null;
                FilterList();
            }
            else if (string.Compare(o as string, "Male", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                FilterParentalMaleSet = FilterParentalMaleSet == null ? CurrentItem.Concept.Accession?.PedigreeInfo?.IdAccessionMale : null;
                FilterList();
            }
        }

        private void SelectNext(object o)
        {
            string label = o as string;
            int newCurrentItemIndex = CurrentItemIndex;
            // With no selection, "<" jumps to the first row and ">" to the last; the clamps below
            // keep the index within 0 to Count-1, or -1 when the list is empty.
            if (CurrentItemIndex == -1)
            {
                switch (label)
                {
                    case "<":
                        newCurrentItemIndex = (Items.Count <= 0 ? -1 : 0);
                        break;
                    case ">":
                        newCurrentItemIndex = (Items?.Count ?? 0) - 1;
                        break;
                }
            }
            else
            {
                switch (label)
                {
                    case "<":
                        {
                            newCurrentItemIndex--;
                        } 
                        break;
                    case ">":
                        {
                            newCurrentItemIndex++;
                        }
                        break;
                }
            }
            if (newCurrentItemIndex < 0)
            {
                newCurrentItemIndex = 0;
            }
            if (newCurrentItemIndex >= (Items?.Count ?? 0))
            {
                newCurrentItemIndex = (Items?.Count ?? 0) - 1;
            }
            CurrentItemIndex = newCurrentItemIndex;
        }
        #endregion

        internal static bool RowMatchesFilter(object row, int column, FilterEditorViewModel.FilterConfiguration filter)
        {
            CharacterizationItem item = row as CharacterizationItem;
            if (item == null)
            {
                return false;
            }

            // The column index must be valid for item.Data. Enum cells are compared by their
            // numeric value, and multi-enum text is turned into a flag sum so it can be matched
            // bitwise.
            CharacterizationItemData cell = item.Data[column];
            object value = cell.CurrentValue;
            if (cell.DataDefinition.Type == DataType.Enum)
            {
                CharacterizationItemDataEnumValues enumValue = value as CharacterizationItemDataEnumValues;
                if (enumValue != null)
                {
                    value = enumValue.Enum.Value;
                }
            }
            else if (cell.DataDefinition.Type == DataType.MultiEnum)
            {
                string text = value as string;
                if (text != null)
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        string[] parts = text.Split(',').Select(x => x.Trim()).ToArray();
                        long flags = cell.DataDefinition.EnumValues
                            .Where(x => parts.Any(y => y == x.DisplayName))
                            .Sum(x => x.Value);
                        // If no display names match, the original text stays as the value, so only
                        // the null/empty filter entry can match it.
                        if (flags > 0L)
                        {
                            value = flags;
                        }
                    }
                    else
                    {
                        // Empty multi-enum text becomes 0. A null filter entry then will not match
                        // it, because 0 is neither null nor an empty string.
                        value = 0;
                    }
                }
            }

            // A row is kept as soon as any single filter entry matches it. A null entry matches
            // empty values, a date range checks DateTime values, and multi-enum entries match when
            // they share at least one flag.
            foreach (FilterEditorViewModel.Item filterItem in filter.Items)
            {
                if (filterItem.Value == null)
                {
                    string textValue = value as string;
                    // A null filter entry stands for "no value". It matches both null and empty
                    // strings.
                    if (value == null || (textValue != null && textValue.Length == 0))
                    {
                        return true;
                    }
                }
                else
                {
                    FilterEditorViewModel.DateRange range = filterItem.Value as FilterEditorViewModel.DateRange;
                    if (range != null && value is DateTime)
                    {
                        if (range.IsInside((DateTime)value))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        IComparable comparable = filterItem.Value as IComparable;
                        if (comparable != null && value != null)
                        {
                            if (filter.DataDefinition.Type == DataType.MultiEnum)
                            {
                                long filterFlags = Convert.ToInt64(filterItem.Value);
                                long valueFlags = value is string ? 0L : Convert.ToInt64(value);
                                if ((filterFlags & valueFlags) != 0L)
                                {
                                    return true;
                                }
                            }
                            else if (comparable.CompareTo(value) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class CharacterizationItemDataHistory : BaseModel
        {
            private object currentValue;

            [JsonProperty]
            [JsonConverter(typeof(CurrentValueObjectSerializer))]
            public object CurrentValue
            {
                get { return currentValue; }
                set
                {
                    if (currentValue != value)
                    {
                        RaisePropertyChanging("CurrentValue");
                        currentValue = value;
                        RaisePropertyChanged("CurrentValue");
                    }
                }
            }
            [JsonProperty]
            public Guid Id { get; set; }
            [JsonProperty]
            public CharacterizationDataValueMode Mode { get; set; }
            [JsonProperty]
            public DateTime Date { get; set; }
            [JsonProperty]
            public bool? IsSegregate { get; set; }
            [JsonProperty]
            public string AdditionalNote { get; set; }
            [JsonProperty]
            public Guid? IdUser { get; set; }
            [JsonProperty]
            public DateTime? UserUpdatedAt { get; set; }
            [JsonProperty]
            public Guid? IdDataValue { get; set; }

            /// <summary>
            /// These thread-static scratch objects are reused on each call to turn a history record
            /// into a display value. That makes Load non-reentrant on one thread, but calls on
            /// different threads do not share them.
            /// </summary>
            [ThreadStatic]
            private static CharacterizationItemData itemData;
            [ThreadStatic]
            private static CharacterizationDataValue cdv;

            public static CharacterizationItemDataHistory Load(DataDefinition dataDefinition, CharacterizationDataValueHistory history)
            {
                if (itemData == null)
                {
                    itemData = new CharacterizationItemData();
                }
                if (cdv == null)
                {
                    cdv = new CharacterizationDataValue();
                }
                cdv.LoadFrom(history);
                // EnumValues is cleared before the definition is swapped in, so enum lookups left
                // over from an earlier call are not reused.
                itemData.EnumValues = null;
                itemData.DataDefinition = dataDefinition;
                itemData.ReloadData(cdv, false);
                var dialogHistory = new CharacterizationItemDataHistory()
                { 
                    CurrentValue = itemData.CurrentValue,
                    IdDataValue = history.IdDataValue, 
                    Id = history.Id, 
                    Mode = history.Mode, 
                    Date = history.Date, 
                    IsSegregate = history.IsSegregate, 
                    AdditionalNote = history.AdditionalNote, 
                    IdUser = history.IdUser, 
                    UserUpdatedAt = history.UserUpdatedAt 
                };
                return dialogHistory;
            }

            public static IEnumerable<CharacterizationItemDataHistory> Load(DataDefinition dataDefinition, CharacterizationDataValueHistory[] history)
            {
                if (history == null || history.Length == 0)
                {
                    // Both a null and an empty history give an empty sequence. The results are
                    // produced lazily, so the scratch objects are only used while the sequence is
                    // being enumerated.
                    yield break;
                }
                foreach (var historyItem in history)
                {
                    yield return Load(dataDefinition, historyItem);
                }
            }

            internal CharacterizationItemData ConvertToCharacterizationItemData(CharacterizationItemData cell)
            {
                // Template, validation and enum settings are copied from the live cell, and the
                // value fields come from this history entry. History is left null, so the copy
                // carries no history chain of its own.
                var itemData = new CharacterizationItemData() 
                {
                    DataDefinition = cell.DataDefinition,
                    Row = cell.Row,
                    Template = cell.Template,
                    EnumValues = cell.EnumValues,
                    ValidateValue = cell.ValidateValue,
                    CurrentValue = CurrentValue,
                    Mode = this.Mode,
                    ValueDate = this.Date,
                    IsSegregate = this.IsSegregate,
                    AdditionalNotes = this.AdditionalNote,
                    History = null
                };
                itemData.FixViewModel(cell.Row, cell.DataDefinition, false);
                return itemData;
            }
        }

        public partial class CurrentValueObjectSerializer : JsonConverter
        {
            public CurrentValueObjectSerializer() { }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // A null value, or one that GetJObject cannot convert, writes no token for the
                // property.
                if (value != null)
                {
                    var jObject = GetJObject(value);
                    if (jObject != null)
                    {
                        writer.WriteToken(jObject.CreateReader());
                    }
                }
            }
        }
    }
}
