/*
 * Builds and drives the dialog's trial tree. TrialTreeItem nodes nest as fields, then their
 * varieties, then each variety's plants, fruits and data collections, and data collections can
 * nest under other collections. A node's tri-state check flows down to its children and back up to
 * its parent. The field constructor and the Append methods create the nodes: each child shares its
 * variety's data and species definitions, and plants, fruits and collections are registered in
 * id-keyed dictionaries on the view model. LoadCharacterizationColumns walks the tree through
 * GetPlainList to set each node's characterization group and then starts the column load in the
 * background. The follow command rebuilds the tree from a parent accession, fills in its levels,
 * and then checks and filters that parent's varieties while a modal progress dialog is shown.
 */
namespace Dornebex.Noah.Portable.Controls.Trials
{
    using Microsoft.Win32;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.IO;
    using Dornebex.Noah.Lib.Tools;
    using Dornebex.Noah.Portable.NoahWebService;
    using Dornebex.Noah.Portable.Properties;
    using Dornebex.Noah.Portable.Tools;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;
    using Newtonsoft.Json;
    using Dornebex.Noah.Portable.Dialogs;
    using Dornebex.Noah.Portable.Tools.Behavior;
    using Accession = NoahWebService.Accession;
    using Plot = NoahWebService.Plot;
    using DrawingImage = System.Drawing.Image;
    using DMatrix = System.Drawing.Drawing2D.Matrix;

    public partial class DialogViewModel : BaseModel
    {
        /// <summary>
        /// One node of the trial tree. The kind flags (IsVariety, IsPlant, IsFruit,
        /// IsDataCollection) tell what the node holds, and a field node sets none of them. The
        /// node's Items are its children, and the explicit ICharacterizationColumns members hold
        /// what LoadCharacterizationColumns fills in for it.
        /// </summary>
        public class TrialTreeItem : BaseModel, ICharacterizationColumns, IParent
        {
            /// <summary>
            /// The id that the constructor receives. For a field node it is the trial item's id,
            /// for a variety the variety's id, and for the lower levels the plant's, fruit's or
            /// collection's id.
            /// </summary>
            public Guid Id { get; set; }

            /// <summary>
            /// The constructor assigns this field directly, so no change event is raised for it.
            /// Control reads its Window to find the dialog.
            /// </summary>
            private DialogViewModel dialogViewModel;
            public DialogViewModel DialogViewModel
            {
                get
                {
                    return this.dialogViewModel;
                }
                set
                {
                    if (this.dialogViewModel != value)
                    {
                        this.dialogViewModel = value;
                        this.RaisePropertyChanged("DialogViewModel");
                    }
                }
            }

            /// <summary>
            /// Null for a root node. The IsChecked setter uses it to recount the parent's tri-state
            /// after a child changes.
            /// </summary>
            private TrialTreeItem parent = null;
            public TrialTreeItem Parent
            {
                get
                {
                    return this.parent;
                }
                set
                {
                    if (this.parent != value)
                    {
                        this.parent = value;
                        this.RaisePropertyChanged("Parent");
                    }
                }
            }
            /// <summary>
            /// Exposes the same parent through IParent, for code that walks the tree upward only
            /// through that interface.
            /// </summary>
            IParent IParent.Parent => this.Parent;

            /// <summary>
            /// The variety row. Plants, fruits and data collections copy their variety's Data, so
            /// IsAccession, IsDenomination and the follow matching also work on them.
            /// </summary>
            private TrialItemVariety data;
            public TrialItemVariety Data
            {
                get
                {
                    return this.data;
                }
                set
                {
                    if (this.data != value)
                    {
                        this.data = value;
                        this.RaisePropertyChanged("Data");
                    }
                }
            }

            /// <summary>
            /// The field the node lies in. The Append methods look it up in trialLoaded by the
            /// variety's IdTrialItem, so it stays null when the loaded trial has no such item.
            /// </summary>
            private TrialItem item;
            public TrialItem Item
            {
                get
                {
                    return this.item;
                }
                set
                {
                    if (this.item != value)
                    {
                        this.item = value;
                        this.RaisePropertyChanged("Item");
                    }
                }
            }

            private TrialItemVarietyPlant plant;
            public TrialItemVarietyPlant Plant
            {
                get
                {
                    return this.plant;
                }
                set
                {
                    if (this.plant != value)
                    {
                        this.plant = value;
                        this.RaisePropertyChanged("Plant");
                    }
                }
            }

            private TrialItemVarietyFruit fruit;
            public TrialItemVarietyFruit Fruit
            {
                get
                {
                    return this.fruit;
                }
                set
                {
                    if (this.fruit != value)
                    {
                        this.fruit = value;
                        this.RaisePropertyChanged("Fruit");
                    }
                }
            }

            private TrialItemVarietyDataCollection dataCollection;
            public TrialItemVarietyDataCollection DataCollection
            {
                get
                {
                    return this.dataCollection;
                }
                set
                {
                    if (this.dataCollection != value)
                    {
                        this.dataCollection = value;
                        this.RaisePropertyChanged("DataCollection");
                    }
                }
            }

