/*
 * Saves the dialog's characterization values for the selected date in one server call. A first
 * pass over every item collects values and group extras without committing, data-file values are
 * uploaded, and then the batch is sent. Only after the server reports success does a second pass
 * commit each item, notify listeners for the items that had changes, delete any auto-save record,
 * and reload the cells the server reports as changed. Errors are shown in a message box rather
 * than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;

using Newtonsoft.Json;

using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Behavior;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Dialogs
{
    public partial class CharacterizationDialogViewModel : BaseModel, DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, IWeakEventListener
    {
        public enum InputModeValue
        {
            Off,
            Horizontal,
            Vertical
        };

        public async Task SendDataClickedAsync()
        { 
            var ddl = this;
            try
            {


                // The progress dialog gets the same cancel signal that the API calls receive, and
                // closing is disabled while the save runs.
                await Global.ActionAsync(() => 
                {
                    progress.Title = "Parsing data...";
                    progress.IsIndeterminate = true;
                    progress.CancelSignal = idCancelSignal;
                    progress.AllowClose = false;

                });


                var removedItems = ddl.Items.Where(x => x.IsChanged).ToArray();

                var values = new List<CharacterizationDataValue>();
                var extra  = new List<CharacterizationGroupExtra>();

                foreach (var item in ddl.Items)
                {
                    // With commit false, this pass only fills the shared values and extra lists.
                    // Committing happens in the second pass, which runs only after the server
                    // accepts the batch.
                    item.GetValues(
                        values: values, 
                        extra:  extra,
                        commit: false, 
                        idOfflineWork: null, 
                        commitDate: ddl.SelectedDate.Date, 
                        idCancelSignal: idCancelSignal);
                }


                // Data-file values are uploaded before the save call that sends the same values
                // list.
                CharacterizationItem.UploadDataFileValues(values, idCancelSignal);

                // The whole batch goes in one call for the selected date with its time part
                // dropped. A false result leads to the error message and skips the commit pass.
                bool isSaved = Global.CallAPI((x) => x.SaveCharacterizationDataValuesWithExtra(values.ToArray(), extra.ToArray(), ddl.SelectedDate.Date, idCancelSignal), true);

                if (isSaved)
                {
                    await Global.ActionAsync(() => 
                    {
                        progress.Title = "Applying changes to the form...";
                        progress.IsIndeterminate = true;
                    });

                    foreach (var item in ddl.Items)
                    {
                        // IsChanged is read before GetValues commits, so notifications and
                        // OnSaveConcept reach only the items that had changes at this point.
                        var oldIsChanged = item.IsChanged;
                        item.GetValues(null, null, true, null, ddl.SelectedDate.Date, idCancelSignal);
                        
                        if (oldIsChanged)
                        {
                            Global.EventNotifications.NotifyObjectUpdated(item.Concept.CharacterizationGroup);
                            ddl.OnSaveConcept?.Invoke(item);
                        }
                    }

                    // Both null and -1 mean there is no auto-save record to delete.
                    if (ddl.IdAutoSave != null && ddl.IdAutoSave != -1) 
                        AutoSaveOnlineDatabase.DeleteAutoSaveData(ddl.IdAutoSave.Value);

                    var changedItems = Global.CallAPI(x => x.GetSaveCharacterizationDataValuesChangedRows(idCancelSignal), true);

                    if (changedItems != null && changedItems.Length > 0)
                    {
                        // Keeps only definitions this dialog shows, in order of first appearance
                        // in the changed rows. columnIds follows that order, which is also the
                        // order of each inner array of loadedValues.
                        var definations = changedItems.Select(x => x.IdDataDefinition).Distinct().Where(x => ddl.dataDefinitions.Any(y => y.Id == x)).Select(x => ddl.dataDefinitions.FirstOrDefault(y => y.Id == x)).ToList();
                        var columnIds = definations.Select(x => x.Id).ToArray();

                        // Only groups that are present in this dialog's items are reloaded.
                        var toReload = changedItems.Select(x => x.IdCharacterizationGroup).Distinct().Where(x => ddl.Items.Any(y => y.Id == x)).ToArray();

                        if (toReload.Any() == true && definations.Any())
                        {
                            foreach (var x in toReload)
                            {
                                // The cache dependency is keyed by the group Guid in "N" format,
                                // which is 32 hex digits without hyphens. It is invalidated so
                                // that the following load returns fresh values.
                                Global.Cache.InvalidateDependency(x.ToString("N"), false);
                            }

                            var loadedValues = CacheObject.LoadCharacterizationDataValuesMultiple(
                                idCharacterizationGroups: toReload,
                                idDataDefinition: columnIds,
                                date: ddl.SelectedDate.Date,
                                cancelSignal: idCancelSignal);

                            // This maps each reloaded definition to its column index in the
                            // dialog. For example, if the changed rows name B then A and the
                            // dialog's list is A, B, then positions is {B:1, A:0}, and
                            // loadedValues[i][0] goes to Data[1].
                            var positions = new Dictionary<Guid, int>();
                            foreach (var x in definations)
                                positions.Add(x.Id, ddl.dataDefinitions.IndexOf(x));

                            // loadedValues is indexed in the same order as toReload.
                            for (int i = 0; i < toReload.Length; i++)
                            {
                                // Several items can share a group id, and each one receives the
                                // same reloaded values.
                                var items = ddl.Items.Where(x => x.Id == toReload[i]);

                                foreach (var x in items)
                                {
                                    int counter = 0;
                                    foreach (var y in definations)
                                    {
                                        int pos = positions[y.Id];
                                        x.Data[pos].ReloadData(loadedValues[i][counter], true);
                                        counter++;
                                    }
                                }
                            }
                        }
                    }

                    ddl.HighlightDays = null;


                    await Global.ActionAsync(() => 
                    {
                        ToastDialog.ShowSaved();
                    });

                    await Global.ActionAsync(() => 
                    {
                        // The switch to the fast-scroll grid happens only when
                        // CharacterizatorSaveGoesToFastScrollView is set.
                        if (ddl.CharacterizatorSaveGoesToFastScrollView) ddl.ChangeMode ("ShowAsDataGridFastScroll");
                    });
                }
                else
                {
                    NoahMessageBox.Show("Error saving data", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                }
            }
            catch (FaultException<NoahException> fex)
            {
                // Server faults carrying a NoahException are shown with the description from
                // GetNoahErrorDescription, while any other exception is shown with its full text.
                NoahMessageBox.Show("Error saving characterization." + Environment.NewLine + Global.GetNoahErrorDescription(fex), NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
            }
            catch (Exception ex)
            {
                NoahMessageBox.Show("Error saving characterization: " + ex, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
            }
        }
    }
}
