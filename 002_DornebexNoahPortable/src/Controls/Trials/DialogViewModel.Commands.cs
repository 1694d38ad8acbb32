/*
 * Builds the trial dialog's commands in the constructor and holds the helpers those commands call.
 * A trial load runs on a worker task behind a modal progress dialog. It fetches the trial from the
 * web service and sorts its item ids into the plant, fruit and data-collection dictionaries by
 * Kind. It then fetches characterization rows one species at a time into per-species slot tables,
 * builds lot nodes from all of this, and adds them to TreeItems on the UI thread. The progress
 * model's per-load cancel signal is checked between steps, and IsLoading and
 * IsLoadingCharacterizationColumns gate most commands' CanExecute. The other commands act on the
 * loaded tree: searching, selecting, filtering, selecting varieties of the same grade, opening
 * accessions or files, and editing characterization through a task chain that gathers accessions.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using File = System.IO.File;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Properties;
using Dornebex.Noah.Portable.Tools.Behavior;
using Dornebex.Noah.Portable.Tools.Commands;
using NW = Dornebex.Noah.Portable.NoahWebService;
using CharacterizationRow = Dornebex.Noah.Portable.NoahWebService.CharacterizationTableRow;

namespace Dornebex.Noah.Portable.Controls.Trials {
    public partial class DialogViewModel : BaseModel {

        #region Attributes

        private bool keepChecks = false;
        private TrialItem selectedTrialItem = null;
        private bool previousAutocheck = false;
        private bool treeViewEnabled = true;

        /// <summary>
        /// Trial item ids whose Kind is neither fruit nor data collection, plus the trial's own id,
        /// are stored here with null values during a load. Each load clears and refills the
        /// dictionary and hands it to every lot node it builds, so the nodes see the current
        /// trial's ids.
        /// </summary>
        private readonly Dictionary<Guid, TrialTreeItem> treePlants = new Dictionary<Guid, TrialTreeItem>();
        /// <summary>
        /// Ids of trial items whose Kind is exactly "fruit". Like treePlants, each load refills it
        /// and passes it to the lot nodes.
        /// </summary>
        private readonly Dictionary<Guid, TrialTreeItem> treeFruits = new Dictionary<Guid, TrialTreeItem>();
        /// <summary>
        /// Ids of "data collection" items. Besides going to the lot nodes, its keys stand in for a
        /// characterization row's item list when that list is empty, so such a row reaches every
        /// data-collection item.
        /// </summary>
        private readonly Dictionary<Guid, TrialTreeItem> treeDataCollection = new Dictionary<Guid, TrialTreeItem>();

        /// <summary>
        /// One instance serves every trial load and the edit-characterization chain. Each
        /// LoadTrialCommand run builds a new progress dialog around it with ProgressDialog.Create.
        /// </summary>
        private readonly ProgressDialogViewModel progress = new ProgressDialogViewModel();

        // The grade picker's handler of the last select same, which the next one replaces.
        private EventHandler<DualLabelTreeViewPickerSelectionChangedEventArgs> selectSameGradeChanged;

        #endregion Attributes

        /// <summary>
        /// Each command is created with two delegates: the CanExecute test first and the action
        /// second. After each command, the AddPropertyDependency calls name the properties its test
        /// reads, such as IsLoading and IsLoadingCharacterizationColumns, which most commands
        /// require to be false.
        /// </summary>
        public DialogViewModel() {
            // The modifier flags start from saved settings and are written back when toggled.
            CharacterizationModifiersAddDenominations = Settings.Default.CharacterizationModifiersAddDenominations;
            CharacterizationModifiersAddSummaryCharacteristics = Settings.Default.CharacterizationModifiersAddSummaryCharacteristics;
            CharacterizationModifiersAddPedigree = Settings.Default.CharacterizationModifiersAddPedigree;

            // Only the flag is flipped here. A trial load passes its current value to each lot
            // node it builds.
            ChangeShowVarietyPositionCommand = new SimpleCommand(
                    _ => true,
                    _ => {
                        ShowVarietyPosition = !ShowVarietyPosition;
                    }
                );

            CollapseSubitemsCommand = new SimpleCommand(
                    _ => true,
                    _ => {
                        // Every variety node in the flattened tree is collapsed. Non-variety nodes
                        // keep their state.
                        foreach (var ti in GetPlainList(TreeItems, 0, int.MaxValue)) {
                            if (ti.IsVariety) {
                                ti.IsExpanded = false;
                            }
                        }
                    }
                );

            // This is the reverse of CollapseSubitemsCommand over the same flattened list. Variety
            // nodes are expanded, and every other node keeps its state.
            UncollapseSubitemsCommand = new SimpleCommand(
                    _ => true,
                    _ => {
                        foreach (var ti in GetPlainList(TreeItems, 0, int.MaxValue)) {
                            if (ti.IsVariety) {
                                ti.IsExpanded = true;
                            }
                        }
                    }
                );

            // Flips ShowRepetition. The command is always enabled and ignores its parameter.
            ChangeShowRepetitionCommand = new SimpleCommand(
                    _ => true,
                    _ => {
                        ShowRepetition = !ShowRepetition;
                    }
                );


            // Enabled only while IsFiltered is true. Only the top level of TreeItems is visited,
            // so a client node nested deeper keeps the ItemsUI it was given.
            UndoFilteringCommand = new SimpleCommand(
                    (o) => IsFiltered,
                    (o) => {

                        // open all client level
                        foreach (var ti in TreeItems) {
                            if (ti.IsClient) {
                                // The full child list is restored. Filtering only ever replaces
                                // ItemsUI, never Items.
                                ti.ItemsUI = ti.Items;
                            }
                        }

                        // Clearing the flag makes this command's own test false again, through its
                        // IsFiltered dependency.
                        IsFiltered = false;
                    });

            UndoFilteringCommand.AddPropertyDependency("IsFiltered", this);

            // Does nothing until a trial has loaded. The file browser opens modeless with Show,
            // for the Trial object type and the loaded trial's id, so the trial dialog stays
            // usable while it is open.
            OpenFilesCommand = new SimpleCommand(
                    o => true,
                    o => {
                        if (trialLoaded != null) {
                            var dialog = new FileBrowser.Dialog(FileBrowser.ObjectType.Trial, trialLoaded.Id, null, null, null, null, true);
                            dialog.Loaded += delegate (object oo, RoutedEventArgs ee) { };
                            dialog.Closing += delegate (object oo, System.ComponentModel.CancelEventArgs ee) { };
                            dialog.Show();
                        }
                    }
                );

            // A code passed as the parameter takes precedence over TrialToLoad. Loading is refused
            // while any load is in progress.
            LoadTrialCommand = new SimpleCommand(
                    o => !String.IsNullOrEmpty(o as string ?? TrialToLoad) && !IsLoadingCharacterizationColumns && !IsLoading,
                    o => {
                        // IsLoading is set first, so that resetting the flags below starts no
                        // rebuild of its own (their setters skip it while a load runs).
                        IsLoading = true;

                        // These flags are reset before the worker starts, and the worker reads
                        // them while filtering rows.
                        ShowPlants = ShowDataCollection = ShowFruits = false;

                        // The code is fixed in a local before the worker starts. Both the worker
                        // and the fault handler use it, so a later edit of TrialToLoad changes
                        // neither the code being loaded nor the error text being matched.
                        string codeToLoad = o as string ?? TrialToLoad;
                        // An error left on TrialToLoad by an earlier load is dropped. A failed
                        // load may add it again in the continuation below.
                        base.RemoveError("TrialToLoad");

                        // Each load gets a fresh signal, and every cancellation check below
                        // compares against it. A cancel meant for an earlier load does not stop
                        // this one.
                        Guid cancelSignal = Guid.NewGuid();

                        // The signal is stored on the progress model before the dialog is created
                        // over it, with Window as owner. The dialog is shown only at the end of
                        // the command, after the worker has been started.
                        this.progress.CancelSignal = cancelSignal;
                        ProgressDialog progressDialog = ProgressDialog.Create(this.progress, Window);

                        // The web service client lives for the whole worker body and is passed on
                        // to each lot node, so it is disposed only after the last node has been
                        // built. An exception anywhere in the body faults the task, and the
                        // ContinueWith below handles it.
                        Task task1 = Task.Run(async delegate () {
                            using (NoahWebServiceClient nws = Global.CreateWebServiceClient()) {

                                NW.Trial trial = nws.LoadTrial(
                                    CACHE_SIGNATURE,
                                    new TrialSpecification {
                                        Code = codeToLoad,
                                    });

                                // The message built here is one of the texts the fault handler
                                // compares against, so a missing trial puts its error on
                                // TrialToLoad when InnerMessages is set. Example: code "T-1" gives
                                // "A trial with code 'T-1' isn't found", which matches the third
                                // comparison.
                                if (trial == null) {
                                    throw new KeyNotFoundException(string.Format("A trial with code '{0}' isn't found", codeToLoad));
                                }

                                // The current selection is captured before the tree is rebuilt. It
                                // is put back at the end only when autocheck is set.
                                HashSet<TrialItem> checkedItems = selectedItems;

                                // On cancel the dialog is hidden and the task returns. Work done
                                // up to that point stays, for example treetrial and the cleared
                                // dictionaries once past those steps.
                                if (this.progress.IsCancellationRequested(cancelSignal)) {
                                    // Hiding the dialog and calling LoadTrialWasCancelled run
                                    // together on the UI thread. The return then ends the task
                                    // without a fault, so the continuation takes no action.
                                    Global.Action(() => {
                                        progressDialog.Hide();
                                        LoadTrialWasCancelled();
                                    });

                                    return;
                                }

                                // converts the the trial in a tree structure
                                this.progress.SignalUpdate(cancelSignal, "Classifying data...");

                                // The wrapper's Items are the lots, and each lot's Items are the
                                // trial items. Every id set and the species list below read
                                // through this two-level shape.
                                ObservableTrial wrapper = new ObservableTrial(trial);
                                // treetrial is replaced here, before any later cancellation point.
                                treetrial = wrapper;

                                // These sets are filled once here. This method then passes them,
                                // without changing them, to the characterization request and to
                                // every lot node.
                                var accessions = new HashSet<Guid>();
                                var varieties = new HashSet<Guid>();
                                var denominations = new HashSet<Guid>();
                                var locations = new HashSet<Guid>();

                                // The dictionaries are fields reused across loads, so the previous
                                // trial's ids are dropped before the Kind pass refills them. They
                                // are cleared after treetrial has already been replaced.
                                treePlants.Clear();
                                treeFruits.Clear();
                                treeDataCollection.Clear();

                                // The distinct ids across the items of all lots are gathered here.
                                // These sets feed the characterization request and every tree
                                // node.
                                wrapper.Items.SelectMany(kk => kk.Items.Where(x => x.IdAccession.HasValue).Select(x => x.IdAccession.Value)).Distinct().ForEach(x => accessions.Add(x));
                                wrapper.Items.SelectMany(kk => kk.Items.Where(x => x.IdVariety.HasValue).Select(x => x.IdVariety.Value)).Distinct().ForEach(x => varieties.Add(x));
                                wrapper.Items.SelectMany(kk => kk.Items.Where(x => x.IdDenomination.HasValue).Select(x => x.IdDenomination.Value)).Distinct().ForEach(x => denominations.Add(x));
                                wrapper.Items.SelectMany(kk => kk.Items.Where(x => x.IdLocation.HasValue).Select(x => x.IdLocation.Value)).Distinct().ForEach(x => locations.Add(x));

                                // The trial's own id is registered as a plant key, so treePlants
                                // is never empty after this line.
                                treePlants[trial.Id] = null;

                                // When the service returns no item list, only the trial's own id
                                // is registered, in treePlants.
                                if (trial.Items != null) {
                                    foreach (var row in trial.Items) {
                                        // Kind is compared exactly and is case-sensitive. Any
                                        // other value, including null, counts as a plant.
                                        if ("fruit".Equals(row.Kind)) {
                                            treeFruits[row.Id] = null;
                                        } else if ("data collection".Equals(row.Kind)) {
                                            treeDataCollection[row.Id] = null;
                                        } else {
                                            treePlants[row.Id] = null;
                                        }
                                    }
                                }

                                if (ShowPlants && treePlants.Count == 0) {
                                    if (treeFruits.Count == 0) {
                                        ShowDataCollection = true;
                                    } else {
                                        ShowFruits = true;
                                        ShowDataCollection = false;
                                    }
                                }

                                if (this.progress.IsCancellationRequested(cancelSignal)) {
                                    Global.Action(() => {
                                        progressDialog.Hide();
                                        LoadTrialWasCancelled();
                                    });

                                    return;
                                }

                                // Species ids come from the trial items' IdSpecies values. The
                                // HashSet drops repeats, so the label lookup receives each species
                                // once.
                                this.progress.SignalUpdate(cancelSignal, "Listing species...");
                                var idsSpecies = new HashSet<Guid>(
                                    wrapper.Items.SelectMany(x => x.Items.Where(i => i.IdSpecies.HasValue).Select(i => i.IdSpecies.Value))
                                    );

                                // Labels whose characterization type has no code are dropped, so
                                // they never reach the column maps.
                                var speciesLabelsBySpecies = (from ct in CacheObject.ListSpeciesLabels(idsSpecies)
                                                              where ct.CharacterizationTypeLite.Code != null
                                                              select ct).ToArray();
                                // For each species, this maps each characterization type to that
                                // species' label. It drives the species loop below, and its values
                                // decide which labels fill the three column maps.
                                var speciesCTs = new Dictionary<Guid, Dictionary<SpeciesCharacterizationType, SpeciesLabelLite>>();

                                // Holds the types of all species together, one entry each by the
                                // type's own equality. This array, and the two filtered arrays
                                // built from it, are also handed to every lot node.
                                var cts = speciesLabelsBySpecies.Where(x => x.CharacterizationTypeLite.Code != null).Select(x => x.CharacterizationTypeLite).Distinct().ToArray();
                                var ctsIfFruits = cts.Where(x => !x.IsEquals(SpeciesCharacterizationType.Peel)).ToArray();
                                var ctsIfNotFruits = cts.Where(x => !x.IsEquals(SpeciesCharacterizationType.Fruits)).ToArray();

                                // Every label that passed the Code filter lands here once. As an
                                // array it becomes the labels argument of each lot node.
                                var labelList = new HashSet<SpeciesLabelLite>();

                                // These three maps go from type to label across all species. The
                                // species loop writes them with identical keys and values, so for
                                // a given type the three ContainsKey tests below always agree.
                                Dictionary<SpeciesCharacterizationType, SpeciesLabelLite> mapMainCharacters = new Dictionary<SpeciesCharacterizationType, SpeciesLabelLite>();
                                Dictionary<SpeciesCharacterizationType, SpeciesLabelLite> mapSummaryCharacteristics = new Dictionary<SpeciesCharacterizationType, SpeciesLabelLite>();
                                Dictionary<SpeciesCharacterizationType, SpeciesLabelLite> mapPedigree = new Dictionary<SpeciesCharacterizationType, SpeciesLabelLite>();

                                // Nested as species id, then slot number, then type, leading to
                                // the chosen row. The whole structure is a new object for each
                                // load and goes to each lot node.
                                var speciesTables = new Dictionary<Guid, Dictionary<int, Dictionary<SpeciesCharacterizationType, CharacterizationRow>>>();

                                if (this.progress.IsCancellationRequested(cancelSignal)) {
                                    Global.Action(() => {
                                        progressDialog.Hide();
                                        LoadTrialWasCancelled();
                                    });

                                    return;
                                }

                                // One pass over the labels groups them by species and collects
                                // them in labelList. A species with no label never gets an entry
                                // here, so no characterization rows are requested for it.
                                foreach (var slb in speciesLabelsBySpecies) {
                                    if (!speciesCTs.ContainsKey(slb.IdSpecies)) {
                                        speciesCTs[slb.IdSpecies] = new Dictionary<SpeciesCharacterizationType, SpeciesLabelLite>();
                                    }
                                    // Add throws if one species carries two labels for the same
                                    // characterization type.
                                    speciesCTs[slb.IdSpecies].Add(slb.CharacterizationTypeLite, slb);

                                    labelList.Add(slb);
                                }

                                // The entries are copied to a list so that the count is known up
                                // front. Example: with three species the messages read "(1 / 3)",
                                // "(2 / 3)" and "(3 / 3)", because speciesCT is incremented before
                                // the message is built.
                                var speciesCTsList = speciesCTs.ToList();
                                var speciesCount = speciesCTsList.Count;
                                var speciesCT = 0;

                                foreach (var speciesEntry in speciesCTsList) {
                                    if (this.progress.IsCancellationRequested(cancelSignal)) {
                                        Global.Action(() => {
                                            progressDialog.Hide();
                                            LoadTrialWasCancelled();
                                        });

                                        return;
                                    }

                                    speciesCT++;

                                    var idSpecies = speciesEntry.Key;
                                    this.progress.SignalUpdate(cancelSignal, string.Concat("Listing species' characteristics (", speciesCT, " / ", speciesCount, ")..."));

                                    // speciesTables is new for each load, and species ids are
                                    // unique keys of speciesCTs. So this branch creates the entry
                                    // on each species' first and only visit.
                                    if (!speciesTables.ContainsKey(idSpecies)) {
                                        speciesTables[idSpecies] = new Dictionary<int, Dictionary<SpeciesCharacterizationType, CharacterizationRow>>();
                                    }

                                    // Each request names one species but all accessions and
                                    // varieties of the whole trial. The scope and the related flag
                                    // come from the trial, and a missing related flag is read as
                                    // false.
                                    Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupSpecification2 spec = new Dornebex.Noah.Portable.NoahWebService.CharacterizationGroupSpecification2();
                                    spec.IdSpecies = new Guid[] { idSpecies };
                                    spec.IdAccessions = accessions.ToArray();
                                    spec.IdSpeciesVarieties = varieties.ToArray();
                                    spec.ScopeType = trial.IdCharacterizationScopeType;
                                    spec.IncludeRelated = trial.CharacterizationRelated.GetValueOrDefault();

                                    // All four inclusion flags are set on every request. The
                                    // pedigree handling below reads the varietals and husbands
                                    // that the returned rows carry.
                                    GetCharacterizationValueFilter gcvf = new GetCharacterizationValueFilter();
                                    gcvf.CollectVarietals = true;
                                    gcvf.IncludeSummaryDescription = true;
                                    gcvf.IncludePedigree = true;
                                    gcvf.IncludeVarietyDescription = true;
                                    // .Result blocks this background thread until the call
                                    // returns, one species at a time.
                                    CharacterizationRow[] cd_rows = nws.GetCharacterizationTableBySpecificationAndAccessionsAsync(CACHE_SIGNATURE, spec, gcvf, null).Result;

                                    // Maps trial item id to a dictionary of type to row, for the
                                    // current species only. It is rebuilt for each species.
                                    var table = new Dictionary<Guid, Dictionary<SpeciesCharacterizationType, CharacterizationRow>>();

                                    // Despite the accession names, these three maps are keyed by
                                    // trial item id (key.Key), and for each item the last flagged
                                    // row wins.
                                    var accessionMainCharacters = new Dictionary<Guid, CharacterizationRow>();
                                    var accessionSummaryCharacteristics = new Dictionary<Guid, CharacterizationRow>();
                                    var accessionPedigree = new Dictionary<Guid, CharacterizationRow>();

                                    if (cd_rows != null) {
                                        foreach (var rr in cd_rows) {
                                            // A row with a null or empty value array is skipped
                                            // before it reaches any map.
                                            if (rr.Row.Values == null || rr.Row.Values.Length == 0) {
                                                continue;
                                            }

                                            bool idEmpty = rr.TrialItemIds == null || rr.TrialItemIds.Length == 0;

                                            // A characterization row that names no trial items is
                                            // applied to every data-collection item. So
                                            // treeDataCollection must already be filled by the
                                            // Kind pass above before this loop runs.
                                            IEnumerable<Guid> idEnum = idEmpty ? (IEnumerable<Guid>)treeDataCollection.Keys : rr.TrialItemIds;

                                            foreach (var id in idEnum) {
                                                // The item is looked up in the raw trial, not in the
                                                // wrapper, to learn whether it is a fruit.
                                                TrialItem trialItem = trial.ItemById(id);

                                                // With plants shown, fruit items are passed over,
                                                // and with fruits shown, the other items are. With
                                                // neither flag set, every item is kept.
                                                if ((ShowPlants && trialItem.IsFruit()) || (ShowFruits && !trialItem.IsFruit())) {
                                                    continue;
                                                }

                                                // The key pairs the item id with the concept id, but
                                                // only the item id indexes the table. Rows of
                                                // different concepts for one item therefore share a
                                                // single inner dictionary, and per type the first
                                                // row stored wins.
                                                var key = new KeyValuePair<Guid, Guid?>(id, rr.IdCharacterizationConcepts);
                                                if (!table.ContainsKey(key.Key)) {
                                                    table[key.Key] = new Dictionary<SpeciesCharacterizationType, CharacterizationRow>();
                                                }

                                                {
                                                    // A group code that TryParse cannot read, or that
                                                    // ConvertCTStructToEnum does not map, ends up under
                                                    // the Unknown type. Such rows then share one Unknown
                                                    // entry per item, and the first one stored wins.
                                                    SpeciesCharacterizationType ctStruct = null;
                                                    SpeciesCharacterizationType.TryParse(rr.Row.Concept.GroupCode, out ctStruct);

                                                    var ct = ConvertCTStructToEnum(ctStruct) ?? SpeciesCharacterizationType.Unknown;

                                                    // Rows flagged as accession main characters skip the
                                                    // per-type table and are kept once per item. A later
                                                    // flagged row for the same item replaces an earlier
                                                    // one.
                                                    if (!rr.AccessionMainCharacters.GetValueOrDefault()) {
                                                        if (!table[key.Key].ContainsKey(ct)) {
                                                            table[key.Key].Add(ct, rr);
                                                        }
                                                    } else {
                                                        accessionMainCharacters[key.Key] = rr;
                                                    }
                                                }

                                                // The summary and pedigree flags are tested apart
                                                // from the main-characters flag, so one row can be
                                                // stored in two or three maps at once.
                                                if (rr.AccessionSummaryCharacteristics.GetValueOrDefault()) {
                                                    accessionSummaryCharacteristics[key.Key] = rr;
                                                }

                                                if (rr.AccessionPedigree.GetValueOrDefault()) {
                                                    accessionPedigree[key.Key] = rr;
                                                }
                                            }
                                        }
                                    }

                                    // These maps are shared by all species. A later species
                                    // overwrites an earlier one's label for the same type.
                                    foreach (var ct in cts) {
                                        // This TryGetValue takes only the key and returns the
                                        // label or null. Types this species lacks leave the maps
                                        // as they are.
                                        var slb = speciesEntry.Value.TryGetValue(ct);
                                        if (slb != null) {
                                            mapMainCharacters[ct] = slb;
                                            mapSummaryCharacteristics[ct] = slb;
                                            mapPedigree[ct] = slb;
                                        }
                                    }
                                    // Slot 0 holds main characters, 1 the summary characteristics
                                    // and 2 the pedigree. The slots are recreated for each species
                                    // entry. Within one species every item row writes to the same
                                    // slot keys, so the last item row in the table wins for each
                                    // type.
                                    speciesTables[idSpecies][0] = new Dictionary<SpeciesCharacterizationType, CharacterizationRow>();
                                    speciesTables[idSpecies][1] = new Dictionary<SpeciesCharacterizationType, CharacterizationRow>();
                                    speciesTables[idSpecies][2] = new Dictionary<SpeciesCharacterizationType, CharacterizationRow>();

                                    // Each entry pairs a trial item id with the rows found for it,
                                    // by type. The placeholders below are built anew for each
                                    // entry.
                                    foreach (var rows in table) {
                                        if (this.progress.IsCancellationRequested(cancelSignal)) {
                                            Global.Action(() => {
                                                progressDialog.Hide();
                                                LoadTrialWasCancelled();
                                            });

                                            return;
                                        }

                                        // An item counts as fruit only when its rows hold a Fruits
                                        // entry. A Peel entry, or neither, leaves it on the
                                        // non-fruit list.
                                        bool isFruit = false;
                                        if (rows.Value.ContainsKey(SpeciesCharacterizationType.Fruits)) {
                                            isFruit = true;
                                        } else if (rows.Value.ContainsKey(SpeciesCharacterizationType.Peel)) {
                                            isFruit = false;
                                        }

                                        // ctsIfFruits leaves out Peel and ctsIfNotFruits leaves
                                        // out Fruits, so an item never gets both columns.
                                        var ctsForThis = isFruit ? ctsIfFruits : ctsIfNotFruits;

                                        CharacterizationRow emptyMainCharacters = null;
                                        CharacterizationRow emptySummaryCharacteristics = null;
                                        CharacterizationRow emptyPedigree = null;

                                        // The types come from the whole trial, not from this
                                        // species alone. A type labelled only by another species
                                        // is skipped until that species has added it to the maps.
                                        // Example: with species A processed before B, a B-only
                                        // type is absent while A's rows are handled and present
                                        // for B's rows.
                                        foreach (var ct in ctsForThis) {
                                            if (mapMainCharacters.ContainsKey(ct)) {
                                                // A type outside these three makes `continue` act on
                                                // the enclosing foreach. The summary and pedigree
                                                // checks below are then skipped for that type as
                                                // well.
                                                switch (ct.ToString()) {
                                                    // The cases compare string forms, so a type matches
                                                    // when its ToString equals that of one of the listed
                                                    // types.
                                                    case string s when s == SpeciesCharacterizationType.MainFruitCharacters.ToString():
                                                    case string s2 when s2 == SpeciesCharacterizationType.MainPlantCharacters.ToString():
                                                    case string s3 when s3 == SpeciesCharacterizationType.PeelProperties.ToString():
                                                        break;

                                                    default:
                                                        continue;
                                                }

                                                if (rows.Value.ContainsKey(ct)) {
                                                    speciesTables[idSpecies][0][ct] = rows.Value[ct];
                                                } else {
                                                    // The placeholder is built at most once per item row
                                                    // and then shared by every missing main type of that
                                                    // row. Its concept comes from the first missing
                                                    // type, and building it costs one service call.
                                                    if (emptyMainCharacters == null) {
                                                        // The placeholder is tied to the item id (rows.Key)
                                                        // and carries only the concept of the label's
                                                        // IdConcept, fetched through the service client.
                                                        // IdConcept.Value throws when the label has no
                                                        // concept id.
                                                        emptyMainCharacters = new CharacterizationRow(rows.Key, null,
                                                            new NW.CharacterizationRow(
                                                                new CharacterizationConcept(null, nws.CacheLoadConcept(signature: CACHE_SIGNATURE, idConcept: mapMainCharacters[ct].IdConcept.Value))));
                                                    }
                                                    speciesTables[idSpecies][0][ct] = emptyMainCharacters;
                                                }
                                            }

                                            if (mapSummaryCharacteristics.ContainsKey(ct)) {
                                                // The same `continue` rule applies here: a type
                                                // outside these three also skips the pedigree block
                                                // below.
                                                switch (ct.ToString()) {
                                                    case string s when s == SpeciesCharacterizationType.MorphologicalDescriptors.ToString():
                                                    case string s2 when s2 == SpeciesCharacterizationType.DescriptionOfTheVariety.ToString():
                                                    case string s3 when s3 == SpeciesCharacterizationType.VarietyDescription.ToString():
                                                        break;

                                                    default:
                                                        continue;
                                                }

                                                // This is reset for each type, so a value from an
                                                // earlier type never carries over into this one.
                                                bool byAccession = false;

                                                if (rows.Value.ContainsKey(ct)) {
                                                    speciesTables[idSpecies][1][ct] = rows.Value[ct];
                                                    // When the item has its own row, ByAccession follows
                                                    // that row's VarietyDescription flag. A null row or
                                                    // null Row gives false.
                                                    byAccession = rows.Value[ct] != null && rows.Value[ct].Row != null ? rows.Value[ct].Row.VarietyDescription : false;
                                                } else {
                                                    // With no own row, the item falls back to its
                                                    // accession's summary row. That row is marked as
                                                    // coming from the accession.
                                                    if (accessionSummaryCharacteristics.ContainsKey(rows.Key)) {
                                                        speciesTables[idSpecies][1][ct] = accessionSummaryCharacteristics[rows.Key];
                                                        byAccession = true;
                                                    } else {
                                                        if (emptySummaryCharacteristics == null) {
                                                            emptySummaryCharacteristics = new CharacterizationRow(rows.Key, null,
                                                                new NW.CharacterizationRow(
                                                                    new CharacterizationConcept(null, nws.CacheLoadConcept(signature: CACHE_SIGNATURE, idConcept: mapSummaryCharacteristics[ct].IdConcept.Value))));
                                                        }
                                                        speciesTables[idSpecies][1][ct] = emptySummaryCharacteristics;
                                                    }
                                                }

                                                // The flag is written on the stored object itself. A
                                                // shared placeholder or a shared accession row keeps
                                                // whatever value the last write gave it.
                                                speciesTables[idSpecies][1][ct].ByAccession = byAccession;
                                            }

                                            if (mapPedigree.ContainsKey(ct)) {
                                                switch (ct.ToString()) {
                                                    case string s when s == SpeciesCharacterizationType.GroupPedigree.ToString():
                                                    case string s2 when s2 == SpeciesCharacterizationType.Pedigree.ToString():
                                                        break;

                                                    default:
                                                        continue;
                                                }

                                                // Pedigree follows the same order as the summary
                                                // block: the item's own row first, then the item's
                                                // flagged pedigree row, then a shared placeholder.
                                                bool byAccession = false;

                                                if (rows.Value.ContainsKey(ct)) {
                                                    speciesTables[idSpecies][2][ct] = rows.Value[ct];
                                                    // For pedigree, a row counts as by-accession when it
                                                    // carries varietals.
                                                    byAccession = rows.Value[ct] != null && rows.Value[ct].Row != null ? rows.Value[ct].Row.Varietals != null : false;
                                                } else {
                                                    if (accessionPedigree.ContainsKey(rows.Key)) {
                                                        speciesTables[idSpecies][2][ct] = accessionPedigree[rows.Key];
                                                        byAccession = true;
                                                    } else {
                                                        if (emptyPedigree == null) {
                                                            emptyPedigree = new CharacterizationRow(rows.Key, null,
                                                                new NW.CharacterizationRow(
                                                                    new CharacterizationConcept(null, nws.CacheLoadConcept(signature: CACHE_SIGNATURE, idConcept: mapPedigree[ct].IdConcept.Value))));
                                                        }
                                                        speciesTables[idSpecies][2][ct] = emptyPedigree;
                                                    }
                                                }

                                                speciesTables[idSpecies][2][ct].ByAccession = byAccession;

                                                // prow is whichever row slot 2 now holds for the
                                                // type: the item's own row, the borrowed one, or the
                                                // placeholder. Only rows with varietals are touched.
                                                var prow = speciesTables[idSpecies][2][ct];
                                                if (prow != null && prow.Row != null && prow.Row.Varietals != null) {
                                                    foreach (var varietal in prow.Row.Varietals) {
                                                        if (varietal.CharacterizationConcepts_Varietal_Husbands != null && varietal.CharacterizationConcepts_Varietal_Husbands.Length > 0) {
                                                            // Husbands are sorted in place by IdVarietalHusband,
                                                            // and a missing id compares as the type's default
                                                            // value. The sort changes the row object held in the
                                                            // table.
                                                            Array.Sort(varietal.CharacterizationConcepts_Varietal_Husbands, delegate (NW.VarietalHusband a, NW.VarietalHusband b) {
                                                                return a.IdVarietalHusband.GetValueOrDefault().CompareTo(b.IdVarietalHusband.GetValueOrDefault());
                                                            });
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.progress.IsCancellationRequested(cancelSignal)) {
                                    Global.Action(() => {
                                        progressDialog.Hide();
                                        LoadTrialWasCancelled();
                                    });

                                    return;
                                }

                                // Column histories are rebuilt for this dialog on every load. The
                                // edit command later calls ShowHistory on this instance.
                                this.progress.SignalUpdate(cancelSignal, "Loading columns histories...");
                                columnHistories = new ColumnHistories(this);
                                columnHistories.Load();

                                // The label set is frozen into an array once, and the same array
                                // is passed to every lot node.
                                var labels = labelList.ToArray();

                                if (this.progress.IsCancellationRequested(cancelSignal)) {
                                    Global.Action(() => {
                                        progressDialog.Hide();
                                        LoadTrialWasCancelled();
                                    });

                                    return;
                                }

                                // Starts empty and is handed to each lot node. After the nodes are
                                // built, its values become ListDataDefinitions, which the edit
                                // dialog later receives.
                                var speciesDataDefinitions = new Dictionary<NW.SpeciesLite, SpeciesDataDefinitions>();
                                // The trial's settings, before its tree is built: the picker's
                                // default data definitions, the recoded names, and the levels its
                                // varieties have (which the fields only add to).
                                defaultDataDefinitions = trial.Configuration?.DefaultDataDefinitions != null
                                    ? new HashSet<Guid>(trial.Configuration.DefaultDataDefinitions)
                                    : null;
                                // Read from the trial on the worker thread, before any node is
                                // built.
                                UseRecoding = trial.UseRecoding;
                                HasPlants = HasFruits = HasDataCollection = false;
                                // The tree (made again where a reload left none) is emptied and
                                // refilled on the UI thread, each field built on this worker
                                // thread. trialLoaded, the title and the loading flags change only
                                // afterwards.
                                Global.Action(() => {
                                    if (TreeItems == null) {
                                        TreeItems = new ObservableCollection<TrialTreeItem>();
                                    } else {
                                        TreeItems.Clear();
                                    }
                                });

                                this.progress.SignalUpdate(cancelSignal, "Generating UI data...");
                                // Each lot node is built on this worker thread from the service
                                // client, the tables, the three Kind dictionaries and TreeItems
                                // itself, and is then queued to the UI thread to be added. A
                                // cancel between lots leaves the lots added so far in the tree.
                                foreach (var lot in wrapper.Items) {
                                    if (this.progress.IsCancellationRequested(cancelSignal)) {
                                        Global.Action(() => {
                                            progressDialog.Hide();
                                            LoadTrialWasCancelled();
                                        });

                                        return;
                                    }

                                    TrialTreeItem treeLot = new TrialTreeItem(this.progress, cancelSignal, this, nws, lot, wrapper, this.ShowVarietyPosition, speciesTables, ctsIfFruits, ctsIfNotFruits, progressDialog, this.ShowPlants, this.ShowFruits, this.ShowDataCollection, treetrial, checkedItems, speciesDataDefinitions, labels, accessions, varieties, denominations, locations, mapMainCharacters, mapSummaryCharacteristics, mapPedigree, treePlants, treeFruits, treeDataCollection, TreeItems);
                                    // treeLot is declared inside the loop body, so each queued
                                    // action adds its own node.
                                    Global.Action(() => TreeItems.Add(treeLot));
                                }
                                // Closing here releases the ShowDialog call at the end of the
                                // command. Until then the UI waits on the progress dialog.
                                progressDialog.Close();

                                // The trial's data, which the window's panel shows.
                                var trialSpecies = CacheObject.LoadTypeSpecies(trial.IdSpecies ?? Guid.Empty);
                                // The final state changes go to the UI thread together, after the
                                // progress dialog has been closed.
                                Global.Action(delegate () {
                                    IsLoadingCharacterizationColumns = false;

                                    trialLoaded = trial;
                                    // Crop is turned into text with ?., so a missing crop leaves
                                    // that field null.
                                    TrialInfo = new TrialData { Species = trialSpecies?.CommonName, CreatedAt = trial.CreatedAt, Technical = trial.Technical, Season = trial.Season, Type = trial.Type, Time = trial.Time, Cycle = trial.Cycle, Crop = trial.Crop?.ToString(), State = trial.State, Goal = trial.Goal };
                                    ListDataDefinitions = new ObservableCollection<SpeciesDataDefinitions>(speciesDataDefinitions.Select(x => x.Value));

                                    Title = string.Format("Trial - {0}", Global.GetTrialItemLabel(trialLoaded, null, true));

                                    // autocheck is reset after every successful load, so a
                                    // restored selection applies only once.
                                    if (autocheck) {
                                        // checkedItems is the selection captured before the
                                        // rebuild. It is written back only when autocheck was set
                                        // at the time this block runs.
                                        SelectedItems = checkedItems;
                                    }
                                    autocheck = false;

                                    // IsLoading is cleared last, after trialLoaded and the data
                                    // are in place, so a command that tests both sees a finished
                                    // load.
                                    IsLoading = false;
                                });
                            }
                        }
                        ).ContinueWith(async t1 => {
                            // Only faults are handled. A cancelled load already hid the dialog and
                            // returned normally.
                            if (t1.IsFaulted) {
                                // The stored exception is the task's AggregateException. The
                                // UI-thread block below tests it for a wrapped FaultException.
                                LoadingException = t1.Exception;
                                Global.Log(LoadingException);
                                // GetBaseException reaches the innermost exception. So the
                                // KeyNotFoundException thrown for a missing code gives its own
                                // message here, not the aggregate's.
                                string message = LoadingException.GetBaseException().Message;
                                if (InnerMessages != null) {
                                    // The error is attached to TrialToLoad only when InnerMessages
                                    // is set and the message equals one of these texts. The
                                    // comparison ignores case.
                                    if (("Sequence contains no elements".Equals(message, StringComparison.InvariantCultureIgnoreCase)) ||
                                        ("Element index is out of range; Parameter name: index".Equals(message, StringComparison.InvariantCultureIgnoreCase)) ||
                                        (string.Format("A trial with code '{0}' isn't found", codeToLoad).Equals(message, StringComparison.InvariantCultureIgnoreCase))) {

                                        // The error text comes from InnerMessages applied to the
                                        // whole exception, not from the matched message.
                                        AddError("TrialToLoad", InnerMessages(LoadingException));
                                    }
                                }

                                Global.Action(() => {
                                    // Closing the dialog releases the ShowDialog call at the end
                                    // of the command. Both loading flags are cleared, so the load
                                    // commands pass their tests again.
                                    progressDialog.Close();
                                    IsLoading = false;
                                    IsLoadingCharacterizationColumns = false;

                                    // A FaultException wrapped in the aggregate is reported as a
                                    // connection problem rather than a trial error.
                                    if (LoadingException is AggregateException && ((AggregateException)LoadingException).InnerException is FaultException) {
                                        NoahMessageBox.Show("Reset the internet connection, if you can't reconnect again press the button to login.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Warning);
                                    }
                                });
                            }
                        });

                        // Reached after the task has started, so the worker may already be running
                        // when the dialog appears. The command returns only once the worker or the
                        // fault handler closes the dialog.
                        progressDialog.ShowDialog();
                    });

            // These three dependencies match the three properties that LoadTrialCommand's test
            // reads.
            LoadTrialCommand.AddPropertyDependency("TrialToLoad", this);
            LoadTrialCommand.AddPropertyDependency("IsLoading", this);
            LoadTrialCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            CancelLoadTrialCommand = new SimpleCommand(
                    o => true,
                    o => {
                        // Removes any error a failed load left on TrialToLoad.
                        RemoveError("TrialToLoad");
                        // Cancelling puts back the code of the loaded trial, if any. Otherwise the
                        // typed text is kept.
                        TrialToLoad = trialLoaded == null ? TrialToLoad : trialLoaded.Code;
                    }
                );

            OpenListTrialsCommand = new SimpleCommand(
                    o => !IsLoadingCharacterizationColumns && !IsLoading,
                    o => {
                        // A parameter that is not a Guid array passes null to the list dialog. The
                        // list dialog is modal and owned by the trial window.
                        List.Dialog dialog = new Trials.List.Dialog(o as Guid[]) {
                            Owner = Window
                        };

                        dialog.Loaded += delegate (object oo, RoutedEventArgs ee) { };
                        dialog.Closing += delegate (object oo, System.ComponentModel.CancelEventArgs ee) {
                            // The chosen trial is loaded through LoadTrialCommand, so the same
                            // guards apply.
                            if (dialog.MyDialogResult.GetValueOrDefault()) {
                                // The selected trial's code is passed as the command parameter, so
                                // TrialToLoad is not written here.
                                string code = dialog.Data.SelectedItem.Code;

                                if (LoadTrialCommand.CanExecute(code)) {
                                    LoadTrialCommand.Execute(code);
                                }
                            }
                        };

                        dialog.ShowDialog();
                    }
                );

            OpenListTrialsCommand.AddPropertyDependency("IsLoading", this);
            OpenListTrialsCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            // Enabled only once a tree with at least one top-level node exists. Only the top-level
            // nodes get the new check value here.
            SelectAllCommand = new SimpleCommand(
                    o => TreeItems != null && TreeItems.Count > 0,
                    o => {
                        // The parameter is converted to a boolean, and a null parameter unchecks
                        // everything.
                        bool check = Convert.ToBoolean(o);
                        foreach (var ti in TreeItems) {
                            ti.IsChecked = check;
                        }
                    }
                );

            SelectAllCommand.AddPropertyDependency("TreeItems", this);

            OpenEditCharacterizationLogCommand = new SimpleCommand(
                    o => true,
                    o => {
                        // The log file is per user, named by the user id in "N" format. Nothing
                        // happens when the file does not exist.
                        string logPath = global::System.IO.Path.Combine(Global.GetLocalDataDirectory(), string.Format("TrialEditCharacterization{0}.log.txt", Global.User.Id.ToString("N")));
                        if (File.Exists(logPath)) {
                            Process.Start(logPath);
                        }
                    }
                );

            // Needs a loaded trial and no load in progress. The edit dialog and a three-step task
            // chain start together. The chain fills selecteds and accessions, and its last step
            // clears IsLoading.
            EditCharacterizationCommand = new SimpleCommand(
                    o => trialLoaded != null && !IsLoadingCharacterizationColumns && !IsLoading,
                    o => {
                        // Holds the id of the one client location whose items are checked. It
                        // stays null when none is checked.
                        Guid? currentIdTrialItem = null;
                        foreach (var item in TreeItems) {
                            if (!item.IsClient) {
                                continue;
                            }

                            // An undetermined (null) check counts as checked. Checked items from
                            // two different client locations stop the edit.
                            if (item.IsChecked.GetValueOrDefault(true)) {
                                // Example: with clients A and B both checked or undetermined, A is
                                // recorded first, B then differs, and the message is shown. The
                                // command returns before IsLoading is set.
                                if (currentIdTrialItem.HasValue && currentIdTrialItem.Value != item.Id) {
                                    NoahMessageBox.Show("Please select items only from one trial location", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                                    return;
                                } else {
                                    currentIdTrialItem = item.Id;
                                }
                            }
                        }

                        // determines the trial item's longcode to be displayed as the dialog's subtitle
                        string title = string.Empty;
                        // If nothing is checked, currentIdTrialItem stays null, no item matches
                        // and the subtitle stays empty.
                        var ti2 = trialLoaded.Items.Where(x => x.Id == currentIdTrialItem).FirstOrDefault();
                        if (ti2 != null) {
                            title = Global.GetTrialItemLabel(trialLoaded, ti2, true);
                        }

                        // Starts as an empty List. The chain either replaces it with one
                        // location's checked items or lets ListCheckedItems add to it.
                        IEnumerable<TrialTreeItem> selecteds = new List<TrialTreeItem>();

                        // The chain's second step fills this list, and its third step trims it.
                        List<Dornebex.Noah.Portable.NoahWebService.Accession> accessions = new List<Dornebex.Noah.Portable.NoahWebService.Accession>();
                        Guid filterIdSpecies = Guid.Empty;

                        bool abort = false;

                        // Setting IsLoading disables this command and the other guarded commands
                        // until the chain's last step clears it on the UI thread.
                        IsLoading = true;
                        ProgressDialog progressDialog = null;

                        // The edit dialog opens while the task chain below is still filling
                        // selecteds and accessions. The Closing handler reads selecteds at close
                        // time, so it sees the list as the task below leaves it (a selected field's
                        // checked items, or those of every field).
                        Global.ActionAsync(() => {
                            EditCharacterizationDialog dialog = new EditCharacterizationDialog();
                            // The dialog gets the data definitions gathered by the last trial
                            // load.
                            dialog.ViewModel.ListDataDefinitions = ListDataDefinitions;
                            dialog.Loaded += delegate (object oo, RoutedEventArgs ee) { };

                            dialog.Closing += delegate (object oo, System.ComponentModel.CancelEventArgs ee) {
                                // abort is never set in this command, so saving depends only on
                                // the dialog result.
                                if (!abort && dialog.MyDialogResult.GetValueOrDefault()) {
                                    // Set before the save task starts, so the guarded commands
                                    // stay disabled while the columns load.
                                    IsLoadingCharacterizationColumns = true;

                                    Task.Run(delegate () {
                                        // The dialog's history is saved before any column is
                                        // loaded.
                                        dialog.ViewModel.SaveAllHistory();

                                        foreach (var tta in selecteds) {
                                            if (tta.SpeciesDataDefinitions != null) {
                                                // Columns load only for items whose definitions
                                                // include the species chosen in the dialog and have
                                                // a characterization id and data.
                                                if (tta.SpeciesDataDefinitions[dialog.ViewModel.LabelsSpecies] != null) {
                                                    if (tta.SpeciesDataDefinitions[dialog.ViewModel.LabelsSpecies].IdCharacterization != Guid.Empty) {
                                                        if (tta.SpeciesDataDefinitions[dialog.ViewModel.LabelsSpecies].Data != null) {

                                                            LoadCharacterizationValueEntry(tta, tta.SpeciesDataDefinitions[dialog.ViewModel.LabelsSpecies].Data, dialog);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // On success only IsLoadingCharacterizationColumns is
                                        // cleared. The column histories built at load time are
                                        // then shown.
                                        Global.Action(delegate () {
                                            IsLoadingCharacterizationColumns = false;
                                            columnHistories.ShowHistory(signature: CACHE_SIGNATURE, null);
                                        });

                                    }).ContinueWith(t => {
                                        // A fault in saving or loading shows InnerMessages' text
                                        // when that delegate is set, or else the exception's own
                                        // message, and clears both flags.
                                        if (t.Exception != null) {
                                            Global.Dispatcher.Invoke(delegate () {
                                                string message = t.Exception.Message;
                                                if (InnerMessages != null) {
                                                    message = InnerMessages(t.Exception);
                                                }

                                                NoahMessageBox.Show(message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);

                                                IsLoading = false;
                                                IsLoadingCharacterizationColumns = false;
                                            });
                                        }
                                    });
                                }
                            };

                            dialog.ShowDialog();
                        });

                        // The first step creates the progress dialog on the UI thread and waits
                        // for that, then scans the top-level client nodes for checked items.
                        Task.Run(async () => {
                            await Global.ActionAsync(async () => {
                                progressDialog = ProgressDialog.Create(progress, Window, true);
                            });

                            foreach (TrialTreeItem item in TreeItems) {
                                if (!item.IsClient) {
                                    continue;
                                }

                                // A selected client location contributes all of its checked items
                                // and ends the scan. Otherwise the checked items of every location
                                // are gathered.
                                if (item.IsSelected) {
                                    selecteds = GetCheckedItems(item);
                                    break;
                                } else {
                                    ListCheckedItems(item, selecteds);
                                }
                            }
                        })
                        .ContinueWith(t => {
                            // The progress total counts distinct trial items, not tree nodes.
                            int total = selecteds.GroupBy(x => x.Data.IdTrialItem).Count();
                            string message = "Listing accessions...";

                            {
                                // ii counts every item passed to f, including those whose
                                // accession was already loaded. The queued updates capture ii
                                // itself, not its value, so a message may show a later count than
                                // the one current when it was queued.
                                int ii = 0;
                                using (NoahWebServiceClient nws = Global.CreateWebServiceClient()) {

                                    Task.Run(() => {
                                        progress.SignalUpdate(loadingCancelSignal, string.Concat(message, (string.Concat("\n", ii, " / ", total))));
                                    });

                                    // Ids of the accessions already loaded in this run. f returns
                                    // early for any item whose accession is here.
                                    HashSet<Guid> retrievedAccessions = new HashSet<Guid>();

                                    void f(TrialTreeItem treeItem) {
                                        ii++;

                                        Task.Run(() => {
                                            progress.SignalUpdate(loadingCancelSignal, string.Concat(message, (string.Concat("\n", ii, " / ", total))));
                                        });

                                        TrialTreeItem item = treeItem;

                                        if (item.Data.IdAccession.HasValue) {
                                            // Each accession is loaded once, however many tree
                                            // items point at it.
                                            bool contains = retrievedAccessions.Contains(item.Data.IdAccession.Value);

                                            if (contains) {
                                                return;
                                            }

                                            // Each new accession is loaded from the cache and
                                            // appended, once per distinct id.
                                            accessions.Add(CacheObject.LoadAccession(item.Data.IdAccession.Value));

                                            progress.SignalUpdate(loadingCancelSignal, "Listing accessions... " + retrievedAccessions.Count);

                                            // The count is tested before the id is added. The
                                            // flush therefore fires on the first accession (0 %
                                            // 1000 is 0) and then on every 1000th.
                                            if (retrievedAccessions.Count % 1000 == 0)
                                            {
                                                Global.ExecuteAsyncCompressTask(CacheObject.FlushCacheFilesAsync(), signature: DialogViewModel.CACHE_SIGNATURE);
                                            }
                                            retrievedAccessions.Add(item.Data.IdAccession.Value);
                                        }
                                    }

                                    // Items are taken in order of their trial item id, so the
                                    // counter advances in that order.
                                    foreach (TrialTreeItem item in selecteds
                                        .OrderBy(x => x.Data.IdTrialItem)) {
                                        f(item);
                                    }
                                    // The final flush is awaited so the cache files are written
                                    // before the list is reconciled.
                                    CacheObject.FlushCacheFilesAsync(true).Wait();
                                }
                            }
                        })
                        .ContinueWith(t2 => {
                            // The ids of every loaded accession form the starting set.
                            HashSet<Guid> idsAccession = new HashSet<Guid>();
                            if (accessions != null) {
                                foreach (var item in accessions) {
                                    idsAccession.Add(item.Id);
                                }
                            }

                            // The checked and unchecked items of all top-level client locations
                            // are separated, not only the items gathered for the dialog.
                            List<TrialTreeItem> itemsChecked = new List<TrialTreeItem>();
                            List<TrialTreeItem> itemsUnchecked = new List<TrialTreeItem>();
                            foreach (TrialTreeItem item in TreeItems) {
                                if (!item.IsClient) {
                                    continue;
                                }

                                SeparateCheckedUnchecked(item, itemsChecked, itemsUnchecked);
                            }

                            // total counts both lists, which ii walks in one run. Example: with
                            // 150 checked and 80 unchecked items, updates go out at 100 and 200 of
                            // 230.
                            int total = itemsChecked.Count + itemsUnchecked.Count;
                            string message = "Adding accessions... ";

                            int ii = 0;
                            // Checked items add their accession ids and unchecked items then
                            // remove theirs. An accession reached from both a checked and an
                            // unchecked item therefore ends up excluded.
                            foreach (var item in itemsChecked) {
                                // Progress is reported only every 100 items to limit the number of
                                // queued updates.
                                if (++ii % 100 == 0) {
                                    Task.Run(() => {
                                        progress.SignalUpdate(loadingCancelSignal, string.Concat(message, string.Concat(ii, " / ", total), "\n", item.Data.LongCode));
                                    });
                                }

                                if (item.Data.IdAccession.HasValue) {
                                    idsAccession.Add(item.Data.IdAccession.Value);
                                }
                            }
                            foreach (var item in itemsUnchecked) {
                                if (++ii % 100 == 0) {
                                    Task.Run(() => {
                                        progress.SignalUpdate(loadingCancelSignal, string.Concat(message, string.Concat(ii, " / ", total), "\n", item.Data.LongCode));
                                    });
                                }

                                if (item.Data.IdAccession.HasValue) {
                                    idsAccession.Remove(item.Data.IdAccession.Value);
                                }
                            }

                            // ToList gives a copy, so removing from accessions inside the loop is
                            // allowed. Only accessions whose ids survived above are kept.
                            foreach (Accession item in accessions.ToList()) {
                                if (!idsAccession.Contains(item.Id)) {
                                    accessions.Remove(item);
                                }
                            }
                        })
                        .ContinueWith(t3 => {
                            Global.Action(() => {
                                // IsLoading is cleared on the UI thread after the chain ends,
                                // whether or not earlier steps faulted.
                                IsLoading = false;
                            });
                        });
                    }
                );

            EditCharacterizationCommand.AddPropertyDependency("TreeItems", this);
            EditCharacterizationCommand.AddPropertyDependency("IsLoading", this);
            EditCharacterizationCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            // Needs a loaded trial and a non-empty search text. DoSearch reports whether anything
            // matched, and a miss puts "Not found" on the Search field.
            SearchCommand = new SimpleCommand(
                    o => trialLoaded != null && !String.IsNullOrEmpty(Search) && !IsLoading && !IsLoadingCharacterizationColumns,
                    o => {
                        RemoveError("Search");
                        bool found = DoSearch(Search, TreeItems);

                        if (!found) {
                            AddError("Search", "Not found");
                        }
                    }
                );

            SearchCommand.AddPropertyDependency("Search", this);
            SearchCommand.AddPropertyDependency("IsLoading", this);
            SearchCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            // Cancelling only clears the Search error. The search text stays.
            CancelSearchCommand = new SimpleCommand(
                    o => true,
                    o => {
                        RemoveError("Search");
                    }
                );

            // Follows the same pattern as SearchCommand, for the SelectPlants field.
            // DoSelectPlantsOrFruits is asked for plants only.
            SelectPlantsCommand = new SimpleCommand(
                    o => trialLoaded != null && !String.IsNullOrEmpty(SelectPlants) && !IsLoading && !IsLoadingCharacterizationColumns,
                    o => {
                        RemoveError("SelectPlants");
                        bool found = DoSelectPlantsOrFruits(TreeItems, selectPlants: true, selectFruits: false);

                        if (!found) {
                            AddError("SelectPlants", "Not found");
                        }
                    }
                );

            SelectPlantsCommand.AddPropertyDependency("SelectPlants", this);
            SelectPlantsCommand.AddPropertyDependency("IsLoading", this);
            SelectPlantsCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);
            SelectPlantsCommand.AddPropertyDependency("ShowPlants", this);

            CancelSelectPlantsCommand = new SimpleCommand(
                    o => true,
                    o => {
                        RemoveError("SelectPlants");
                    }
                );

            // The fruit counterpart of SelectPlantsCommand, with only the fruits flag set.
            SelectFruitsCommand = new SimpleCommand(
                    o => trialLoaded != null && !String.IsNullOrEmpty(SelectFruits) && !IsLoading && !IsLoadingCharacterizationColumns,
                    o => {
                        RemoveError("SelectFruits");
                        bool found = DoSelectPlantsOrFruits(TreeItems, selectPlants: false, selectFruits: true);

                        if (!found) {
                            AddError("SelectFruits", "Not found");
                        }
                    }
                );

            SelectFruitsCommand.AddPropertyDependency("SelectFruits", this);
            SelectFruitsCommand.AddPropertyDependency("IsLoading", this);
            SelectFruitsCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);
            SelectFruitsCommand.AddPropertyDependency("ShowFruits", this);

            CancelSelectFruitsCommand = new SimpleCommand(
                    o => true,
                    o => {
                        RemoveError("SelectFruits");
                    }
                );

            // The parameter names the modifier to flip and is compared ignoring case. Any other
            // value, or null, changes nothing.
            ChangeCharacterizationModifiersCommand = new SimpleCommand(
                    o => true,
                    o => {
                        // Each toggle is saved to settings at once, so it carries over to the next
                        // session.
                        if ("AddSummaryCharacteristics".Equals(o as string, StringComparison.InvariantCultureIgnoreCase)) {
                            CharacterizationModifiersAddSummaryCharacteristics = !CharacterizationModifiersAddSummaryCharacteristics;
                            Settings.Default.CharacterizationModifiersAddSummaryCharacteristics = CharacterizationModifiersAddSummaryCharacteristics;
                            Settings.Default.Save();
                        } else if ("AddPedigree".Equals(o as string, StringComparison.InvariantCultureIgnoreCase)) {
                            CharacterizationModifiersAddPedigree = !CharacterizationModifiersAddPedigree;
                            Settings.Default.CharacterizationModifiersAddPedigree = CharacterizationModifiersAddPedigree;
                            Settings.Default.Save();
                        } else if ("AddDenominations".Equals(o as string, StringComparison.InvariantCultureIgnoreCase)) {
                            CharacterizationModifiersAddDenominations = !CharacterizationModifiersAddDenominations;
                            Settings.Default.CharacterizationModifiersAddDenominations = CharacterizationModifiersAddDenominations;
                            Settings.Default.Save();
                        }
                    }
                );

            OpenAccessionCommand = new SimpleCommand(
                    o => !IsLoadingCharacterizationColumns && !IsLoading,
                    o => {
                        // Only variety nodes can open an accession.
                        if (!(o is TrialTreeItem item) || !item.IsVariety) {
                            return;
                        }

                        string accessionCode = null;

                        // The item's own accession is tried first. Its code stays null when the
                        // cache returns no accession.
                        if (item.Data.IdAccession.HasValue) {
                            accessionCode = CacheObject.LoadAccession(item.Data.IdAccession.Value)?.Code;
                        }

                        // A denomination is used only when its variety links exactly one
                        // accession. Zero or several accessions leave the code null and nothing
                        // opens.
                        if (accessionCode == null && item.Data.IdDenomination.HasValue) {
                            var denomination = CacheObject.LoadDenomination(item.Data.IdDenomination.Value);
                            // These are the accessions linked to the denomination's variety.
                            var aids = CacheObject.ListVarietyZAccessions(denomination.IdVarietyZ);
                            
                            if (aids != null && aids.Length == 1)
                            {
                                accessionCode = CacheObject.LoadAccession(aids[0])?.Code;
                            }
                        }

                        if (accessionCode == null)
                        {
                            return;
                        }

                        // The accession dialog is modal. The code is handed to it from its Loaded
                        // handler, after the window exists.
                        var dialog = new Accessions.Dialog();

                        // The handler removes itself on first run, so the accession loads once
                        // even if Loaded fires again.
                        RoutedEventHandler loadEvent = null;
                        loadEvent = delegate (object o2, RoutedEventArgs e2) {
                            dialog.Loaded -= loadEvent;

                            // The load runs only if the accession dialog's command allows it.
                            // Otherwise the dialog opens with just the code filled in.
                            dialog.ViewModel.AccessionToLoad = accessionCode;
                            if (dialog.ViewModel.LoadAccessionCommand.CanExecute(null)) {
                                dialog.ViewModel.LoadAccessionCommand.Execute(null);
                            }
                        };

                        dialog.Closing += delegate (object o2, System.ComponentModel.CancelEventArgs e2) { };
                        dialog.Loaded += loadEvent;

                        dialog.ShowDialog();
                    }
                );

            OpenAccessionCommand.AddPropertyDependency("TreeItems", this);
            OpenAccessionCommand.AddPropertyDependency("IsLoading", this);
            OpenAccessionCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            SelectNodeCommand = new SimpleCommand(
                    (o) => {
                        return !IsLoadingCharacterizationColumns && !IsLoading;
                    },
                    (o) => {
                        TrialTreeItem item = o as TrialTreeItem;
                        if (item == null) {
                            return;
                        }

                        // Selection goes through the SelectedItem property. A parameter that is
                        // not a tree node is ignored.
                        SelectedItem = item;
                    }
                );

            SelectNodeCommand.AddPropertyDependency("IsLoading", this);
            SelectNodeCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            // Offered on varieties with an accession alone: a field has no species or grade of its
            // own, and the search reads the variety's accession.
            SelectSameCommand = new SimpleCommand(
                    (o) => {
                        // The parameter must be a variety node that is also an accession. Because
                        // && short-circuits, the cast after ?. runs only once the first tests have
                        // passed.
                        return !IsLoadingCharacterizationColumns && !IsLoading && (o as TrialTreeItem)?.IsVariety == true && ((TrialTreeItem)o).IsAccession;
                    },
                    (o) => {
                        var item = o as TrialTreeItem;
                        if (item == null) {
                            return;
                        }

                        // The node is selected and the selection panel shown at once. The grade
                        // search itself waits until a grade is picked.
                        SelectedItem = item;
                        base.RemoveError("IsSelectionListBoxVisible");
                        IsSelectionListBoxVisible = true;

                        // IdSpecies.Value requires the node to carry a species.
                        var labels = Global.ListSpeciesLabels(item.Data.IdSpecies.Value);
                        // FirstOrDefault followed by a property access requires a
                        // MorphologicalDescriptors label for the species. Without one, this line
                        // throws.
                        var idCharacterizationGroup = labels.Where(x => x.CharacterizationTypeLite.Code == "MorphologicalDescriptors").FirstOrDefault().IdSpeciesCharacterization;

                        // idScope stays null unless the node is a denomination or an accession.
                        // The handler below captures it and puts it into the request's filter.
                        Guid? idScope = null;
                        // When the item is both a denomination and an accession, the accession's
                        // species overwrites the scope.
                        if (item.IsDenomination) {
                            Dornebex.Noah.Portable.NoahWebService.Denomination denomination = CacheObject.LoadDenomination(item.Data.IdDenomination.Value);
                            Dornebex.Noah.Portable.NoahWebService.VarietyZ variety = CacheObject.LoadVarietyZ(denomination.IdVarietyZ);
                            idScope = variety.IdSpecies;
                        }
                        if (item.IsAccession) {
                            AccessionLite accession = CacheObject.LoadAccessionLite(item.Data.IdAccession.Value);
                            idScope = accession.IdSpecies;
                        }

                        // The grade list is fetched for the parent item's id when there is one, or
                        // else for the species. Its scope is the first concept of the node's
                        // characterization row, not idScope.
                        CharacterizationValueLiteResult[] listCharacterizationValue = Global.ClassCapture.ListVarietiesByCharacterizationValue(CACHE_SIGNATURE,
                            idSpecies: item.Data.IdParentItem ?? item.Data.IdSpecies, idCharacterizationGroup: idCharacterizationGroup.Value, idSpeciesCharacterization: null, idScope: item.Data.CharacterizationRow.Row.Concept?.Concept?.FirstOrDefault()?.Id);

                        ((NWPicker)(item.Control.ControlCharacterizationGrade)).DisplayMemberPath = "Code";
                        ((NWPicker)(item.Control.ControlCharacterizationGrade)).ValuePath = "Id";
                        ((NWPicker)(item.Control.ControlCharacterizationGrade)).ItemsSource = listCharacterizationValue;

                        ((NWPicker)(item.Control.ControlCharacterizationGrade)).SelectionChanged -= selectSameGradeChanged;
                        // The previously stored handler is detached from this node's picker, and
                        // the field then holds the new handler, which is attached once built.
                        selectSameGradeChanged = delegate (object sender, DualLabelTreeViewPickerSelectionChangedEventArgs e) {
                            // A cleared picker starts no search.
                            if (((NWPicker)(item.Control.ControlCharacterizationGrade)).SelectedValue == null) {
                                return;
                            }
                            base.RemoveError("IsSelectionListBoxVisible");

                            // The change cache is emptied, so only this search's results get
                            // applied.
                            ListSelectionChangeCache.Clear();

                            // A picker with no value gives grade 0.
                            int gradeValue = ((NWPicker)(item.Control.ControlCharacterizationGrade)).Value.GetValueOrDefault();

                            RequestAccessionIds request = new RequestAccessionIds();
                            request.CancelSignalGuid = Guid.NewGuid();
                            request.QueryItems = false;
                            request.Filter = new FilterSpecification();
                            request.Filter.OpenTestScopeType = null;
                            request.Filter.FamilySpecies = null;
                            request.Filter.IdScope = idScope;
                            request.Filter.IncludeRelated = false;
                            request.Filter.IdHarvestMaster = null;
                            // The lower and upper limits are both the chosen grade, so only an
                            // exact grade matches.
                            request.Filter.GradeRange = new GradeRange2Int { LimitSup_Op = "<=", LimitSup_Value1 = gradeValue, LimitInf_Op = ">=", LimitInf_Value1 = gradeValue };
                            request.Filter.CharacterizationFilter = new DataFilter();

                            // The request's signal is registered as unfinished before the worker
                            // starts.
                            CancelationRequests[request.CancelSignalGuid.Value] = false;

                            System.Threading.Tasks.Task.Run(() => {
                                List<TrialTreeItem> selectionItems = new List<TrialTreeItem>();

                                {
                                    foreach (TrialTreeItem selectionItem in ListSelectionItems) {
                                        // Only accession and denomination label rows take part in
                                        // the selection change.
                                        if (!"AccessionLabel".Equals(selectionItem.Label, StringComparison.InvariantCultureIgnoreCase) &&
                                            !"DenominationLabel".Equals(selectionItem.Label, StringComparison.InvariantCultureIgnoreCase)) {

                                            continue;
                                        }

                                        selectionItems.Add(selectionItem);
                                    }
                                }

                                {
                                    List<Guid> listSameIdScope = new List<Guid>();
                                    List<Guid> accessionList = new List<Guid>();
                                    AccessionLite accession = null;
                                    using (NoahWebServiceClient nws = Global.CreateWebServiceClient()) {


                                        FilterSpecification fs = new FilterSpecification();

                                        // The same exact-grade range is sent here as strings.
                                        fs.GradeRange = new GradeRange2String {
                                            LimitSup_Op = "<=",
                                            LimitSup_Value1 = gradeValue.ToString(),
                                            LimitInf_Op = ">=",
                                            LimitInf_Value1 = gradeValue.ToString()
                                        };

                                        fs.CharacterizationFilter = new DataFilter();
                                        fs.ScopeType = trialLoaded.IdCharacterizationScopeType;
                                        fs.IncludeRelated = trialLoaded.CharacterizationRelated;
                                        // The node's accession is loaded through the service. Its
                                        // IdScope becomes the only characterization concept, both
                                        // in the filter and in the call below.
                                        accession = nws.CacheLoadAccessionLite(signature: DialogViewModel.CACHE_SIGNATURE, idAccession: item.Data.IdAccession.Value);
                                        listSameIdScope.Add(accession.IdScope);
                                        fs.IdCharacterizationConcepts = listSameIdScope.ToArray<Guid>();

                                        // The candidates: the accessions of the tree's varieties.
                                        Guid[] collectionIdAccession = selectionItems.Where(x => x.Data.IdAccession.HasValue).Select(x => x.Data.IdAccession.Value).Distinct().ToArray();
                                        // The cache manager takes the filter, the concept ids and
                                        // the candidate accessions, and each id it yields is added
                                        // to accessionList.
                                        IEnumerable<Guid> enumIdCost = WebCacheManager.ProcessGetIdAccessionByCharacterizationGradeRange(CACHE_SIGNATURE,
                                            fs, listSameIdScope.ToArray(), collectionIdAccession);
                                        foreach (Guid collectionIdCost1 in enumIdCost) {
                                            accessionList.Add(collectionIdCost1);
                                        }
                                    }
                                    // This runs on the worker thread. SelectSameGrade posts the
                                    // check changes to the UI thread itself.
                                    SelectSameGrade(selectionItems, accessionList);
                                }

                                // The request is marked finished only after the cache has been
                                // filled.
                                CancelationRequests[request.CancelSignalGuid.Value] = true;
                            });
                        };
                        ((NWPicker)(item.Control.ControlCharacterizationGrade)).SelectionChanged += selectSameGradeChanged;
                    });

            SelectSameCommand.AddPropertyDependency("IsLoading", this);
            SelectSameCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            FastCharacterizeCommand = new SimpleCommand(
                   (o) => {
                       return !IsLoadingCharacterizationColumns && !IsLoading;
                   },
                   (o) => {
                       // Only a menu item whose DataContext is a tree node starts anything, and
                       // the rest runs on a worker task.
                       if (o is System.Windows.Controls.MenuItem) {
                           object dataContext = ((System.Windows.Controls.MenuItem)o).DataContext;
                           if (dataContext is TrialTreeItem) {
                               var item = (TrialTreeItem)dataContext;
                               Task.Run(async () => {
                                   // guess based on scope
                                   Guid idScope = Guid.Empty;

                                   NW.AccessionType? accessionType = null;
                                   Dornebex.Noah.Portable.NoahWebService.Accession accession = null;

                                   // A denomination is tried before the node's accession, so a
                                   // node with both takes the denomination path.
                                   if (item.Data.IdDenomination.HasValue) {
                                       Dornebex.Noah.Portable.NoahWebService.Denomination denomination = CacheObject.LoadDenomination(item.Data.IdDenomination.Value);
                                       Dornebex.Noah.Portable.NoahWebService.VarietyZ variety = CacheObject.LoadVarietyZ(denomination.IdVarietyZ);
                                       var idsAccession = CacheObject.ListVarietyZAccessions(denomination.IdVarietyZ);

                                       // With exactly one linked accession, that accession decides
                                       // scope and type. Otherwise the variety's species is used
                                       // as scope and no accession type is sent.
                                       if (idsAccession != null && idsAccession.Length == 1) {
                                           accession = CacheObject.LoadAccession(idsAccession[0]);
                                       } else {
                                           idScope = variety.IdSpecies;
                                       }
                                   } else if (item.Data.IdAccession.HasValue) {
                                       accession = CacheObject.LoadAccession(item.Data.IdAccession.Value);
                                   }

                                   // An accession found by either path sets the scope to its
                                   // species and supplies its type.
                                   if (accession != null) {
                                       idScope = accession.IdSpecies;
                                       accessionType = accession.Type;
                                   }

                                   // The list starts null, so here the selection dialog always
                                   // provides the definitions.
                                   Guid[] idDataDefinitions = null;

                                   if (idDataDefinitions == null || idDataDefinitions.Length == 0) {
                                       await Global.ActionAsync(() => {
                                           // An unset scope is sent as null rather than as a
                                           // one-element array, and the accession type is sent
                                           // only when one was found.
                                           SelectDataDefinitionsDialogViewModel selectDataDefinitionsDialogContext = new SelectDataDefinitionsDialogViewModel {
                                               IdScopes = idScope == Guid.Empty ? null : new Guid[] { idScope },
                                               ScopeType = NW.ScopeType.Characterization,
                                               AccessionTypes = accessionType != null ? new NW.AccessionType[] { accessionType.Value } : null
                                           };

                                           var dialog = new SelectDataDefinitionsDialog(selectDataDefinitionsDialogContext);
                                           dialog.Loaded += delegate (object oo, RoutedEventArgs ee) { };
                                           // Characterization starts only when the user chose at
                                           // least one definition and pressed OK. The scope passed is the
                                           // accession's species when an accession was found.
                                           dialog.Closing += async delegate (object oo, CancelEventArgs ee) {
                                               // The selection is read on every close, but
                                               // characterization starts only on OK with a
                                               // non-empty selection.
                                               idDataDefinitions = selectDataDefinitionsDialogContext.ListSelecteds();
                                               if (dialog.MyDialogResult == true && idDataDefinitions != null && idDataDefinitions.Length > 0) {
                                                   await CharacterizeTreeItemAsync(item, idDataDefinitions, accession != null ? accession.IdSpecies : idScope);
                                               }
                                           };

                                           // The dialog is modeless, so the task returns once it
                                           // is shown. Characterization is then started from the
                                           // Closing handler.
                                           dialog.Show();
                                       });

                                       return;
                                   }
                               });
                           }
                       }
                   });

            FastCharacterizeCommand.AddPropertyDependency("IsLoading", this);
            FastCharacterizeCommand.AddPropertyDependency("IsLoadingCharacterizationColumns", this);

            ShowScanDialogCommand = new SimpleCommand(
                    o => {
                        return true;
                    },
                    o => {
                        // The callback receives the scanned code. Each field's command runs only
                        // if its CanExecute allows, so a scan before a trial is loaded only fills
                        // the fields.
                        ScanBarcodeDialog.Show(Window, code => {
                            // A null parameter feeds the scanned code to all three fields in turn.
                            // A named parameter feeds only the matching field.
                            if (o == null || o as string == "Search") {
                                Search = code;

                                if (SearchCommand.CanExecute(null)) {
                                    SearchCommand.Execute(null);
                                }
                            }

                            if (o == null || o as string == "SelectPlants") {
                                SelectPlants = code;

                                if (SelectPlantsCommand.CanExecute(null)) {
                                    SelectPlantsCommand.Execute(null);
                                }
                            }

                            if (o == null || o as string == "SelectFruits") {
                                SelectFruits = code;

                                if (SelectFruitsCommand.CanExecute(null)) {
                                    SelectFruitsCommand.Execute(null);
                                }
                            }
                        });
                    }
                );
        }

        #region Select same
        /// <summary>
        /// The varieties (of selectionItems) whose accessions the grade search found (accessionList)
        /// end checked and the others unchecked; when none is found the select-same panel says so.
        /// </summary>
        internal void SelectSameGrade(IEnumerable<TrialTreeItem> selectionItems, List<Guid> accessionList) {
            // found stays false when no candidate's accession is in accessionList, including when
            // selectionItems is empty.
            bool found = false;

            // Example: rows A (accession 1), B (accession 2) and C (no accession) with
            // accessionList [2] give A unchecked, B checked, C unchecked and found true.
            foreach (TrialTreeItem selectionItem in selectionItems) {
                // Every candidate row gets an explicit checked or
                // unchecked entry. found is set when at least one
                // accession matches; a variety without an accession
                // (a denomination's) cannot have been found.
                if (!selectionItem.Data.IdAccession.HasValue || !accessionList.Contains(selectionItem.Data.IdAccession.Value)) {
                    ListSelectionChangeCache[selectionItem] = new TrialTreeItemChecked {
                        IsChecked = false
                    };
                } else {
                    ListSelectionChangeCache[selectionItem] = new TrialTreeItemChecked {
                        IsChecked = true
                    };
                    found = true;
                }
            }

            if (!found) {
                // The "Not found" error is added on the calling thread, which for
                // SelectSameCommand is a worker task.
                base.AddError("IsSelectionListBoxVisible", "Not found");
            }

            // The tree shows what was found, on the UI thread.
            Global.Action(() => {
                // Every cached change is applied, so rows that were not found end up unchecked
                // rather than keeping their previous state.
                foreach (var change in ListSelectionChangeCache) {
                    change.Key.IsChecked = change.Value.IsChecked;
                }
            });
        }
        #endregion Select same

        #region Filtering
        /// <summary>
        /// A client node shows only its checked children, and an undetermined check counts as
        /// unchecked. Items keeps the full list for UndoFilteringCommand.
        /// </summary>
        public void FilterCheckedVarieties(TrialTreeItem treeItem) {
            // Setting IsFiltered enables UndoFilteringCommand even when the node is not a client.
            IsFiltered = true;

            if (treeItem.IsClient) {
                ObservableCollection<TrialTreeItem> ll = new ObservableCollection<TrialTreeItem>();
                // Example: for a client whose children are checked, unchecked and undetermined,
                // only the checked child is shown.
                treeItem.ItemsUI = new ObservableCollection<TrialTreeItem>(treeItem.Items.Where(x => x.IsChecked.GetValueOrDefault()).ToList());
            }
        }

        /// <summary>
        /// Marks the tree as filtered and, for a client node, sets ItemsUI to the children whose
        /// check is true, so an undetermined check counts as unchecked. The full list comes back
        /// through UndoFilteringCommand.
        /// </summary>
        public void Unfilter(TrialTreeItem treeItem) {
            IsFiltered = true;

            if (treeItem.IsClient) {
                ObservableCollection<TrialTreeItem> ll = new ObservableCollection<TrialTreeItem>();
                treeItem.ItemsUI = new ObservableCollection<TrialTreeItem>(treeItem.Items.Where(x => x.IsChecked.GetValueOrDefault()).ToList());
            }
        }
        #endregion Filtering

        #region Characterization update
        /// <summary>
        /// Searches the whole tree, starting from TreeItems, for the node of the row's
        /// characterization group.
        /// </summary>
        private void UpdateCharacterizationDataValues(CharacterizationDialogViewModel.CharacterizationItem row) {
            UpdateCharacterizationDataValues(TreeItems, row);
        }

        /// <summary>
        /// The walk is depth-first and stops at the first item whose group matches the row. The
        /// result of true is passed up so the outer levels stop too.
        /// </summary>
        private bool UpdateCharacterizationDataValues(ObservableCollection<TrialTreeItem> treeItems, CharacterizationDialogViewModel.CharacterizationItem row) {
            // A null collection yields false.
            if (treeItems != null) {
                foreach (TrialTreeItem ti in treeItems) {
                    if (ti is Portable.Tools.Behavior.ICharacterizationColumns item) {
                        // The group ids are compared directly, so both
                        // item.Data.CharacterizationGroup and row.Concept.CharacterizationGroup
                        // must be set.
                        if (item.Data != null && item.Data.CharacterizationGroup.Id == row.Concept.CharacterizationGroup.Id) {
                            // Values are matched by data-definition id. Targets with no matching
                            // source keep their current values.
                            foreach (var target in item.Data.CharacterizationItem.Data) {
                                // If several source values share a definition id, the first one is
                                // used.
                                var source = row.Data.Where(x => x.DataDefinition.Id == target.DataDefinition.Id).FirstOrDefault();
                                if (source != null) {
                                    target.LoadFrom(source);
                                }
                            }

                            return true;
                        }
                    }

                    // The recursion follows Items rather than ItemsUI, so children hidden by
                    // filtering are still searched.
                    if (ti.Items != null) {
                        if (UpdateCharacterizationDataValues(ti.Items, row)) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion Chacterization update
    }
}