            /// <summary>
            /// Set to true by the field constructor. No other node kind built in this code sets it.
            /// </summary>
            private bool isClient;
            public bool IsClient
            {
                get
                {
                    return this.isClient;
                }
                set
                {
                    if (this.isClient != value)
                    {
                        this.isClient = value;
                        this.RaisePropertyChanged("IsClient");
                    }
                }
            }

            /// <summary>
            /// The variety's accession, taken from Info first, then from the variety row itself,
            /// and Guid.Empty when neither has one.
            /// </summary>
            private Guid idAccession;
            public Guid IdAccession
            {
                get
                {
                    return this.idAccession;
                }
                set
                {
                    if (this.idAccession != value)
                    {
                        this.idAccession = value;
                        this.RaisePropertyChanged("IdAccession");
                    }
                }
            }

            private bool isFirstNode;
            public bool IsFirstNode
            {
                get
                {
                    return this.isFirstNode;
                }
                set
                {
                    if (this.isFirstNode != value)
                    {
                        this.isFirstNode = value;
                        this.RaisePropertyChanged("IsFirstNode");
                    }
                }
            }

            /// <summary>
            /// For a node built here, at most one of the four kind flags is true.
            /// LoadCharacterizationColumns tests them in the order variety, plant, fruit.
            /// </summary>
            private bool isVariety;
            public bool IsVariety
            {
                get
                {
                    return this.isVariety;
                }
                set
                {
                    if (this.isVariety != value)
                    {
                        this.isVariety = value;
                        this.RaisePropertyChanged("IsVariety");
                    }
                }
            }

            private bool isPlant;
            public bool IsPlant
            {
                get
                {
                    return this.isPlant;
                }
                set
                {
                    if (this.isPlant != value)
                    {
                        this.isPlant = value;
                        this.RaisePropertyChanged("IsPlant");
                    }
                }
            }

            private bool isFruit;
            public bool IsFruit
            {
                get
                {
                    return this.isFruit;
                }
                set
                {
                    if (this.isFruit != value)
                    {
                        this.isFruit = value;
                        this.RaisePropertyChanged("IsFruit");
                    }
                }
            }

            private bool isDataCollection;
            public bool IsDataCollection
            {
                get
                {
                    return this.isDataCollection;
                }
                set
                {
                    if (this.isDataCollection != value)
                    {
                        this.isDataCollection = value;
                        this.RaisePropertyChanged("IsDataCollection");
                    }
                }
            }

            private string name;
            public string Name
            {
                get
                {
                    return this.name;
                }
                set
                {
                    if (this.name != value)
                    {
                        this.name = value;
                        this.RaisePropertyChanged("Name");
                    }
                }
            }

            /// <summary>
            /// The variety's position shown with a leading "#" and group separators, for example
            /// 1234 becomes "#1,234". It stays null when the variety has no position.
            /// </summary>
            private string varietyPosition;
            public string VarietyPosition
            {
                get
                {
                    return this.varietyPosition;
                }
                set
                {
                    if (this.varietyPosition != value)
                    {
                        this.varietyPosition = value;
                        this.RaisePropertyChanged("VarietyPosition");
                    }
                }
            }

            private bool excludeOrigins;
            public bool ExcludeOrigins
            {
                get
                {
                    return this.excludeOrigins;
                }
                set
                {
                    if (this.excludeOrigins != value)
                    {
                        this.excludeOrigins = value;
                        this.RaisePropertyChanged("ExcludeOrigins");
                    }
                }
            }

            private bool isSelected;
            public bool IsSelected
            {
                get
                {
                    return this.isSelected;
                }
                set
                {
                    if (this.isSelected != value)
                    {
                        this.isSelected = value;
                        this.RaisePropertyChanged("IsSelected");
                    }
                }
            }

            private string repetition;
            public string Repetition
            {
                get
                {
                    return this.repetition;
                }
                set
                {
                    if (this.repetition != value)
                    {
                        this.repetition = value;
                        this.RaisePropertyChanged("Repetition");
                    }
                }
            }

            /// <summary>
            /// The tri-state check: true when checked, false when unchecked, and null when only
            /// some of the children are checked.
            /// </summary>
            private bool? isChecked;

            /// <summary>
            /// Reentrancy guard that is true while this node pushes its value to its children and
            /// recounts its parent. It stops those updates from echoing back into this node.
            /// </summary>
            private bool procesingIsChecked = false;
            public bool? IsChecked
            {
                get
                {
                    return this.isChecked;
                }
                set
                {
                    // Assigning the value the node already holds does nothing, which also ends any
                    // chain of propagation.
                    if (this.isChecked != value)
                    {
                        this.isChecked = value;
                        this.RaisePropertyChanged("IsChecked");

                        if (!this.procesingIsChecked)
                        {
                            this.procesingIsChecked = true;
                            try
                            {
                                // Only a definite value goes down the tree. A null set here by a
                                // child's recount leaves the other children as they are.
                                if (this.IsChecked.HasValue && (this.Items?.Count ?? 0) > 0)
                                {
                                    foreach (var nodeItem in this.Items)
                                    {
                                        if (!nodeItem.procesingIsChecked)
                                        {
                                            nodeItem.IsChecked = value;
                                        }
                                    }
                                }

                                // After this node changes, its parent is recounted so that the
                                // parent's tri-state matches all of its children.
                                if (this.Parent != null)
                                {
                                    // A parent whose guard is set is busy assigning this very
                                    // value to its children, so it is not recounted on each of
                                    // them.
                                    if (!this.Parent.procesingIsChecked)
                                    {
                                        int i = this.Parent.Items.Count(x => x.IsChecked == true);
                                        int j = this.Parent.Items.Count(x => x.IsChecked == false);
                                        // Example with three children: all three true makes the
                                        // parent true, all three false makes it false, and two
                                        // true with one false makes it null. A null child counts
                                        // toward neither total, so it also makes the parent null.
                                        this.Parent.IsChecked = (i == this.Parent.Items.Count) ? true : (j == this.Parent.Items.Count) ? false : (bool?)null;
                                    }
                                }
                            }
                            finally
                            {
                                // The guard is cleared even when a child's or parent's setter
                                // throws, so later checks still propagate.
                                this.procesingIsChecked = false;
                            }
                        }
                    }
                }
            }

