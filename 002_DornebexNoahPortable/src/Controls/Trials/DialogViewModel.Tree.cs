/*
 * Builds the trial tree of fields, varieties, plants, fruits and data collection, and checks or
 * unchecks its nodes from selection options. ReloadTreeAsync opens a progress dialog and then
 * builds one node per trial item on a worker thread. For each editable item it calls
 * LoadTreeTrialVarietyLevel, which adds the variety nodes and their children. Changes to bound
 * state such as progress, TreeItems and node Items are passed through Global.Action, while the
 * HasPlants, HasFruits and HasDataCollection flags are reset per reload and only raised while
 * varieties are built. The selection helpers walk the tree flattened by GetPlainList, or the
 * client and variety levels directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Properties;
using Dornebex.Noah.Portable.Tools.Commands;
using Dornebex.Noah.Portable.Tools;
using Window = System.Windows.Window;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public partial class DialogViewModel : BaseModel
    {
        /// <summary>
        /// Checks, within the selected field only, the plant or fruit nodes whose name equals
        /// SelectPlants or SelectFruits, and returns true when at least one node matched. Whenever
        /// selectPlants is true the name is compared with SelectPlants, even for fruit nodes.
        /// </summary>
        private bool DoSelectPlantsOrFruits(ObservableCollection<TrialTreeItem> list, bool selectPlants, bool selectFruits)
        {
            var result = false;

            // With no field selected the user is warned and no check state is touched.
            if (SelectedTrialItem == null)
            {
                NoahMessageBox.Show("Please, select a field", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Warning);
                return false;
            }

            if (!selectPlants && !selectFruits)
                return false;

            // Without KeepChecks the selection is cleared, so lastChecked below starts as null and
            // ends on a matched node or stays null.
            if (!KeepChecks)
            {
                SelectedItem = null;
            }
            foreach (var item in GetPlainList(list, 0, int.MaxValue))
            {
                // Nodes of other fields are always unchecked, while nodes of the selected field
                // are unchecked only when KeepChecks is off, so with KeepChecks their earlier
                // checks survive and new matches add to them.
                if (item.Item.Id != SelectedTrialItem.Id)
                    item.IsChecked = false;
                else if (!KeepChecks)
                    item.IsChecked = false;
            }
            // Ends on the last match in flattened order, which becomes the new SelectedItem.
            var lastChecked = SelectedItem;
            foreach (var item in GetPlainList(list, 0, int.MaxValue))
            {
                if (item.Item.Id != SelectedTrialItem.Id)
                    continue;
                if (((selectPlants && item.IsPlant) || (selectFruits && item.IsFruit)) &&
                    string.Compare(item.Name, selectPlants ? SelectPlants : SelectFruits) == 0)
                {
                    item.IsChecked = true;
                    lastChecked = item;
                    result = true;
                }
            }
            // For each checked plant or fruit node, also checks the siblings of the same kind that
            // come before it under its parent. For example, with plants P1, P2 and P3 where P3 is
            // checked, P1 and P2 become checked too.
            if (PreviousAutocheck)
            {
                foreach (var item in GetPlainList(list, 0, int.MaxValue))
                {
                    if (item.IsChecked.GetValueOrDefault())
                    {
                        if ((selectPlants && item.IsPlant) || (selectFruits && item.IsFruit))
                        {
                            if (item.Parent != null)
                            {
                                foreach (var subitem in item.Parent.Items)
                                {
                                    if ((selectPlants && subitem.IsPlant) || (selectFruits && subitem.IsFruit))
                                    {
                                        subitem.IsChecked = true;
                                        // Stopping at the node itself leaves the siblings after it
                                        // as they were.
                                        if (subitem == item)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When nothing matched and KeepChecks kept the old selection, that selection is
            // reapplied unchanged.
            if (lastChecked != null)
                SelectedItem = lastChecked;
            return result;
        }

        private async Task ReloadTreeAsync()
        {
            // Assigned inside the UI action below and closed by the continuation, which runs after
            // the worker body.
            ProgressDialog dialog = null;
            Global.Action(() =>
            {
                TreeItems = null;
                // A fresh CancelSignal gives every load of this run one new Guid, which is passed
                // to each cache call below.
                progress.CancelSignal = Guid.NewGuid();
                dialog = ProgressDialog.Create(progress, Window);
                IsLoading = true;
                progress.Title = "Loading items";
                progress.IsIndeterminate = true;
                // AllowClose stays false until the continuation, so the dialog cannot be closed
                // while nodes are built.
                progress.AllowClose = false;
            });
            // The ContinueWith runs whether this task completes or faults, so the dialog is always
            // closed and IsLoading reset; a fault is then passed on to the caller.
            await Task.Run(() =>
            {
                // Cleared before the load so that only varieties of this run can raise them again.
                // When no trial is loaded, they stay false and TreeItems stays null.
                HasPlants = false;
                HasFruits = false;
                HasDataCollection = false;
                if (trialLoaded == null)
                    return;
                // Loaded once for the whole trial and handed to every LoadTreeTrialVarietyLevel
                // call below, so each field does not query again.
                var listPlants = CacheObject.ListTrialItemsTreeLoaded(trialLoaded.Id, ShowPlants, ShowFruits, ShowDataCollection, progress.CancelSignal);
                var plants = listPlants.Item1;
                var fruits = listPlants.Item2;
                var dc = listPlants.Item3;
                var finalList = new ObservableCollection<TrialTreeItem>();
                // Distinct accessions are loaded into the cache in one batch before any node is
                // built. The batch load is skipped for an empty list, but the pedigree load below
                // still runs with it.
                var accessions = EnumerateAccessions(trialLoaded).Distinct().ToArray();
                // Cleared so that the data-collection pass below walks only plant and fruit
                // entries gathered during this run.
                treePlants.Clear();
                treeFruits.Clear();
                treeDataCollection.Clear();
                if (accessions.Length != 0)
                    CacheObject.LoadAccessions(accessions, progress.CancelSignal);
                Global.Action(() =>
                {
                    progress.Title = "Loading pedigree info...";
                    progress.IsIndeterminate = true;
                });
                CacheObject.LoadAccessionPedigreeInfo(accessions, progress.CancelSignal);
                var query = trialLoaded.Items.Select(x => x);
                foreach (var subitem in query)
                {
                    var responsable = CacheObject.LoadClient(subitem.IdClient);
                    var user = subitem.IdResponsible.HasValue ? CacheObject.LoadUser(subitem.IdResponsible.Value) : null;
                    // A field is editable when it has no responsible user, when the current user
                    // is that user, or when the user is listed in TrialSuperEvaluatorUsers. A null
                    // list counts as empty.
                    var editableByUser = !subitem.IdResponsible.HasValue || Global.User.Id == subitem.IdResponsible.GetValueOrDefault() ||
                        (Global.Company.Configuration.TrialSuperEvaluatorUsers ?? new Guid[0]).Where(x => x == Global.User.Id).Any();
                    // The label reads as an optional "Evaluated at " plus the date as dd/MM/yy,
                    // then an optional "[login] ", then the trial item label. A field with no
                    // evaluation and no responsible user shows only the trial item label.
                    var clientInfo = new TrialTreeItem(this, subitem.Id) { IsClient = true, IsVariety = false, Name = ((subitem.LastEvaluationDate == null) ? string.Empty : ("Evaluated at " + $"{subitem.LastEvaluationDate.Value.ToString("dd/MM/yy")} ")) + (user != null ? string.Format("[{0}] ", user.Login) : string.Empty) + Global.GetTrialItemLabel(trialLoaded, subitem, false), Item = subitem, IsChecked = false, IsEnabled = editableByUser, IsExpanded = false };
                    finalList.Add(clientInfo);
                    // A field the user may not edit is shown disabled and gets no variety nodes.
                    if (!editableByUser)
                        continue;
                    // The returned task is already complete because the method does its work
                    // inline, so not awaiting it changes nothing here.
                    LoadTreeTrialVarietyLevel(clientInfo, listPlants, progress.CancelSignal);
                }
                // A second data-collection pass, for plant and fruit nodes, runs only when the
                // trial allows data collection, it is shown, plants or fruits are shown, and some
                // variety had plants or fruits.
                if (trialLoaded.Configuration.AllowDataCollection && ShowDataCollection && (ShowPlants || ShowFruits) && (HasPlants || HasFruits))
                {
                    Global.Action(() =>
                    {
                        progress.Title = "Loading data";
                        progress.Value = 0m;
                        progress.IsIndeterminate = false;
                    });
                    foreach (var item in treePlants.Values)
                    {
                        AppendDataCollection(dc, item.Plant.Id, TrialItemVarietyDataCollectionType.Plant, item);
                    }
                    foreach (var item in treeFruits.Values)
                    {
                        AppendDataCollection(dc, item.Fruit.Id, TrialItemVarietyDataCollectionType.Fruit, item);
                    }
                }
                // Characterization columns are worked out from every node of the finished tree
                // before the tree is published.
                LoadCharacterizationColumns(GetPlainList(finalList, 0, int.MaxValue));
                Global.Action(() =>
                {
                    // The whole tree is published in one assignment on the UI thread, after all
                    // nodes exist.
                    TreeItems = finalList;
                });
            }).ContinueWith(t =>
            {
                Global.Action(() =>
                {
                    // Runs after the worker body, whether it completed or faulted, so subitems are
                    // collapsed even after a partial load.
                    CollapseSubitemsCommand.Execute(null);
                    progress.AllowClose = true;
                    dialog.Close(progress);
                    IsLoading = false;
                });
                // GetResult rethrows the body's own exception rather than an AggregateException,
                // and the outer await waits for this continuation.
                t.GetAwaiter().GetResult();
            });
        }

        /// <summary>
        /// Adds under a field's node the varieties of its trial item, sorted, named and numbered as
        /// the tree shows them, with their plants, fruits and data collection from listPlants
        /// (loaded as the Show options ask when null). A node that has its varieties already is
        /// left as it is. They are built apart and then put under the node on the UI thread.
        /// </summary>
        internal Task LoadTreeTrialVarietyLevel(TrialTreeItem clientInfo, Tuple<TrialItemVarietyPlant[], TrialItemVarietyFruit[], TrialItemVarietyDataCollection[]> listPlants, Guid? cancelSignal)
        {
            // Only variety children count, so a node holding just other kinds of children is still
            // filled.
            if (clientInfo.Items.Any(x => x.IsVariety))
                return Task.CompletedTask;
            var subitem = clientInfo.Item;
            listPlants = listPlants ?? CacheObject.ListTrialItemsTreeLoaded(trialLoaded.Id, ShowPlants, ShowFruits, ShowDataCollection, cancelSignal);
            var plants = listPlants.Item1;
            var fruits = listPlants.Item2;
            var dc = listPlants.Item3;
            var varieties = new List<TrialTreeItem>();
            Global.Action(() =>
            {
                progress.Title = "Getting data...";
                progress.Value = 0m;
                progress.IsIndeterminate = true;
            });
            // Sorts by the item variety's Position, with a missing one placed last through
            // int.MaxValue, then by the trial variety Position, then by denomination name or
            // accession code, then by the id as an "N" string as the final tie-breaker. The query
            // is deferred, so each enumeration below reruns the sort and the cache lookups.
            var queryVarieties = subitem.TrialItemVarieties.Select(x => new { TrialItemVariety = x, TrialVariety = trialLoaded.TrialVarieties.Where(y => y.Id == x.IdTrialVariety).FirstOrDefault(), HasDataCollection = x.HasDataCollection }).OrderBy(x => x.TrialItemVariety?.Position ?? int.MaxValue).ThenBy(x => x.TrialVariety?.Position).ThenBy(x => x.TrialVariety.IdDenomination.HasValue ? (CacheObject.LoadDenomination(x.TrialVariety.IdDenomination.Value)?.Name ?? string.Empty) : x.TrialVariety.IdAccession.HasValue ? CacheObject.LoadAccession(x.TrialVariety.IdAccession.Value)?.Code : string.Empty).ThenBy(x => x.TrialVariety.IdDenomination.HasValue ? x.TrialVariety.IdDenomination.Value.ToString("N") : x.TrialVariety.IdAccession.HasValue ? x.TrialVariety.IdAccession.Value.ToString("N") : string.Empty);
            // Holds a running counter for each denomination or accession id that occurs more than
            // once in this field.
            var repetitions = new Dictionary<Guid, int>();
            if (Settings.Default.TrialsLoadRepetitions)
            {
                Global.Action(() =>
                {
                    progress.Title = "Getting data...";
                    progress.Value = 0m;
                    progress.IsIndeterminate = true;
                });
                // Groups the item varieties by denomination, and each id seen more than once
                // starts with counter 0. A denomination seen three times is later labelled (Rep
                // 1), (Rep 2) and (Rep 3), while one seen once gets no Repetition.
                var counter = queryVarieties.Where(x => x.TrialItemVariety.IdDenomination.HasValue).GroupBy(p => p.TrialItemVariety.IdDenomination, (cK, cl) => new Tuple<Guid, int> (cl.First().TrialItemVariety.IdDenomination.Value, cl.Count())).ToList();
                foreach (var count in counter)
                {
                    if (count.Item2 > 1)
                    {
                        repetitions.Add(count.Item1, 0);
                    }
                }
                var counter2 = queryVarieties.Where(x => x.TrialItemVariety.IdAccession.HasValue).GroupBy(p => p.TrialItemVariety.IdAccession, (cK, cl) => new Tuple<Guid, int>(cl.First().TrialItemVariety.IdAccession.Value, cl.Count())).ToList();
                foreach (var count in counter2)
                {
                    if (count.Item2 > 1)
                    {
                        repetitions.Add(count.Item1, 0);
                    }
                }
            }
            Global.Action(() =>
            {
                progress.Title = "Loading tree...";
                progress.Value = 0m;
                progress.IsIndeterminate = false;
                progress.Maximum = queryVarieties.Count();
            });
            // Progress is pushed at most about once a second, and the next due time is reset
            // inside the UI action.
            var nextUpdate = DateTime.UtcNow.AddSeconds(1);
            var index = 0;
            foreach (var variety in queryVarieties)
            {
                var trialVariety = variety.TrialVariety;
                var trialItemVariety = variety.TrialItemVariety;
                // These flags are only raised here and are never lowered, so one variety with data
                // is enough.
                if (variety.HasDataCollection && !HasDataCollection)
                    HasDataCollection = true;
                index++;
                if (nextUpdate < DateTime.UtcNow)
                {
                    Global.Action(() =>
                    {
                        progress.Value = index;
                        nextUpdate = DateTime.UtcNow.AddSeconds(1);
                    });
                }
                if (trialItemVariety.Plants.HasValue && trialItemVariety.Plants.Value > 0)
                {
                    if (!HasPlants)
                        HasPlants = true;
                }
                if (trialItemVariety.Fruits.HasValue && trialItemVariety.Fruits.Value > 0)
                {
                    if (!HasFruits)
                        HasFruits = true;
                }
                var current = new TrialTreeItem(this, trialItemVariety.Id)
                {
                    Parent = clientInfo,
                    Data = trialItemVariety,
                    Item = trialLoaded.Items.FirstOrDefault(x => x.Id == trialItemVariety.IdTrialItem),
                    IsClient = false,
                    IsVariety = true,
                    IsChecked = false,
                    Repetition = null,
                    // The definitions of its species, as the load by code gathered them.
                    SpeciesDataDefinitions = ListDataDefinitions?.FirstOrDefault(x => x.Species.Id == trialItemVariety.IdSpecies)
                };
                var accession = variety.TrialItemVariety.Info.IdAccession;
                // The name starts as the variety's code and may be prefixed with the
                // characterization group below.
                current.Name = variety.TrialItemVariety.Info.Code;
                if (Settings.Default.TrialsLoadRepetitions)
                {
                    // The denomination wins, so an accession is numbered only for a variety with
                    // no denomination.
                    if (trialVariety.IdDenomination.HasValue)
                    {
                        if (repetitions.ContainsKey(trialVariety.IdDenomination.Value))
                        {
                            repetitions[trialVariety.IdDenomination.Value] = repetitions[trialVariety.IdDenomination.Value] + 1;
                            // The counter is raised before formatting, so numbering starts at 1.
                            // With "#,###", 1234 is shown as 1,234 using the culture's group
                            // separator.
                            current.Repetition = string.Format("(Rep {0})", repetitions[trialVariety.IdDenomination.Value].ToString("#,###"));
                        }
                    }
                    else if (trialVariety.IdAccession.HasValue && repetitions.ContainsKey(trialVariety.IdAccession.Value))
                    {
                        repetitions[trialVariety.IdAccession.Value] = repetitions[trialVariety.IdAccession.Value] + 1;
                        current.Repetition = string.Format("(Rep {0})", repetitions[trialVariety.IdAccession.Value].ToString("#,###"));
                    }
                }
                // With UseRecoding, a non-empty characterization group name is put before the code
                // unless it equals the denomination name or accession code, ignoring case. For
                // example, group G1 and code C7 give "G1, C7".
                if (UseRecoding && !string.IsNullOrEmpty(trialItemVariety.CharacterizationGroup.Name) && (!string.Equals(trialItemVariety.CharacterizationGroup.Name, variety?.TrialVariety?.Denomination?.Name, StringComparison.InvariantCultureIgnoreCase) && !string.Equals(trialItemVariety.CharacterizationGroup.Name, variety?.TrialVariety?.Accession?.Code, StringComparison.InvariantCultureIgnoreCase)))
                {
                    current.Name = trialItemVariety.CharacterizationGroup.Name + ", " + current.Name;
                }
                if (accession.HasValue)
                    current.IdAccession = accession.Value;
                // The item variety's own Position wins. Otherwise the trial variety Position is
                // used only when greater than zero, so 12 is shown as "#12".
                if ((trialVariety.IdDenomination.HasValue || trialVariety.IdAccession.HasValue))
                {
                    if (variety.TrialItemVariety.Position.HasValue)
                    {
                        current.VarietyPosition = string.Format("#{0}", variety.TrialItemVariety.Position.Value.ToString("#,###"));
                    }
                    else if (trialVariety.Position > 0)
                    {
                        current.VarietyPosition = string.Format("#{0}", trialVariety.Position.ToString("#,###"));
                    }
                }
                // Nodes are collected here and attached all at once at the end rather than one by
                // one.
                varieties.Add(current);
                // Each kind of child is added only when the trial configuration allows it and the
                // matching Show option is on.
                if (trialLoaded.Configuration.AllowPlants && ShowPlants)
                {
                    AppendPlants(current, trialItemVariety, plants);
                }
                if (trialLoaded.Configuration.AllowFruits && ShowFruits)
                {
                    AppendFruits(current, trialItemVariety, fruits);
                }
                if (trialLoaded.Configuration.AllowDataCollection && ShowDataCollection)
                {
                    AppendDataCollection(dc, trialItemVariety.Id, TrialItemVarietyDataCollectionType.TrialItemVariety, current);
                }
            }
            Global.Action(() =>
            {
                foreach (var node in varieties)
                    clientInfo.Items.Add(node);
            });
            // All the work above runs synchronously, so the returned task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true only when, under every checked or indeterminate variety, the first
        /// numberOfFruits fruit nodes are checked and the rest are unchecked, which is the state
        /// SelectFruitsProgrammatically sets. For example, with 2 and fruits F1 to F4, only F1 and
        /// F2 checked gives true. A fruit with a null IsChecked makes it false.
        /// </summary>
        private bool CheckSelectedFruits(int numberOfFruits)
        {
            foreach (var client in TreeItems)
            {
                foreach (var clientItem in client.Items)
                {
                    // GetValueOrDefault(true) treats an indeterminate variety as checked.
                    if (clientItem.IsChecked.GetValueOrDefault(true))
                    {
                        var fruitsStillAvailable = numberOfFruits;
                        foreach (var fruit in clientItem.Items)
                        {
                            if (fruit.IsFruit)
                            {
                                if (fruit.IsChecked != (fruitsStillAvailable > 0))
                                {
                                    return false;
                                }
                                fruitsStillAvailable--;
                            }
                        }
                    }
                }
            }
            return true;
        }

        private void SelectFruitsProgrammatically(int numberOfFruits)
        {
            // Needs fruits shown and at least one checked or indeterminate variety. Each such
            // variety then gets its first numberOfFruits fruit nodes checked and the rest
            // unchecked, so zero or a negative number unchecks every fruit.
            if (!ShowFruits)
            {
                NoahMessageBox.Show("Please check Fruits for showing fruits", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
            }
            else if (GetPlainList(treeItems, 0, int.MaxValue).Where(x => x.IsVariety && x.IsChecked.GetValueOrDefault(true)).Any())
            {
                foreach (var client in TreeItems)
                {
                    foreach (var clientItem in client.Items)
                    {
                        if (clientItem.IsChecked.GetValueOrDefault(true))
                        {
                            var fruitsStillAvailable = numberOfFruits;
                            foreach (var fruit in clientItem.Items)
                            {
                                if (fruit.IsFruit)
                                {
                                    fruit.IsChecked = fruitsStillAvailable > 0;
                                    // The countdown goes below zero after the first numberOfFruits
                                    // fruits, which keeps every later fruit unchecked.
                                    fruitsStillAvailable--;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                NoahMessageBox.Show("Please check any variety", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
            }
        }
    }
}
