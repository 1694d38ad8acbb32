/*
 * Lets the user pick data definitions for the checked trial items and opens a characterization
 * editor for them. It can also check or uncheck tree items by their pedigree parents.
 * LoadCharacterizations runs in stages, each starting only after the last ends. First the checked
 * items and their accessions are collected in the background. Next, on the Global.Action side, a
 * scope list is built from the accessions' species and genera and the data definitions are chosen.
 * Last, the scope's accession files are written, the characterization data is downloaded, and the
 * editor is shown. Locals captured by the closures carry state from one stage to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Properties;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public partial class DialogViewModel : BaseModel
    {
        /// <summary>
        /// The argument o is only compared with the string "Fast"; any other value, null included,
        /// always shows the definition picker.
        /// </summary>
        internal void LoadCharacterizations(object o)
        {
            var currentIdTrialItem = (Guid?)null;
            ProgressDialog progressDialog = null;
            List<TrialTreeItem> selecteds = null;
            var abort = false;
            List<Accession> accessions = null;
            // Guid.Empty here means no filter. Otherwise the value is a species id or a genus id,
            // and an accession matches if either its species or its species' genus equals it.
            var filterIdSpecies = Guid.Empty;

            Global.Action(() =>
            {
                progressDialog = ProgressDialog.Create(progress, Window);
                progress.AllowClose = true;
                progress.Title = "Loading...";
                // The bar's maximum is the total count of the top-level items' direct children, so
                // there is one step per child.
                progress.Maximum = TreeItems.Sum(x => x.Items.Count);
                progress.Value = 0;
                progress.IsIndeterminate = false;
            });
            // The selected entry's Tag may hold either a TrialTreeItem or a TrialItem, and each
            // yields a trial item id.
            var items = ((ProgressDialogViewModel)progressDialog.DataContext).SelectedItem;
            if (items != null)
            {
                    if (items.Tag is TrialTreeItem)
                        currentIdTrialItem = (items.Tag as TrialTreeItem).IdTrialItem;

                    if (items.Tag is TrialItem)
                        currentIdTrialItem = (items.Tag as TrialItem).Id;
            }
            // The checked varieties, plants, fruits and data collections under the fields are
            // collected with their accessions; closing the progress window aborts.
            Task.Run(async () =>
            {
                selecteds = new List<TrialTreeItem>();
                accessions = new List<Accession>();
                // A false result from the collector means the user closed the progress window, so
                // the later stage stops without showing anything.
                abort = !await CollectCheckedTreeItemsAsync(selecteds, accessions);
            })
            .ContinueWith(t =>
            {
                // This first continuation runs whether or not the collection task failed, so the
                // progress window closes in every case.
                Global.Action(() =>
                {
                    progressDialog.Close(progress);
                });
            })
            .ContinueWith(t2 =>
            {
                Global.Action(() =>
                {
                    if (abort) return;
                    // With nothing checked, the call ends silently unless ExcludeVarietyRow is
                    // set, in which case a warning explains why nothing was found.
                    if (selecteds.Count == 0)
                    {
                        if (ExcludeVarietyRow)
                            NoahMessageBox.Show("Uncheck ExcludeVarietyRow or select any item or fruit", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Warning, null, null, null, true);
                        return;
                    }

                    #region scope selector

                    // The list always starts with an "All" entry, followed by any genus entries
                    // and then one entry per species.
                    var multiScopesSelectorInfo = new SelectDataDefinitionsDialogViewModel.MultiScopesSelectorInfo
                    {
                        ListScopes = new List<SelectDataDefinitionsDialogViewModel.MultiScopesSelectorInfoItem>()
                    };
                    var allAccessionTypes = accessions
                        .Where(x => x != null)
                        .Select(x => x.Type)
                        .Distinct()
                        .ToArray();
                    // "All" starts with IdScope Guid.Empty, which means no filter. It is given a
                    // genus id below when every species shares one genus.
                    var allOption = new SelectDataDefinitionsDialogViewModel.MultiScopesSelectorInfoItem
                    {
                        IdScope = Guid.Empty,
                        Name = "All",
                        AccessionTypes = allAccessionTypes
                    };
                    multiScopesSelectorInfo.ListScopes.Add(allOption);

                    // Null accessions are skipped. Each distinct species id is resolved through
                    // CacheObject and sorted by scientific name, and this sorted order is the
                    // order of the species entries.
                    var speciesList = accessions
                        .Where(x => x != null)
                        .Select(x => x.IdSpecies)
                        .Distinct()
                        .Select(x => CacheObject.LoadTypeSpecies(x))
                        .OrderBy(x => x.ScientificName);
                    // If every species has the same genus, no separate genus entry is made;
                    // instead "All" takes that genus id as its scope.
                    if (speciesList.GroupBy(x => x.IdGenus).Count() == 1)
                    {
                        allOption.IdScope = speciesList.GroupBy(x => x.IdGenus).Select(x => x.Key).FirstOrDefault();
                    }
                    else
                    {
                        // With several genera, a genus entry is added only when it has more than
                        // one species. For example, two Solanum species plus one Capsicum species
                        // give one Solanum entry and no Capsicum entry.
                        foreach (var group in speciesList.GroupBy(x => x.IdGenus))
                        {
                            if (group.Count() > 1)
                            {
                                var genusLoaded = CacheObject.LoadTypeGenus(group.Key);
                                // A genus that CacheObject cannot load gets no entry, but its
                                // species are still listed below.
                                if (genusLoaded != null)
                                    multiScopesSelectorInfo.ListScopes.Add(new SelectDataDefinitionsDialogViewModel.MultiScopesSelectorInfoItem
                                    {
                                        IdScope = genusLoaded.Id,
                                        Name = genusLoaded.Name,
                                        SubName = null,
                                        AccessionTypes = accessions
                                            .Where(x => x != null && x.Species.IdGenus == genusLoaded.Id)
                                            .Select(x => x.Type)
                                            .Distinct()
                                            .ToArray(),
                                    });
                            }
                        }
                    }

                    foreach (var species in speciesList)
                    {
                        multiScopesSelectorInfo.ListScopes.Add(new SelectDataDefinitionsDialogViewModel.MultiScopesSelectorInfoItem
                        {
                            IdScope = species.Id,
                            Name = species.CommonName,
                            SubName = species.ScientificName,
                            AccessionTypes = accessions
                                .Where(x => x.IdSpecies == species.Id)
                                .Select(x => x.Type)
                                .Distinct()
                                .ToArray(),
                        });
                    }
                    Guid[] idDataDefinitions = null;
                    var lastFilterIdSpecies = (Guid?)null;
                    // The list holds more than two entries when there are at least two species.
                    // Then the scope last used for this trial is read from UICache, keyed by the
                    // trial id in "N" format. With one species the list is "All" plus that
                    // species, and the species is used.
                    if (multiScopesSelectorInfo.ListScopes.Count > 2)
                    {
                        lastFilterIdSpecies = UICache.Get<Guid?>("Trials.Dialog.LastCharacterizeScope.{0}", trialLoaded.Id.ToString("N"));
                    }
                    else
                    {
                        lastFilterIdSpecies = multiScopesSelectorInfo.ListScopes.Last().IdScope;
                    }
                    // With no remembered scope, no definitions are preloaded, so the picker opens
                    // even on a "Fast" call.
                    if (lastFilterIdSpecies.HasValue)
                    {
                        filterIdSpecies = lastFilterIdSpecies.Value;
                        try
                        {
                            // The remembered definitions are looked up for this scope, limited to
                            // the accession types of the accessions inside it.
                            idDataDefinitions = SelectDataDefinitionsDialogViewModel.GetDataDefinitionsSelecteds(
                                new Guid[] { filterIdSpecies },
                                ScopeType.Characterization,
                                accessions.Where(x => x != null && (filterIdSpecies == Guid.Empty || x.IdSpecies == filterIdSpecies || x.Species.IdGenus == filterIdSpecies))
                                .Select(x => x.Type).Distinct().ToArray());
                        }
                        catch (System.ServiceModel.FaultException ex)
                        {
                            // A service fault is shown and ends the whole flow before the picker
                            // opens.
                            NoahMessageBox.Show(ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, null, null, null, true);
                            return;
                        }
                    }

                    // The picker is skipped only when o is "Fast" and remembered definitions were
                    // found. An empty or missing set always opens it.
                    if (idDataDefinitions == null || idDataDefinitions.Length == 0 || (o as string) != "Fast")
                    {
                        var selectDataDefinitionsDialogContext = new SelectDataDefinitionsDialogViewModel
                        {
                            SelectorInfo = multiScopesSelectorInfo,
                            SelectedScope = lastFilterIdSpecies.HasValue ? multiScopesSelectorInfo.ListScopes.FirstOrDefault(x => x.IdScope == lastFilterIdSpecies.Value) : null,
                            ScopeType = ScopeType.Characterization
                        };
                        if (defaultDataDefinitions != null)
                        {
                            // When defaultDataDefinitions is set, the picker's check state comes
                            // from membership in that collection.
                            selectDataDefinitionsDialogContext.OverrideIsChecked = (idDataDefinition) => { return defaultDataDefinitions.Contains(idDataDefinition); };
                        }
                        var dialog = new SelectDataDefinitionsDialog(selectDataDefinitionsDialogContext);

                        dialog.Loaded += (object sender, RoutedEventArgs e) =>
                        {
                        };

                        dialog.Closing += (object sender, CancelEventArgs e) =>
                        {
                        };

                        dialog.ShowDialog();
                        // A result of false or null is a cancel, and nothing is loaded.
                        if (dialog.MyDialogResult != true) return;
                        idDataDefinitions = selectDataDefinitionsDialogContext.ListSelecteds();
                        // The chosen scope is stored for this trial only while the scope selector
                        // was visible. The same UICache key is read on the next call.
                        if (selectDataDefinitionsDialogContext.ScopesIsVisible)
                        {
                            filterIdSpecies = selectDataDefinitionsDialogContext.SelectedScope.IdScope;
                            UICache.Set("Trials.Dialog.LastCharacterizeScope.{0}",
                                filterIdSpecies,
                                trialLoaded.Id.ToString("N")
                                );
                        }
                    }
                    #endregion scope selector
                    // The definitions are those chosen in the picker, or, on a "Fast" call that
                    // skipped it, those remembered for the scope.
                    if (idDataDefinitions?.Length > 0)
                    {
                        // A second progress window is made for the download stage; it is shown
                        // modally at the end of this block.
                        progressDialog = ProgressDialog.Create(progress, Window);
                        progress.AllowClose = true;
                        Task.Run(async () =>
                        {
                            // The service object is disposed when the using block ends. That
                            // happens after the editor model has been built from it.
                            using (var svr = new NoahWebService.Service(ConfigurationManager.NoahGateway.Service))
                            {
                                // This token ties the background pedigree preload to this
                                // download, so it can be cancelled once the data has arrived.
                                var cancelSignal = Guid.NewGuid();
                                // The pedigree preload is started without being awaited, so it
                                // runs alongside the file write and the download.
                                Task.Run(async () => // load pedigree info to see if characterizations are correct
                                {
                                    await Global.ActionAsync(() =>
                                    {
                                        progressDialog.Close(progress);
                                        progress.Title = "Loading pedigree info...";
                                        progress.IsIndeterminate = true;
                                    });
                                    // The accessions of the tree's items that have a variety
                                    // (the fields have none).
                                    CacheObject.LoadAccessionPedigreeInfo(
                                        GetPlainList(TreeItems).Where(x => x.Data != null).Select(x => LoadAccessionByTreeItem(x))
                                        .Where(x => x != null).Select(x => x.Id).Distinct().ToArray(), cancelSignal);
                                    await Global.ActionAsync(() =>
                                    {
                                        progressDialog.Close(progress);
                                    });
                                });
                                // The gateway reads the accessions at AccessionLocation: the
                                // checked items' within the chosen scope are left there, alone.
                                var scopeAccessions = accessions
                                    .Where(x => x != null && (filterIdSpecies == Guid.Empty || x.IdSpecies == filterIdSpecies || x.Species.IdGenus == filterIdSpecies))
                                    .ToList();
                                // The accession files are written and awaited before the gateway
                                // is asked for data, because the gateway reads them from
                                // AccessionLocation.
                                await CacheObject.WriteAccessionFilesAsync(scopeAccessions);
                                // The progress window's cancellation token is passed, so closing
                                // that window can cancel the download.
                                var data = await svr.GetCharacterizationXDefinitionFileAsync(progressDialog.CancellationToken.Token, CacheObject.AccessionLocation, idDataDefinitions);
                                // Once the download returns, any pedigree loading still running
                                // for this call is cancelled.
                                CacheObject.CancelLoadAccessionPedigreeInfo(cancelSignal);
                                if (data?.Any() == true)
                                {
                                    // The editor model is built while the service connection is
                                    // still open, since it receives svr; the modifiers' and the
                                    // company's columns are added to it meanwhile.
                                    return SetupCharacterizationCustomColumns(CharacterizationDialogViewModel.Create(this.Window,
                                        true, data, svr, progressDialog.CancellationToken,
                                        null), scopeAccessions);
                                }
                            }
                            // When the download returns no rows, the task result is null and no
                            // editor is opened.
                            return null;
                        })
                        .ContinueWith((Task<CharacterizationDialogViewModel> t) => // UI thread, close progress window
                        {
                            Global.Action(() =>
                            {
                                progressDialog.Close(progress);
                                progress.IsIndeterminate = true;
                                // A failed download (or write of the accessions) is told.
                                if (t.IsFaulted)
                                {
                                    // A fault anywhere in the download task, including the
                                    // accession file write, is shown as the joined inner exception
                                    // messages.
                                    NoahMessageBox.Show(InnerMessages(t.Exception), NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                                }
                                else if (t.Result != null)
                                {
                                    // The editor ignores pedigree info unless
                                    // CharacterizationModifiersAddPedigree is set.
                                    t.Result.IgnorePedigreeInfo = !CharacterizationModifiersAddPedigree;
                                    // Each concept saved in the editor is passed back through
                                    // UpdateCharacterizationDataValues.
                                    t.Result.OnSaveConcept = (CharacterizationDialogViewModel.CharacterizationItem row) => {
                                        UpdateCharacterizationDataValues(row);
                                    };
                                    TreeViewEnabled = false;
                                    var dialog = new CharacterizationDialog(t.Result, Window);
                                    dialog.Configure(t.Result);
                                    dialog.Loaded += (object o2, RoutedEventArgs e2) => {
                                    };
                                    // Closing the editor re-enables the tree view through
                                    // Global.Action.
                                    dialog.Closing += (object o2, CancelEventArgs e2) => {
                                        Global.Action(() => { TreeViewEnabled = true; });
                                    };
                                    // The editor is shown modelessly, so this continuation goes on
                                    // without waiting for it to close.
                                    dialog.Show();
                                    TreeViewEnabled = true;
                                }
                            });
                            return t.Result;
                        })
                        .ContinueWith(async (Task<CharacterizationDialogViewModel> t) =>
                        {
                            // A last close of the progress window runs after the editor step, in
                            // case it is still open.
                            await Global.ActionAsync(() => { progressDialog.Close(progress); });
                        });
                        // The modal progress window blocks here until one of the continuations
                        // above closes it.
                        progressDialog.ShowDialog();
                    };
                });
            });
            // The first progress window blocks the caller until the collection stage's
            // continuation closes it.
            progressDialog.ShowDialog();
        }

        /// <summary>
        /// Checks varieties, plants and fruits whose pedigree matches the given parents, and
        /// unchecks those that don't match. Pedigree info is requested in the background first, and
        /// the matching runs (on the UI thread) once it is in.
        /// </summary>
        internal void SelectByMale(Guid? idFemale, Guid? idMale, IEnumerable<TrialTreeItem> trialItems)
        {
            var cancelSignal = Guid.NewGuid();
            var progressDialog = ProgressDialog.Create(progress, Window);
            // The delegate is declared as null first so the lambda can call itself for child
            // items.
            Action<Guid?, Guid?, IEnumerable<TrialTreeItem>> select = null;
            select = (idF, idM, items) =>
            {
                foreach (var item in items)
                {
                    // Only varieties, plants and fruits that resolve to an accession change state;
                    // any other item keeps its check state.
                    if (item.IsVariety || item.IsPlant || item.IsFruit)
                    {
                        var acc = LoadAccessionByTreeItem(item);
                        if (acc != null)
                        {
                            // The accession's own pedigree, or else the one the preload below
                            // put in the cache.
                            var pedigree = acc.PedigreeInfo ?? CacheObject.LoadAccessionPedigreeInfo(acc.Id);
                            // In effect an item is checked when any given parent matches. For
                            // example, with female A and male B, a pedigree with female A and male
                            // C is checked by the female branch. A missing pedigree never matches,
                            // so its item is unchecked.
                            if ((idF.HasValue && idM.HasValue) &&
                                (idF.Value == pedigree?.IdAccessionFemale && idM.Value == pedigree?.IdAccessionMale))
                                item.IsChecked = true;
                            else if (idF.HasValue && idF.Value == pedigree?.IdAccessionFemale)
                                item.IsChecked = true;
                            else if (idM.HasValue && idM.Value == pedigree?.IdAccessionMale)
                                item.IsChecked = true;
                            else
                                item.IsChecked = false;
                        }
                    }
                    // The recursion enters children of every item, matched or not, so nested
                    // plants and fruits are reached.
                    if (item.Items != null && item.Items.Count > 0)
                    {
                        select(idF, idM, item.Items);
                    }
                }
            };

            Task.Run(async () =>
            {
                await Global.ActionAsync(() =>
                {
                    progressDialog.Close(progress);
                    progress.Title = "Loading pedigree info...";
                    progress.IsIndeterminate = true;
                });
                // Pedigree info is requested for every tree item that has data and an accession,
                // not only for trialItems. This call is awaited in sequence before the matching
                // starts.
                CacheObject.LoadAccessionPedigreeInfo(
                    GetPlainList(TreeItems).Where(x => x.Data != null).Select(x => LoadAccessionByTreeItem(x)).Where(x => x != null).Select(x => x.Id).Distinct().ToArray(),
                    cancelSignal);
                await Global.ActionAsync(() =>
                {
                    progressDialog.Close(progress);
                    // The matching runs only after the preload returns, so lookups made through
                    // the cache can find the loaded pedigrees.
                    select(idFemale, idMale, trialItems);
                });
            });
        }
    }
}