            private bool isEnabled = true;
            public bool IsEnabled
            {
                get
                {
                    return this.isEnabled;
                }
                set
                {
                    if (this.isEnabled != value)
                    {
                        this.isEnabled = value;
                        this.RaisePropertyChanged("IsEnabled");
                    }
                }
            }

            /// <summary>
            /// Nodes start expanded. The field constructor collapses field nodes.
            /// </summary>
            private bool isExpanded = true;
            public bool IsExpanded
            {
                get
                {
                    return this.isExpanded;
                }
                set
                {
                    if (this.isExpanded != value)
                    {
                        this.isExpanded = value;
                        this.RaisePropertyChanged("IsExpanded");
                    }
                }
            }

            private ObservableCollection<TrialTreeItem> items;
            public ObservableCollection<TrialTreeItem> Items
            {
                get
                {
                    return this.items;
                }
                set
                {
                    if (this.items != value)
                    {
                        this.items = value;
                        this.RaisePropertyChanged("Items");
                    }
                }
            }

            /// <summary>
            /// Starts as the same collection instance as Items, so the view shows every child until
            /// something replaces it.
            /// </summary>
            private ObservableCollection<TrialTreeItem> itemsUI;
            public ObservableCollection<TrialTreeItem> ItemsUI
            {
                get
                {
                    return this.itemsUI;
                }
                set
                {
                    if (this.itemsUI != value)
                    {
                        this.itemsUI = value;
                        this.RaisePropertyChanged("ItemsUI");
                    }
                }
            }

            /// <summary>
            /// This and the three explicit members below are filled in by
            /// LoadCharacterizationColumns and read through ICharacterizationColumns by the
            /// characterization column load.
            /// </summary>
            private CharacterizationGroup characterizationGroup;
            CharacterizationGroup ICharacterizationColumns.CharacterizationGroup
            {
                get
                {
                    return this.characterizationGroup;
                }
                set
                {
                    if (this.characterizationGroup != value)
                    {
                        this.characterizationGroup = value;
                        this.RaisePropertyChanged("CharacterizationGroup");
                    }
                }
            }

            private Guid idScope;
            Guid ICharacterizationColumns.IdScope
            {
                get
                {
                    return this.idScope;
                }
                set
                {
                    if (this.idScope != value)
                    {
                        this.idScope = value;
                        this.RaisePropertyChanged("IdScope");
                    }
                }
            }

            private AccessionType accessionType;
            AccessionType ICharacterizationColumns.AccessionType
            {
                get
                {
                    return this.accessionType;
                }
                set
                {
                    if (this.accessionType != value)
                    {
                        this.accessionType = value;
                        this.RaisePropertyChanged("AccessionType");
                    }
                }
            }

            private CharacterizationDialogViewModel.CharacterizationConcept characterizationColumnData;
            CharacterizationDialogViewModel.CharacterizationConcept ICharacterizationColumns.Data
            {
                get
                {
                    return this.characterizationColumnData;
                }
                set
                {
                    if (this.characterizationColumnData != value)
                    {
                        this.characterizationColumnData = value;
                        this.RaisePropertyChanged("Data");
                    }
                }
            }

            /// <summary>
            /// The variety's kind: an accession, or a denomination (a variety may name both).
            /// </summary>
            public bool IsAccession => this.Data?.IdAccession != null;

            public bool IsDenomination => this.Data?.IdDenomination != null;

            /// <summary>
            /// The label that shows a variety's row: a denomination's, or else an accession's.
            /// </summary>
            public string Label => !this.IsVariety ? null : this.IsDenomination ? "DenominationLabel" : this.IsAccession ? "AccessionLabel" : null;

            /// <summary>
            /// The field (trial item) that the node belongs to.
            /// </summary>
            public Guid? IdTrialItem => this.Item?.Id;

            /// <summary>
            /// The window that shows the node, with the grade picker that selecting the same grade
            /// uses.
            /// </summary>
            public Dialog Control => this.dialogViewModel?.Window as Dialog;

            /// <summary>
            /// The definitions of the variety's species, which its plants, fruits and data
            /// collections share (null for a field).
            /// </summary>
            public SpeciesDataDefinitions SpeciesDataDefinitions { get; set; }

