/*
 * Holds the bindable state of a dialog view model that loads a trial and shows it as a tree of
 * TrialTreeItem nodes. Most properties store a backing field and raise a change notification only
 * when the new value differs from the stored one. HasPlants, HasFruits and HasDataCollection can
 * be forced to false by the loaded trial's configuration, and their notifications are passed to
 * Global.Action instead of being raised directly. ShowPlants, ShowFruits and ShowDataCollection
 * start a background tree reload when they change, unless IsLoading is set, so values assigned
 * while loading are only recorded. The command properties are plain settable slots with no logic
 * of their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public partial class DialogViewModel : BaseModel
    {
        #region Static properties

        /// <summary>
        /// Static, so one value is shared by every instance of this view model and keeps its value
        /// as long as the type is loaded, not only for the life of one dialog.
        /// </summary>
        public static Boolean UseRecoding { get; set; }

        #endregion

        #region Other properties

        /// <summary>
        /// A plain auto-property: assigning it raises no change notification, unlike the bindable
        /// properties below.
        /// </summary>
        public Window Window { get; set; }

        #endregion

        #region Bindable data properties

        private String trialToLoad;
        public String TrialToLoad
        {
            get
            {
                return this.trialToLoad;
            }

            set
            {
                // An equal value returns early, so it neither clears the error nor raises a
                // notification.
                if (trialToLoad != value)
                {
                    this.trialToLoad = value;

                    // Runs only when the text actually changes, so an error stored under
                    // "TrialToLoad" is removed as soon as a different value is entered, before
                    // listeners are told about the change.
                    base.RemoveError("TrialToLoad");

                    RaisePropertyChanged("TrialToLoad");
                }
            }
        }

        /// <summary>
        /// Read by the HasPlants, HasFruits and HasDataCollection getters; while it is null those
        /// getters fall back to their own stored fields.
        /// </summary>
        private Trial trialLoaded;
        private HashSet<Guid> defaultDataDefinitions;

        private TrialData trialInfo;
        public TrialData TrialInfo
        {
            get
            {
                return this.trialInfo;
            }

            set
            {
                if (trialInfo != value)
                {
                    this.trialInfo = value;

                    RaisePropertyChanged("TrialInfo");
                }
            }
        }

        private Boolean excludeVarietyRow;
        public Boolean ExcludeVarietyRow
        {
            get
            {
                return this.excludeVarietyRow;
            }

            set
            {
                if (excludeVarietyRow != value)
                {
                    this.excludeVarietyRow = value;

                    RaisePropertyChanged("ExcludeVarietyRow");
                }
            }
        }

        private Boolean showVarietyPosition;
        public Boolean ShowVarietyPosition
        {
            get
            {
                return this.showVarietyPosition;
            }

            set
            {
                if (showVarietyPosition != value)
                {
                    this.showVarietyPosition = value;

                    RaisePropertyChanged("ShowVarietyPosition");
                }
            }
        }

        private Boolean showRepetition;
        public Boolean ShowRepetition
        {
            get
            {
                return this.showRepetition;
            }

            set
            {
                if (showRepetition != value)
                {
                    this.showRepetition = value;

                    RaisePropertyChanged("ShowRepetition");
                }
            }
        }

        private Boolean isFiltered;
        public Boolean IsFiltered
        {
            get
            {
                return this.isFiltered;
            }

            set
            {
                if (isFiltered != value)
                {
                    this.isFiltered = value;

                    RaisePropertyChanged("IsFiltered");
                }
            }
        }

        private Boolean hasPlants;
        public Boolean HasPlants
        {
            get
            {
                // The ?? true makes a missing trial or a missing Configuration count as allowed,
                // so only an explicit AllowPlants of false overrides the field. For example,
                // hasPlants true with AllowPlants false reads as false, and the same field with no
                // trial loaded reads as true.
                if (!(trialLoaded?.Configuration?.AllowPlants ?? true))
                {
                    return false;
                }

                return this.hasPlants;
            }

            set
            {
                // The comparison uses the raw field, not the getter, so assigning true while the
                // configuration forbids plants still stores true and notifies, but the getter
                // keeps returning false.
                if (hasPlants != value)
                {
                    this.hasPlants = value;

                    // The field is updated at once; only the PropertyChanged notification goes
                    // through Global.Action.
                    Global.Action(() =>
                    {
                        RaisePropertyChanged("HasPlants");
                    });
                }
            }
        }

        private Boolean hasFruits;
        public Boolean HasFruits
        {
            get
            {
                // Same rule as HasPlants: a null trial or configuration leaves the stored field in
                // charge, and only AllowFruits false forces false.
                if (!(trialLoaded?.Configuration?.AllowFruits ?? true))
                {
                    return false;
                }

                return this.hasFruits;
            }

            set
            {
                if (hasFruits != value)
                {
                    this.hasFruits = value;

                    Global.Action(() =>
                    {
                        RaisePropertyChanged("HasFruits");
                    });
                }
            }
        }

        private Boolean hasDataCollection;
        public Boolean HasDataCollection
        {
            get
            {
                // Same rule as HasPlants, using AllowDataCollection.
                if (!(trialLoaded?.Configuration?.AllowDataCollection ?? true))
                {
                    return false;
                }

                return this.hasDataCollection;
            }

            set
            {
                if (hasDataCollection != value)
                {
                    this.hasDataCollection = value;

                    Global.Action(() =>
                    {
                        RaisePropertyChanged("HasDataCollection");
                    });
                }
            }
        }

        private Boolean showPlants;
        public Boolean ShowPlants
        {
            get
            {
                return this.showPlants;
            }

            set
            {
                if (showPlants != value)
                {
                    this.showPlants = value;

                    // While IsLoading is true the new value is only stored, and no reload is
                    // started.
                    if (!IsLoading)
                    {
                        // The task is discarded, not awaited, so the setter returns and raises
                        // ShowPlants before ReloadTreeAsync finishes. The reload itself runs on a
                        // thread-pool thread.
                        _ = System.Threading.Tasks.Task.Run(async () =>
                        {
                            await ReloadTreeAsync();
                        });
                    }

                    // Raised on every change, whether or not a reload was started.
                    RaisePropertyChanged("ShowPlants");
                }
            }
        }

        private Boolean showFruits;
        public Boolean ShowFruits
        {
            get
            {
                return this.showFruits;
            }

            set
            {
                if (showFruits != value)
                {
                    this.showFruits = value;

                    // Same gating as ShowPlants: no reload while IsLoading is true, and the reload
                    // is not awaited.
                    if (!IsLoading)
                    {
                        _ = System.Threading.Tasks.Task.Run(async () =>
                        {
                            await ReloadTreeAsync();
                        });
                    }

                    RaisePropertyChanged("ShowFruits");
                }
            }
        }

        private Boolean showDataCollection;
        public Boolean ShowDataCollection
        {
            get
            {
                return this.showDataCollection;
            }

            set
            {
                if (showDataCollection != value)
                {
                    this.showDataCollection = value;

                    // Same gating as ShowPlants: no reload while IsLoading is true, and the reload
                    // is not awaited.
                    if (!IsLoading)
                    {
                        _ = System.Threading.Tasks.Task.Run(async () =>
                        {
                            await ReloadTreeAsync();
                        });
                    }

                    RaisePropertyChanged("ShowDataCollection");
                }
            }
        }

        private Boolean characterizationModifiersAddSummaryCharacteristics;
        public Boolean CharacterizationModifiersAddSummaryCharacteristics
        {
            get
            {
                return this.characterizationModifiersAddSummaryCharacteristics;
            }

            set
            {
                if (characterizationModifiersAddSummaryCharacteristics != value)
                {
                    this.characterizationModifiersAddSummaryCharacteristics = value;

                    RaisePropertyChanged("CharacterizationModifiersAddSummaryCharacteristics");
                    // HasExtraInfo is computed from the three modifier flags and has no setter, so
                    // each modifier setter must raise it for bindings to re-read it.
                    RaisePropertyChanged("HasExtraInfo");
                }
            }
        }

        private Boolean characterizationModifiersAddPedigree;
        public Boolean CharacterizationModifiersAddPedigree
        {
            get
            {
                return this.characterizationModifiersAddPedigree;
            }

            set
            {
                if (characterizationModifiersAddPedigree != value)
                {
                    this.characterizationModifiersAddPedigree = value;

                    RaisePropertyChanged("CharacterizationModifiersAddPedigree");
                    // Raised for the same reason as in the summary-characteristics setter.
                    RaisePropertyChanged("HasExtraInfo");
                }
            }
        }

        private Boolean characterizationModifiersAddDenominations;
        public Boolean CharacterizationModifiersAddDenominations
        {
            get
            {
                return this.characterizationModifiersAddDenominations;
            }

            set
            {
                if (characterizationModifiersAddDenominations != value)
                {
                    this.characterizationModifiersAddDenominations = value;

                    RaisePropertyChanged("CharacterizationModifiersAddDenominations");
                    // Raised for the same reason as in the summary-characteristics setter.
                    RaisePropertyChanged("HasExtraInfo");
                }
            }
        }

        /// <summary>
        /// True when at least one of the three modifier flags is set. For example, all three false
        /// gives false, and turning on only Pedigree gives true. Its value is refreshed in bindings
        /// only through the notifications raised by those three setters.
        /// </summary>
        public Boolean HasExtraInfo
        {
            get
            {
                return this.CharacterizationModifiersAddDenominations || this.CharacterizationModifiersAddSummaryCharacteristics || this.CharacterizationModifiersAddPedigree;
            }
        }

        private Boolean isLoadingCharacterizationColumns;
        public Boolean IsLoadingCharacterizationColumns
        {
            get
            {
                return this.isLoadingCharacterizationColumns;
            }

            set
            {
                if (isLoadingCharacterizationColumns != value)
                {
                    this.isLoadingCharacterizationColumns = value;

                    RaisePropertyChanged("IsLoadingCharacterizationColumns");
                    // Also raises IsLoading, even though this setter does not change the isLoading
                    // field, so anything bound to IsLoading re-reads it whenever the
                    // column-loading flag flips.
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        private Boolean isLoading;
        /// <summary>
        /// Besides its own bindings, this flag decides whether changing ShowPlants, ShowFruits or
        /// ShowDataCollection starts a tree reload.
        /// </summary>
        public Boolean IsLoading
        {
            get
            {
                return this.isLoading;
            }

            set
            {
                if (isLoading != value)
                {
                    this.isLoading = value;

                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        private Boolean wasFilteredByFemale;
        public Boolean WasFilteredByFemale
        {
            get
            {
                return this.wasFilteredByFemale;
            }

            set
            {
                if (wasFilteredByFemale != value)
                {
                    this.wasFilteredByFemale = value;

                    RaisePropertyChanged("WasFilteredByFemale");
                }
            }
        }

        /// <summary>
        /// Starts as an empty collection rather than null. The setter notifies only when the whole
        /// collection is replaced; adds and removes inside it are reported by ObservableCollection
        /// itself.
        /// </summary>
        private ObservableCollection<TrialTreeItem> treeItems = new ObservableCollection<TrialTreeItem>();
        public ObservableCollection<TrialTreeItem> TreeItems
        {
            get
            {
                return this.treeItems;
            }

            set
            {
                if (treeItems != value)
                {
                    this.treeItems = value;

                    RaisePropertyChanged("TreeItems");
                }
            }
        }

        private TrialTreeItem selectedItem;
        public TrialTreeItem SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                // Reference comparison, so assigning the same node again does nothing, including
                // leaving its ancestors' expansion state as it is.
                if (selectedItem != value)
                {
                    this.selectedItem = value;

                    // A null selection clears the field without changing any node's expansion.
                    if (selectedItem != null)
                    {
                        // Walks up the Parent chain to the root and expands every ancestor, so the
                        // selected node is reachable in the tree. For example, a node three levels
                        // deep expands its parent and its grandparent. The node's own IsExpanded
                        // is not changed.
                        for (var p = selectedItem.Parent; p != null; p = p.Parent)
                        {
                            p.IsExpanded = true;
                        }
                    }
                    // Raised after the ancestors are expanded, so listeners see the path already
                    // open.
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        private String search;
        public String Search
        {
            get
            {
                return this.search;
            }

            set
            {
                // Only stores and notifies; running a search is separate, through SearchCommand
                // and CancelSearchCommand.
                if (search != value)
                {
                    this.search = value;

                    RaisePropertyChanged("Search");
                }
            }
        }

        private String selectPlants;
        public String SelectPlants
        {
            get
            {
                return this.selectPlants;
            }

            set
            {
                // Only stores and notifies; the selection itself goes through SelectPlantsCommand
                // and CancelSelectPlantsCommand.
                if (selectPlants != value)
                {
                    this.selectPlants = value;

                    RaisePropertyChanged("SelectPlants");
                }
            }
        }

        private String selectFruits;
        public String SelectFruits
        {
            get
            {
                return this.selectFruits;
            }

            set
            {
                // Only stores and notifies; the selection itself goes through SelectFruitsCommand
                // and CancelSelectFruitsCommand.
                if (selectFruits != value)
                {
                    this.selectFruits = value;

                    RaisePropertyChanged("SelectFruits");
                }
            }
        }

        /// <summary>
        /// Uses the same change-only notification pattern as the properties above.
        /// </summary>
        public Boolean KeepChecks
        {
            get
            {
                return this.keepChecks;
            }

            set
            {
                if (keepChecks != value)
                {
                    this.keepChecks = value;

                    RaisePropertyChanged("KeepChecks");
                }
            }
        }

        public TrialItem SelectedTrialItem
        {
            get
            {
                return this.selectedTrialItem;
            }

            set
            {
                // Reference comparison: assigning the same TrialItem instance raises no
                // notification.
                if (selectedTrialItem != value)
                {
                    this.selectedTrialItem = value;

                    RaisePropertyChanged("SelectedTrialItem");
                }
            }
        }

        public Boolean PreviousAutocheck
        {
            get
            {
                return this.previousAutocheck;
            }

            set
            {
                if (previousAutocheck != value)
                {
                    this.previousAutocheck = value;

                    RaisePropertyChanged("PreviousAutocheck");
                }
            }
        }

        /// <summary>
        /// Stores and notifies only; nothing in this class reads it to block tree changes.
        /// </summary>
        public Boolean TreeViewEnabled
        {
            get
            {
                return this.treeViewEnabled;
            }

            set
            {
                if (treeViewEnabled != value)
                {
                    this.treeViewEnabled = value;

                    RaisePropertyChanged("TreeViewEnabled");
                }
            }
        }

        #endregion

        #region Commands properties

        /// <summary>
        /// The command properties are auto-properties without change notification, so a binding
        /// that has already read one of them will not see a replacement command assigned later.
        /// </summary>
        public SimpleCommand LoadTrialCommand
        {
            get;
            set;
        }

        public SimpleCommand CancelLoadTrialCommand
        {
            get; set;
        }

        public SimpleCommand EditCharacterizationCommand
        {
            get;
            set;
        }

        public SimpleCommand OpenEditCharacterizationLogCommand
        {
            get; set;
        }

        public SimpleCommand SelectAllCommand
        {
            get;
            set;
        }

        public SimpleCommand SearchCommand
        {
            get;
            set;
        }

        public SimpleCommand CancelSearchCommand
        {
            get;
            set;
        }

        public SimpleCommand SelectPlantsCommand
        {
            get;
            set;
        }

        public SimpleCommand CancelSelectPlantsCommand
        {
            get;
            set;
        }

        public SimpleCommand SelectFruitsCommand
        {
            get;
            set;
        }

        public SimpleCommand CancelSelectFruitsCommand
        {
            get;
            set;
        }

        public SimpleCommand ChangeSearchModeCommand
        {
            get;
            set;
        }

        public SimpleCommand ChangeCharacterizationModeCommand
        {
            get;
            set;
        }

        public SimpleCommand ChangeCharacterizationModifiersCommand
        {
            get;
            set;
        }

        public SimpleCommand OpenAccessionCommand
        {
            get;
            set;
        }

        public SimpleCommand UndoFilteringCommand
        {
            get;
            set;
        }

        public SimpleCommand SelectSameCommand
        {
            get;
            set;
        }

        public SimpleCommand FastCharacterizeCommand
        {
            get;
            set;
        }

        public SimpleCommand SelectNodeCommand
        {
            get;
            set;
        }

        public SimpleCommand OpenListTrialsCommand
        {
            get;
            set;
        }

        public SimpleCommand OpenFilesCommand
        {
            get;
            set;
        }

        public SimpleCommand ShowScanDialogCommand
        {
            get;
            set;
        }

        public SimpleCommand ChangeShowVarietyPositionCommand
        {
            get;
            set;
        }

        public SimpleCommand CollapseSubitemsCommand
        {
            get;
            set;
        }

        public SimpleCommand UncollapseSubitemsCommand
        {
            get;
            set;
        }

        public SimpleCommand ChangeShowRepetitionCommand
        {
            get;
            set;
        }

        #endregion
    }
}
