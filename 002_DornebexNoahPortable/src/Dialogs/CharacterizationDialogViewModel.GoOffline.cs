/*
 * Converts the characterization grid into an offline work, and commits edited cell values.
 * offlineConcent runs one fixed sequence: it fills or drops cell histories, notifies custom
 * columns, serializes the grid and creates the offline work. It then stores every audio and photo
 * file under the new work id and re-serializes the items holding files. The progress dialog,
 * idWork and a throttled progress callback are shared across these steps. Any failure leaves
 * idWork at -1. save turns each changed cell into a CharacterizationDataValue, saves its files and
 * the value, and commits a header only when every value was saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Dialogs;

namespace Dornebex.Noah.Portable.Dialogs {
  public partial class CharacterizationDialogViewModel : BaseModel, Dornebex.Noah.Portable.Tools.Behavior.DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, System.Windows.IWeakEventListener {
    /// <summary>
    /// Each step advances the shared progress dialog before the next one starts. Both the explicit
    /// -1 from CreateWorkOffline and any exception leave idWork at -1 and show an error, so a
    /// caller can detect failure by checking idWork.
    /// </summary>
    private async Task offlineConcent() {
      try {
        Global.Log("Offline 2");
        Global.Action(() => progress.Value++);
        if (Global.Company.Configuration.OfflineSyncHistoricValues) {
          // Distinct is required because Dictionary.Add throws on a duplicate key. Each id maps to
          // its position in the arrays sent to the cache. For example, items in groups G1, G1, G2
          // give groupIds [G1, G2], so G2 maps to 1.
          Guid[] groupIds = Items.Select(x => x.Concept.CharacterizationGroup.Id).Distinct().ToArray();
          Guid[] dataDefinitionIds = DataDefinitions.Select(x => x.Id).Distinct().ToArray();
          Dictionary<Guid, int> groupIndexes = new Dictionary<Guid, int>();
          Dictionary<Guid, int> dataDefinitionIndexes = new Dictionary<Guid, int>();
          for (int a = 0; a < groupIds.Length; a++) {
            groupIndexes.Add(groupIds[a], a);
          }
          for (int a = 0; a < dataDefinitionIds.Length; a++) {
            dataDefinitionIndexes.Add(dataDefinitionIds[a], a);
          }
          // The result is read as one row per group and one slot per data definition, in the same
          // order as the two id arrays. Each cell is therefore located through the two index maps
          // below.
          CharacterizationDataValue[][] values = CacheObject.LoadCharacterizationDataValuesMultiple(groupIds, dataDefinitionIds, null, idCancelSignal, false, true);
          CacheObject.GetDataValueMultiple(values, true, true);
          foreach (CharacterizationItem item in Items) {
            CharacterizationDataValue[] groupValues = values[groupIndexes[item.Concept.CharacterizationGroup.Id]];
            // A null row means the cache had nothing for that group, and the histories of that
            // item's cells stay as they were.
            if (groupValues != null) {
              CharacterizationItemData[] itemData = item.Data;
              for (int a = 0; a < itemData.Length; a++) {
                CharacterizationItemData data = itemData[a];
                CharacterizationDataValue value = groupValues[dataDefinitionIndexes[data.DataDefinition.Id]];
                // A missing slot or a null History becomes an empty array, not null. Cells in a
                // cached group therefore always end up with a non-null history.
                if (value?.History != null) {
                  data.History = (CharacterizationItemDataHistory.Load(data.DataDefinition, value.History)).ToArray();
                } else {
                  data.History = new CharacterizationItemDataHistory[0];
                }
              }
            }
          }
        } else {
          // Without historic sync, history is set to null for every non-photo cell. Photo cells
          // keep their history, so those files are still collected and saved below.
          foreach (CharacterizationItem item in Items) {
            CharacterizationItemData[] itemData = item.Data;
            for (int a = 0; a < itemData.Length; a++) {
              CharacterizationItemData data = itemData[a];
              if (data.DataDefinition.Type == DataType.Photo) {
              } else {
                data.History = null;
              }
            }
          }
        }
        // The columns are notified before the first Serialize call. Null entries in the list are
        // skipped.
        if (CustomColumns != null) {
          foreach (CharacterizationDialogCustomColumn column in CustomColumns) {
            if (column != null) {
              column.RaiseOnBeforeGoOffline();
            }
          }
        }
        // updateProgress adds the fraction p to this baseline, but only once UpdateProgressOffset
        // has passed since the last update. For example, baseline 3 and p = 0.4 show 3.4. The
        // lambda at the second Serialize call shares nextProgressUpdate, so the throttling carries
        // across both passes.
        double currentProgressPoint = (double)progress.Value;
        DateTime nextProgressUpdate = DateTime.UtcNow.Add(CharacterizationDialog.UpdateProgressOffset);
        void updateProgress(double p) {
          if (DateTime.UtcNow >= nextProgressUpdate) {
            nextProgressUpdate = DateTime.UtcNow.Add(CharacterizationDialog.UpdateProgressOffset);
            Global.Action( () => progress.Value = (decimal)(currentProgressPoint + p));
          }
        };
        string serializedHeader;
        // This first pass passes true and no index list. Its header and item strings are what
        // CreateWorkOffline stores.
        Dictionary<int, string> serializedItems = Serialize(true, out serializedHeader, null, updateProgress);
        Global.Action(() => progress.Value++);
        Global.Action(() => progress.Title = "Creating offline work...");
        Global.Log("Offline 3");
        // workDataId from this call is the key that SaveOfflineWorkDataItems uses later to
        // overwrite the items that hold files.
        idWork = CharacterizationOfflineDatabase.CreateWorkOffline(Global.Company.Id, offlineName, serializedHeader, serializedItems, Items.Count, IdDataDefinitions.Length, out long workDataId);
        Global.Log("Offline 4");
        // Returning here skips file saving and documentation sync, and leaves idWork at -1.
        if (idWork == -1) {
          Global.Log("Offline 5");
          NoahMessageBox.Show("Error creating offline work.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
          return;
        }
        Global.Log("Offline 6");
        Global.Action(() => progress.Value++);
        Global.Action(() => progress.Title = "Appending data file value...");
        // itemIndex counts every item, so the stored indexes follow the order of Items. The
        // HashSet keeps an item with several file cells only once.
        HashSet<int> fileItemIndexes = new HashSet<int>();
        List<Task> saveTasks = null;
        int itemIndex = 0;
        foreach (CharacterizationItem item in Items) {
          CharacterizationItemData[] itemData = item.Data;
          for (int a = 0; a < itemData.Length; a++) {
            CharacterizationItemData data = itemData[a];
            if (data.DataDefinition.Type == DataType.Audio || data.DataDefinition.Type == DataType.Photo) {
              // The list is created lazily. Any non-empty history creates it, so an item is marked
              // in fileItemIndexes even when no history entry holds a file.
              List<DataFileValue> files = null;
              object value = data.CurrentValue;
              if (value is DataFileValue) {
                if (files == null) {
                  files = new List<DataFileValue>();
                }
                files.Add((DataFileValue) value);
              }
              if (data.History != null && data.History.Length > 0) {
                if (files == null) {
                  files = new List<DataFileValue>();
                }
                CharacterizationItemDataHistory[] history = data.History;
                for (int b = 0; b < history.Length; b++) {
                  CharacterizationItemDataHistory entry = history[b];
                  value = entry.CurrentValue;
                  if (value is DataFileValue) {
                    files.Add((DataFileValue) value);
                  }
                }
              }
              if (files != null) {
                if (saveTasks == null) {
                  saveTasks = new List<Task>();
                }
                foreach (DataFileValue file in files) {
                  // Every file save starts at once under the new work id. The tasks are collected
                  // here and waited on together below.
                  saveTasks.Add(file.SaveOfflineAsync(idWork, true));
                }
                fileItemIndexes.Add(itemIndex);
              }
            }
          }
          itemIndex++;
        }
        // Wait blocks until each save ends. A faulted save throws an AggregateException, which the
        // outer catch turns into idWork = -1.
        if (saveTasks != null) {
          foreach (Task t in saveTasks) {
            t.Wait();
          }
        }
        // Once the files are stored, only the items holding files are serialized again and written
        // over their earlier entries under workDataId. The header from this pass is not used.
        if (fileItemIndexes.Count > 0) {
          string header;
          serializedItems = Serialize(false, out header, fileItemIndexes.ToList(), p => {
            if (DateTime.UtcNow >= nextProgressUpdate) {
              nextProgressUpdate = DateTime.UtcNow.Add(CharacterizationDialog.UpdateProgressOffset);
              Global.Action( () => progress.Value = (decimal)(currentProgressPoint + p));
            }
          });
          CharacterizationOfflineDatabase.SaveOfflineWorkDataItems(workDataId, serializedItems, false);
        }
        Global.Log("Offline 7");
        Global.Action(() => progress.Value++);
        Global.Action(() => progress.Title = "Syncing data...");
        Global.Log("Offline 8");
        // Documentation is synced for every data definition in the dialog, not only those with
        // changed cells.
        CharacterizationOfflineDatabase.SynchronizeOfflineDataDefinitionDocumentation(DataDefinitions);
        Global.Log("Offline 9");
        Global.Action(() => progress.Value++);
      } catch (Exception ex) {
        // idWork is reset even if CreateWorkOffline had already succeeded, so the work counts as
        // failed.
        Global.Log(ex.ToString());
        idWork = -1;
        NoahMessageBox.Show("Error creating offline work.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
      }
    }
    /// <summary>
    /// Logs, then awaits MainUIWork through Global.ActionAsync.
    /// </summary>
    private async Task offlineConcentBg(Task t) {
      Global.Log("Offline 10");
      await Global.ActionAsync(MainUIWork);
    }
    // Nothing calls it: the editor saves through SaveCommand (online SendDataClickedAsync, offline
    // SaveOfflineWork). Its values name only their data definition, not their group, and it sends
    // them one by one even for an offline work.
    internal async Task save(bool askCommit, bool changeConcent = false) {
      // The dialog gets a maximum of 6 steps and cannot be closed until the final block sets
      // AllowClose.
      ProgressDialogViewModel progress = new ProgressDialogViewModel();
      ProgressDialog progressDialog = new ProgressDialog(progress);
      Global.Action(progressDialog.Show);
      Global.Action(() => {
        progress.Title = "Saving cell files...";
        progress.IsIndeterminate = false;
        progress.AllowClose = false;
        progress.Maximum = 6;
      });
      await Task.Delay(500);
      Global.Action(() => {
        progress.Title = "Reading changed values...";
        progress.Value++;
      });
      // startTime is taken before the changed values are collected and is handed to CommitSave.
      long startTime = Global.MilliTime;
      List<int> changedItems = new List<int>();
      List<CharacterizationDataValue> changedValues = new List<CharacterizationDataValue>();
      List<CharacterizationGroupExtra> extraValues = new List<CharacterizationGroupExtra>();
      int itemIndex = 0;
      // Header rows are skipped without advancing itemIndex, so the indexes count only data items.
      // An item with two changed cells is added to changedItems twice.
      foreach (CharacterizationItem item in Items) {
        if (item is CharacterizationItemHeader) {
          continue;
        }
        CharacterizationItemData[] itemData = item.Data;
        for (int a = 0; a < itemData.Length; a++) {
          CharacterizationItemData data = itemData[a];
          // Cells whose IsChanged is 0 are treated as unchanged.
          if (data.IsChanged == 0) {
            continue;
          }
          changedItems.Add(itemIndex);
          // Each value starts with id 0 and the cell's data definition. Coordinate values are
          // marked with the Manual reason.
          var dataValue = new CharacterizationDataValue(0, data.DataDefinition);
          if (data.DataDefinition.Type == DataType.Coordinates) {
            dataValue.Reason = CharacterizationDataValue.CoordinatesReason.Manual;
          }
          object current = data.CurrentValue;
          // An audio value stores the byte length of the file, or 0 when it has no data; other
          // file types store the name. The file itself travels in SpecialReference. For example, a
          // 2048-byte clip gets Value 2048.
          if (current is DataFileValue) {
            var file = (DataFileValue) current;
            if (data.DataDefinition.Type == DataType.Audio) {
              dataValue.Value = file.Data == null ? 0 : file.Data.Length;
            } else if (data.DataDefinition.Type == DataType.Photo) {
              dataValue.Value = file.Name;
            } else {
              dataValue.Value = file.Name;
            }
            dataValue.SpecialReference = file;
          } else if (current is DataFileValueRelatedDocument) {
            var document = (DataFileValueRelatedDocument) current;
            dataValue.Value = document;
            if (document.IsNew) {
              dataValue.SpecialReference = new DataFileValue(-1, null, document.Name, document.Data);
            } else {
              dataValue.SpecialReference = new DataFileValue(-1, null, document.Name);
            }
          } else if (current is DateTime) {
            dataValue.Value = (DateTime) current;
          } else if (current is double) {
            dataValue.Value = (double) current;
          } else if (current is int) {
            dataValue.Value = (int) current;
          } else if (current is string) {
            dataValue.Value = (string) current;
          } else if (current == null) {
            dataValue.Value = null;
          }
          changedValues.Add(dataValue);
        }
        itemIndex++;
      }
      Global.Action(() => {
        progress.Title = "Applying changed values...";
        progress.Value++;
      });
      Dictionary<int, string> serializedItems = new Dictionary<int, string>();
      string serializedHeader = null;
      // Only with no offline work (IdWork == -1) and at least one change are the changed items
      // serialized. Otherwise serializedItems stays empty.
      if (IdWork == -1 && changedValues.Count > 0) {
        Global.Action(() => {
          progress.Title = "Serializing commit...";
          progress.Value++;
        });
        serializedItems = Serialize(false, out serializedHeader, changedItems.ToList());
      }
      // The array has one slot per custom column, and null columns give null slots. It is empty
      // when there are no columns.
      var customColumnValues = new object[CustomColumns == null ? 0 : CustomColumns.Count];
      if (CustomColumns != null) {
        for (int c = 0; c < CustomColumns.Count; c++) {
          CharacterizationDialogCustomColumn column = CustomColumns[c];
          customColumnValues[c] = column?.SaveObject();
        }
      }
      CharacterizationOfflineDatabase.IOfflineWorkSave workState = null;
      // With an offline work, the whole grid is serialized into a work state, and serializedHeader
      // is overwritten. The option flags are OR-ed together: if both settings are on, the options
      // are HasUndoState | HasTempCaptureState.
      if (IdWork != -1) {
        Global.Action(() => {
          progress.Title = "Serializing work state...";
          progress.Value++;
        });
        CharacterizationOfflineDatabase.OfflineWorkOptions options = ((GoOfflineConfigurationSetIntegrateUndoState ? CharacterizationOfflineDatabase.OfflineWorkOptions.HasUndoState : 0) | (IntegratePhotoCapture ? CharacterizationOfflineDatabase.OfflineWorkOptions.HasTempCaptureState : 0));
        double currentProgressPoint = (double)progress.Value;
        DateTime nextProgressUpdate = DateTime.UtcNow.Add(CharacterizationDialog.UpdateProgressOffset);
        workState = CharacterizationOfflineDatabase.SerializeWorkState(options, offlineName, Serialize(true, out serializedHeader, null, p => {
          if (DateTime.UtcNow >= nextProgressUpdate) {
            nextProgressUpdate = DateTime.UtcNow.Add(CharacterizationDialog.UpdateProgressOffset);
            Global.Action( () => progress.Value = (decimal)(currentProgressPoint + p));
          }
        }));
      }
      // For a file, the DataFileValue itself replaces the length or name stored earlier. For a
      // related document, the file is attached to the document instead, so the save loop below can
      // reach it.
      foreach (CharacterizationDataValue changedValue in changedValues) {
        if (changedValue.SpecialReference is DataFileValue) {
          var reference = (DataFileValue) changedValue.SpecialReference;
          object currentValue = changedValue.Value;
          if (!(currentValue is DataFileValueRelatedDocument)) {
            changedValue.Value = reference;
          } else if (currentValue is DataFileValueRelatedDocument) {
            ((DataFileValueRelatedDocument) currentValue).SpecialReference = reference;
          }
        }
      }
      int savedCount = 0;
      bool saveFailed = false;
      try {
        // A file with neither a name nor data is first completed from the cache. A load failure
        // sets Value to DBNull. The file is saved only if it then has a name or data.
        foreach (Dornebex.Noah.Portable.NoahWebService.CharacterizationDataValue savedValue in changedValues) {
          if (savedValue.Value is DataFileValue) {
            var file = (DataFileValue) savedValue.Value;
            if (file.Name == null && file.Data == null) {
              try {
                await CacheObject.LoadDataFileValueCompleteAsync(file);
              } catch (Exception) {
                savedValue.Value = DBNull.Value;
              }
            }
            if (file.Name != null || file.Data != null) {
              await file.SaveAsync(false);
            }
          } else if (savedValue.Value is DataFileValueRelatedDocument) {
            await ((DataFileValueRelatedDocument) savedValue.Value).Save();
            var reference = ((DataFileValueRelatedDocument) savedValue.Value).SpecialReference;
            if (reference.Name == null && reference.Data == null) {
              try {
                await CacheObject.LoadDataFileValueCompleteAsync(reference);
              } catch (Exception) {
                savedValue.Value = DBNull.Value;
              }
            }
            await reference.SaveAsync();
          }
          Log(LogPriority.Fatal, "Saved commit history: " + savedValue.IdDataDefinition.ToString());
          // After the value is saved, its file content is cleared from memory.
          savedValue.Save();
          if (savedValue.Value is DataFileValue) {
            var file = (DataFileValue) savedValue.Value;
            file.Clear();
          } else if (savedValue.Value is DataFileValueRelatedDocument) {
            var document = (DataFileValueRelatedDocument) savedValue.Value;
            if (document.SpecialReference != null) {
              document.SpecialReference.Clear();
            }
          }
          // Progress moves from 50 toward 75 in equal steps. For example, after 2 of 4 values it
          // shows 50 + 0.5 × 25 = 62.5.
          progress.Value = (decimal)((double)50.0 + ((((double)++savedCount) / ((double)changedValues.Count)) * 25.0));
        }
      } catch (Exception ex) {
        Global.Log(ex.ToString());
        saveFailed = true;
      }
      // The header is committed only when every changed value was saved.
      progress.Title = "Saving commit header...";
      try {
        if (!saveFailed) {
          // extraValues is always empty here. serializedHeader is null when neither serialization
          // branch ran.
          CommitSave(0, startTime, cel_Items: changedItems.ToArray(), cel_DataValues: changedValues.ToArray(), cel_ExtraValues: extraValues.ToArray(), col_SerializedCustomColumns: customColumnValues, cached_DataFile: serializedHeader, workState: workState);
        }
      } catch (Exception ex) {
        Global.Log(ex.ToString());
        saveFailed = true;
      }
      // The dialog is always closed, even when CommitSave failed.
      Global.Action(() => {
        progress.Value++;
        progress.AllowClose = true;
        progressDialog.Close(progress);
      });
      // Errors are reported only after the dialog is closed. On success, ChangesDialog opens for
      // idCommit, and the view switches to the fast-scroll grid when that setting is on.
      if (saveFailed) {
        NoahMessageBox.Show("Error saving changes.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
        return;
      }
      new ChangesDialog(idCommit);
      Global.Action(() => {
        if (CharacterizatorSaveGoesToFastScrollView) {
          ChangeMode("ShowAsDataGridFastScroll");
        }
      });
    }
  }
}