            /// <summary>
            /// Items and ItemsUI begin as one shared collection. IsChecked goes from null to false
            /// while the node has no children and no parent, so nothing propagates. That is also
            /// why the Append methods can set IsChecked = false in their initializers with no
            /// effect.
            /// </summary>
            public TrialTreeItem(DialogViewModel viewModel, Guid id)
            {
                this.Id = id;
                this.Items = new ObservableCollection<TrialTreeItem>();
                this.ItemsUI = this.Items;
                this.IsChecked = false;
                this.ExcludeOrigins = false;
                this.dialogViewModel = viewModel;
            }

            /// <summary>
            /// The node of a field (lot) as the load by code builds it: its varieties by position
            /// (unset last), named by their code and numbered by their position, each with the
            /// definitions of its species (gathered once per species in speciesDataDefinitions:
            /// the species' labels, characterization and tables), checked when the field is among
            /// checkedItems, and their characterization columns loaded; the screen learns whether
            /// the trial has plants, fruits or data collection. A cancel stops it at the next
            /// variety. The other arguments are the load's own state, which the node does not
            /// need: plants, fruits and data collection are not shown while a trial loads.
            /// </summary>
            public TrialTreeItem(ProgressDialogViewModel progress, Guid cancelSignal, DialogViewModel viewModel, NoahWebServiceClient nws, ObservableTrialItem lot, ObservableTrial trial, bool showVarietyPosition,
                Dictionary<Guid, Dictionary<int, Dictionary<SpeciesCharacterizationType, CharacterizationTableRow>>> speciesTables, SpeciesCharacterizationType[] ctsIfFruits, SpeciesCharacterizationType[] ctsIfNotFruits,
                ProgressDialog progressDialog, bool showPlants, bool showFruits, bool showDataCollection, ObservableTrial treetrial, HashSet<TrialItem> checkedItems,
                Dictionary<SpeciesLite, SpeciesDataDefinitions> speciesDataDefinitions, SpeciesLabelLite[] labels, HashSet<Guid> accessions, HashSet<Guid> varieties, HashSet<Guid> denominations, HashSet<Guid> locations,
                Dictionary<SpeciesCharacterizationType, SpeciesLabelLite> mapMainCharacters, Dictionary<SpeciesCharacterizationType, SpeciesLabelLite> mapSummaryCharacteristics, Dictionary<SpeciesCharacterizationType, SpeciesLabelLite> mapPedigree,
                Dictionary<Guid, TrialTreeItem> treePlants, Dictionary<Guid, TrialTreeItem> treeFruits, Dictionary<Guid, TrialTreeItem> treeDataCollection, ObservableCollection<TrialTreeItem> treeItems)
                : this(viewModel, lot.Item.Id)
            {
                // Only field nodes built by this constructor are marked as client nodes, and they
                // start collapsed.
                this.IsClient = true;
                this.Item = lot.Item;
                this.Name = Global.GetTrialItemLabel(trial.Trial, lot.Item, false);
                this.IsExpanded = false;
                // The trial's accessions are loaded at once: the first field asks for them, the
                // cache serves the others.
                CacheObject.LoadAccessions(accessions.ToArray(), cancelSignal);
                // OrderBy is stable, so varieties that share a position, or have none, keep the
                // field's own order.
                foreach (var data in lot.Items.OrderBy(x => x.Position ?? int.MaxValue))
                {
                    // On cancel the field keeps the varieties built so far. It is left unchecked
                    // and its characterization columns are not loaded.
                    if (progress.IsCancellationRequested(cancelSignal))
                    {
                        return;
                    }
                    // Each variety node takes this field as its Parent and its Item. Its check
                    // stays false until the field's own check is set at the end.
                    var node = new TrialTreeItem(viewModel, data.Id)
                    {
                        Parent = this,
                        Data = data,
                        Item = lot.Item,
                        IsVariety = true,
                        Name = data.Info?.Code,
                        IdAccession = data.Info?.IdAccession ?? data.IdAccession ?? Guid.Empty,
                        VarietyPosition = data.Position.HasValue ? string.Format("#{0}", data.Position.Value.ToString("#,###")) : null,
                    };
                    // A variety with no species gets no SpeciesDataDefinitions.
                    if (data.IdSpecies.HasValue)
                    {
                        var idSpecies = data.IdSpecies.Value;
                        // Keys are matched by species id, not by instance, so a species first seen
                        // under another field reuses its definitions.
                        var species = speciesDataDefinitions.Keys.FirstOrDefault(x => x.Id == idSpecies);
                        if (species == null)
                        {
                            species = new SpeciesLite { Id = idSpecies, Name = CacheObject.LoadTypeSpecies(idSpecies)?.CommonName };
                            var speciesLabels = labels.Where(x => x.IdSpecies == idSpecies).ToArray();
                            // The definitions are built once per species and the same instance is
                            // shared by every variety of that species, across fields.
                            speciesDataDefinitions[species] = new SpeciesDataDefinitions
                            {
                                Species = species,
                                Labels = speciesLabels,
                                // The species' characterization is the one its morphological
                                // descriptors are of.
                                IdCharacterization = speciesLabels.FirstOrDefault(x => x.CharacterizationTypeLite.IsEquals(SpeciesCharacterizationType.MorphologicalDescriptors))?.IdSpeciesCharacterization ?? Guid.Empty,
                                Data = speciesTables.TryGetValue(idSpecies),
                            };
                        }
                        node.SpeciesDataDefinitions = speciesDataDefinitions[species];
                    }
                    // Plants, fruits and data collections are not added here, so the new field
                    // node holds varieties only.
                    this.Items.Add(node);
                    // What the varieties have tells which levels the tree can show.
                    viewModel.HasPlants |= data.Plants > 0;
                    viewModel.HasFruits |= data.Fruits > 0;
                    viewModel.HasDataCollection |= data.HasDataCollection;
                }
                // Setting true after the varieties are added pushes the check down to each of
                // them. Setting false changes nothing, because the node is already false.
                this.IsChecked = checkedItems != null && checkedItems.Contains(lot.Item);
                // The list starts at this field's children, so only the varieties get their
                // characterization columns, not the field node itself.
                viewModel.LoadCharacterizationColumns(viewModel.GetPlainList(this.Items));
            }
        }

        public partial class TrialData : BaseModel
        {
            private string species;
            public string Species
            {
                get
                {
                    return this.species;
                }
                set
                {
                    if (this.species != value)
                    {
                        this.species = value;
                        this.RaisePropertyChanged("Species");
                    }
                }
            }

            private DateTime createdAt;
            public DateTime CreatedAt
            {
                get
                {
                    return this.createdAt;
                }
                set
                {
                    if (this.createdAt != value)
                    {
                        this.createdAt = value;
                        this.RaisePropertyChanged("CreatedAt");
                    }
                }
            }

            private string technical;
            public string Technical
            {
                get
                {
                    return this.technical;
                }
                set
                {
                    if (this.technical != value)
                    {
                        this.technical = value;
                        this.RaisePropertyChanged("Technical");
                    }
                }
            }

            private string season;
            public string Season
            {
                get
                {
                    return this.season;
                }
                set
                {
                    if (this.season != value)
                    {
                        this.season = value;
                        this.RaisePropertyChanged("Season");
                    }
                }
            }
        }

        /// <summary>
        /// Adds under node the collections whose parent is idParent with the given parent type,
        /// then recurses with each new collection as the parent. This builds any nesting of
        /// collections beneath a variety, plant or fruit.
        /// </summary>
        private void AppendDataCollection(TrialItemVarietyDataCollection[] dataCollection, Guid idParent, TrialItemVarietyDataCollectionType parentType, TrialTreeItem node)
        {
            if (dataCollection != null)
            {
                // Collections are sorted by code length first, then by code, so numeric codes read
                // in number order, for example "2", "10", "11" rather than "10", "11", "2".
                foreach (var item in dataCollection.Where(x => x.IdParent == idParent && x.ParentType == parentType).OrderBy(x => x.Code.Length).ThenBy(x => x.Code))
                {
                    // The collection node shares its parent's variety row and species definitions.
                    // Its field is found through the variety's IdTrialItem.
                    var nodeItem = new TrialTreeItem(this, item.Id)
                    {
                        Parent = node,
                        Data = node.Data,
                        Item = this.trialLoaded.Items.FirstOrDefault(x => x.Id == node.Data.IdTrialItem),
                        DataCollection = item,
                        IsDataCollection = true,
                        Name = item.Code,
                        IsChecked = false,
                        SpeciesDataDefinitions = node.SpeciesDataDefinitions,
                    };

                    node.Items.Add(nodeItem);
                    // Keys are collection ids; a collection appended again takes the place of its
                    // old node.
                    this.treeDataCollection[item.Id] = nodeItem;

                    // The recursion passes the collection's own id with the DataCollection parent
                    // type, so only the collections nested in this one are found.
                    AppendDataCollection(dataCollection, item.Id, TrialItemVarietyDataCollectionType.DataCollection, nodeItem);
                }
            }
        }

        /// <summary>
        /// Runs in two phases. First it walks the list to copy each node's characterization group,
        /// and for varieties the accession's type and species, into its ICharacterizationColumns
        /// members. Then it starts the asynchronous column load for the nodes that have a group and
        /// returns without waiting. When list comes from GetPlainList, each Count and each loop
        /// walks the tree again.
        /// </summary>
        private void LoadCharacterizationColumns(IEnumerable<TrialTreeItem> list)
        {
            Global.Action(() =>
            {
                this.progress.Title = "Loading trial info";
                this.progress.Value = 0M;
                this.progress.Maximum = list.Count();
                this.progress.IsIndeterminate = false;
            });
            int index = 0;
            // The progress value is updated only once the next-update time has passed, so at most
            // about once a second, and the time is moved forward inside the same UI action.
            var nextUpdate = DateTime.UtcNow.AddSeconds(1);
            foreach (var item in list)
            {
                index += 1;
                if (nextUpdate < DateTime.UtcNow)
                {
                    Global.Action(() =>
                    {
                        this.progress.Value = index;
                        nextUpdate = DateTime.UtcNow.AddSeconds(1);
                    });
                }
                // Only varieties get an accession type and a scope, and the scope is the
                // accession's species. Plants and fruits take only the group from their own row.
                if (item.IsVariety)
                {
                    var columns = (ICharacterizationColumns)item;
                    var accession = LoadAccessionByTreeItem(item);
                    // When no accession is found, the type and scope keep whatever values they had
                    // before.
                    if (accession != null)
                    {
                        columns.AccessionType = accession.Type;
                        columns.IdScope = accession.IdSpecies;
                    }
                    ((ICharacterizationColumns)item).CharacterizationGroup = item.Data?.CharacterizationGroup;
                }
                else if (item.IsPlant)
                {
                    ((ICharacterizationColumns)item).CharacterizationGroup = item.Plant?.CharacterizationGroup;
                }
                else if (item.IsFruit)
                {
                    ((ICharacterizationColumns)item).CharacterizationGroup = item.Fruit?.CharacterizationGroup;
                }
            }

            // The second phase switches the bar to indeterminate, because the background load
            // reports no count. IsLoadingCharacterizationColumns stays true until the load
            // finishes.
            Global.Action(() =>
            {
                this.progress.Title = "Loading characterization groups";
                this.progress.Value = 0M;
                this.progress.Maximum = list.Count();
                this.progress.IsIndeterminate = true;
                this.IsLoadingCharacterizationColumns = true;
            });
            // The continuation runs whether the load succeeds, fails or is canceled, so the
            // loading flag is always cleared afterwards on the UI thread.
            CharacterizationColumnsBehavior.LoadCharacterizationColumnsAsync(list.Cast<ICharacterizationColumns>().Where(x => x.CharacterizationGroup != null), CompanyDataShowColumnInList.PortableTrialsTree, ScopeType.Characterization, this.Window).ContinueWith((t) =>
            {
                Global.Action(() =>
                { 
                    this.IsLoadingCharacterizationColumns = false;
                });
            });
        }

        /// <summary>
        /// Flattens the tree depth-first, yielding each node before its children. For example,
        /// field F with varieties V1 (plants P1, P2) and V2 gives F, V1, P1, P2, V2. Depth 0 is the
        /// given level, so maxDepth 1 yields that level and its children. The method is a lazy
        /// iterator: it does nothing until enumerated and walks the tree as it is at that time.
        /// </summary>
        public IEnumerable<TrialTreeItem> GetPlainList(ObservableCollection<TrialTreeItem> items, int depth = 0, int maxDepth = int.MaxValue)
        {
            // A recursive call past maxDepth yields nothing, which stops the descent at that
            // level.
            if (depth > maxDepth)
            {
                yield break;
            }

            // Null means start from the whole tree. Recursive calls always pass a non-null Items.
            if (items == null)
            {
                items = this.TreeItems;
            }

            if (items != null)
            {
                foreach (var item in items)
                {
                    yield return item;

                    if (item.Items != null && item.Items.Count > 0)
                    {
                        foreach (var subItem in GetPlainList(item.Items, depth + 1, maxDepth))
                        {
                            yield return subItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the variety's plants under node, sorted by code length and then by code. The view
        /// model is marked as having data collection if any plant in the whole loaded list has one,
        /// not only this variety's plants.
        /// </summary>
        private void AppendPlants(TrialTreeItem node, TrialItemVariety trialItemVariety, TrialItemVarietyPlant[] listPlantsLoaded)
        {
            if (listPlantsLoaded.Any(x => x.HasDataCollection))
            {
                this.HasDataCollection = true;
            }
            // Plants are matched to the variety by IdTrialItemVariety. When none match, node is
            // left unchanged.
            var plants = listPlantsLoaded.Where(x => x.IdTrialItemVariety == trialItemVariety.Id).ToArray();
            if (plants != null && plants.Length > 0)
            {
                foreach (var item in plants.Where(y => y != null).OrderBy(y => y.Code.Length).ThenBy(y => y.Code))
                {
                    // The plant node takes the variety row and species definitions from its
                    // variety. Its field is looked up in the loaded trial.
                    var nodeItem = new TrialTreeItem(this, item.Id)
                    {
                        Data = trialItemVariety,
                        Item = this.trialLoaded.Items.FirstOrDefault(x => x.Id == trialItemVariety.IdTrialItem),
                        Plant = item,
                        IsPlant = true,
                        Name = item.Code,
                        IsChecked = false,
                        Parent = node,
                        SpeciesDataDefinitions = node.SpeciesDataDefinitions,
                    };

                    node.Items.Add(nodeItem);
                    // Keyed by plant id; a plant built again (a second follow, a follow after a
                    // reload) takes the place of its old node.
                    this.treePlants[nodeItem.Plant.Id] = nodeItem;
                }
            }
        }

        /// <summary>
        /// Works the same way as AppendPlants, but for fruits: the data-collection flag comes from
        /// the whole list, and the variety's fruits are added sorted by code length and then by
        /// code.
        /// </summary>
        private void AppendFruits(TrialTreeItem node, TrialItemVariety trialItemVariety, TrialItemVarietyFruit[] listFruitsLoaded)
        {
            if (listFruitsLoaded.Any(x => x.HasDataCollection))
            {
                this.HasDataCollection = true;
            }
            var fruits = listFruitsLoaded.Where(x => x.IdTrialItemVariety == trialItemVariety.Id).ToArray();
            if (fruits != null && fruits.Length > 0)
            {
                foreach (var item in fruits.Where(y => y != null).OrderBy(y => y.Code.Length).ThenBy(y => y.Code))
                {
                    // The fruit node takes the variety row and species definitions from its
                    // variety, and its field is looked up in the loaded trial.
                    var nodeItem = new TrialTreeItem(this, item.Id)
                    {
                        Data = trialItemVariety,
                        Item = this.trialLoaded.Items.FirstOrDefault(x => x.Id == trialItemVariety.IdTrialItem),
                        Fruit = item,
                        IsFruit = true,
                        Name = item.Code,
                        IsChecked = false,
                        Parent = node,
                        SpeciesDataDefinitions = node.SpeciesDataDefinitions,
                    };

                    node.Items.Add(nodeItem);
                    // Keyed by fruit id; a fruit built again takes the place of its old node.
                    this.treeFruits[nodeItem.Fruit.Id] = nodeItem;
                }
            }
        }

        /// <summary>
        /// These TRIAL_ handlers only change the shared progress model. The ones for long steps
        /// switch the bar to indeterminate.
        /// </summary>
        private void TRIAL_LoadingTrial()
        {
            this.progress.Title = "Loading trial...";
        }

        private void TRIAL_LoadedTrial()
        {
            this.progress.Title = "Trial loaded";
        }

        /// <summary>
        /// Adds one to the progress value per call, against whatever Maximum was set before.
        /// </summary>
        private void TRIAL_OnLoadedVariery()
        {
            this.progress.Value++;
        }

        /// <summary>
        /// True when the definition id is in defaultDataDefinitions.
        /// </summary>
        private bool TRIAL_IsDefinitionByDefault(Guid idDataDefinition)
        {
            return defaultDataDefinitions.Contains(idDataDefinition);
        }

        private void TRIAL_LoadingPlotCharacterization()
        {
            this.progress.Title = "Loading characterization...";
            this.progress.IsIndeterminate = true;
        }

        private void TRIAL_LoadingOrigins()
        {
            this.progress.Title = "Loading origins...";
            this.progress.IsIndeterminate = true;
        }

        private void TRIAL_LoadingPedigreeInfo()
        {
            this.progress.Title = "Loading pedigree info...";
            this.progress.IsIndeterminate = true;
        }

        private void TRIAL_LoadingAccessionsInfo()
        {
            this.progress.Title = "Loading accessions for summary...";
            this.progress.IsIndeterminate = true;
        }

        private void TRIAL_LoadingSummaries()
        {
            this.progress.Title = "Loading summaries...";
            this.progress.IsIndeterminate = true;
        }

        /// <summary>
        /// Passes the characterization dialog's row to UpdateCharacterizationDataValues.
        /// </summary>
        private void CharacterizationDialog_UpdateContentCharacterizationDataValuesCharacterization(CharacterizationDialogViewModel.CharacterizationItem row)
        {
            UpdateCharacterizationDataValues(row);
        }

        /// <summary>
        /// Turns the tree view back on through the UI thread and ignores the sender and the cancel
        /// arguments.
        /// </summary>
        private void callback2(object oo2, System.ComponentModel.CancelEventArgs ee2)
        {
            Global.Action(() =>
            {
                this.TreeViewEnabled = true;
            });
        }

        /// <summary>
        /// Handles the Female or Male menu command: it reloads the tree from the chosen parent
        /// accession, fills in the missing levels, and then checks and filters the varieties of
        /// that parent (FollowAsync, while the progress dialog shows).
        /// </summary>
        internal void TrialAccessionTreeItem_Follow_Click(object o)
        {
            // The command does anything only for a menu item whose DataContext is a tree node.
            if (o is MenuItem menuItem)
            {
                if (menuItem.DataContext is TrialTreeItem trialTreeItem)
                {
                    // A node whose accession cannot be found opens no dialog and changes nothing.
                    var accession = LoadAccessionByTreeItem(trialTreeItem);
                    if (accession == null)
                    {
                        return;
                    }

                    //Cancel
                    Guid cancelSignal = Guid.NewGuid();

                    // The menu item's Tag chooses the parent that FollowAsync follows; any other
                    // tag gives it no parent, so the tree is not rebuilt and nothing gets checked.
                    var treeType = menuItem.Tag?.ToString() ?? string.Empty;

                    // The cancel signal set just below is the one the tree loads check, so closing
                    // the dialog can stop them.
                    var progressDialog = ProgressDialog.Create(progress, this.Window);

                    //Progress
                    {
                        this.progress.AllowClose = true;
                        this.progress.CancelSignal = cancelSignal;
                    }

                    // The load runs off the UI thread while ShowDialog blocks here until the
                    // dialog is closed, once the followed varieties are checked.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        await this.FollowAsync(accession, treeType, cancelSignal);
                        // The dialog is closed through the UI thread, because this code runs on a
                        // pool thread.
                        Global.Action(() => progressDialog.Close());
                    });
                    // Blocks until the dialog closes. That happens when the follow finishes, or
                    // earlier if the user closes it.
                    progressDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The follow of the accession's female or male (treeType): the tree becomes the fields
        /// where that parent is sown, each with its levels, and shows only the parent's varieties,
        /// checked.
        /// </summary>
        internal async Task FollowAsync(Accession accession, string treeType, Guid cancelSignal)
        {
            // The progress title and bar are set through the UI thread before any lookup starts.
            Global.Action(this.FOLLOW_LoadingPedigreeInfo);

            Guid? idAccessionFemale = null;
            Guid? idAccessionMale = null;

            // The parent's id is read off the accession's own pedigree or else the one the
            // cache holds.
            switch (treeType)
            {
                case "Female":
                    // With no pedigree, or a pedigree without that parent, the id stays null and
                    // Task1 keeps the current tree.
                    idAccessionFemale = (accession.PedigreeInfo ?? CacheObject.LoadAccessionPedigreeInfo(accession.Id))?.IdAccessionFemale;
                    break;

                case "Male":
                    idAccessionMale = (accession.PedigreeInfo ?? CacheObject.LoadAccessionPedigreeInfo(accession.Id))?.IdAccessionMale;
                    break;
            }

            // The steps run in order: the reload, then the level fill, then the columns, then the
            // checks. Each step works on the tree the previous one left.
            await Task1();
            // Task2 runs even when Task1 did not reload, and it fills any level still
            // missing under every root item.
            await Task2();
            // Depth 0 with no limit covers every node, so plants and fruits also get their groups.
            this.LoadCharacterizationColumns(this.GetPlainList(this.TreeItems, 0));
            // The checks and the filter change what the tree shows, on the UI thread.
            Global.Action(() =>
            {
                // Checking a variety pushes the check to its plants, fruits and collections and
                // recounts its field.
                select(idAccessionFemale, idAccessionMale, this.TreeItems);
                foreach (var item in this.TreeItems)
                {
                    FilterCheckedVarieties(item);
                }
            });

            // Loads both parent accessions from the cache. Only the one named by treeType can have
            // an id here, so at most one lookup is made.
            async Task Task1()
            {
                var accessionFemale = default(Accession);
                if (idAccessionFemale.HasValue)
                {
                    accessionFemale = CacheObject.LoadAccession(idAccessionFemale.Value);
                }

                var accessionMale = default(Accession);
                if (idAccessionMale.HasValue)
                {
                    accessionMale = CacheObject.LoadAccession(idAccessionMale.Value);
                }

                if (treeType == "Female" && accessionFemale != null)
                {
                    // The current tree is cleared (on the UI thread, which shows it) only
                    // once the parent accession has loaded, so a failed lookup leaves the
                    // existing tree in place.
                    Global.Action(() => this.TreeItems.Clear());
                    // Reloads the tree from the parent accession, with the same cancel signal the
                    // dialog uses.
                    await this.LoadTrialAccession(accessionFemale, null, cancelSignal);
                    return;
                }

                if (treeType == "Male" && accessionMale != null)
                {
                    Global.Action(() => this.TreeItems.Clear());
                    await this.LoadTrialAccession(accessionMale, null, cancelSignal);
                    return;
                }
            }

            // Runs the variety, plant and fruit level loaders for each root node.
            async Task Task2()
            {
                // An empty tree, such as one cleared when the reload found nothing, gets no levels
                // loaded.
                if (this.TreeItems.Count == 0)
                {
                    return;
                }
                // Loops over a snapshot, so the loaders can change TreeItems without breaking the
                // loop.
                foreach (var field in this.TreeItems.ToList())
                {
                    if (this.TreeItems.Count(x => x.IsVariety) == 0) //Level varieties
                    {
                        await this.LoadTreeTrialVarietyLevel(field, null, cancelSignal);
                    }
                    if (this.TreeItems.Count(x => x.IsPlant) == 0) //Level plants
                    {
                        await this.LoadTreeTrialPlantLevel(field, cancelSignal);
                    }
                    if (this.TreeItems.Count(x => x.IsFruit) == 0) //Level fruits
                    {
                        await this.LoadTreeTrialFruitLevel(field, cancelSignal);
                    }
                }
            }

            // Walks Items rather than ItemsUI, so varieties hidden by an earlier filter are
            // checked too.
            void select(Guid? idFemale, Guid? idMale, IEnumerable<TrialTreeItem> tree)
            {
                foreach (var ii in tree.ToList())
                {
                    // A variety of the followed parent, female or male, is checked.
                    if (ii.IsVariety && (idFemale != null && idFemale == ii.Data.IdAccession || idMale != null && idMale == ii.Data.IdAccession))
                    {
                        ii.IsChecked = true;
                    }
                    // Recurses into children, from the fields down, so a matching variety
                    // nested at any depth is found.
                    select(idFemale, idMale, ii.Items);
                }
            }
        }

        /// <summary>
        /// Sets the same title and indeterminate bar as TRIAL_LoadingPedigreeInfo. It is run
        /// through Global.Action at the start of FollowAsync.
        /// </summary>
        private void FOLLOW_LoadingPedigreeInfo()
        {
            this.progress.Title = "Loading pedigree info...";
            this.progress.IsIndeterminate = true;
        }
    }
}
