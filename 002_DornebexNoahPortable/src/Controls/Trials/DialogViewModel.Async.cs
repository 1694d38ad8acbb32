using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Behavior;
using CharacterizationRow = Dornebex.Noah.Portable.NoahWebService.CharacterizationTableRow;
using File = System.IO.File;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public partial class DialogViewModel
    {
        /// <summary>
        /// The signature that this screen's calls to the second service carry: the service keeps
        /// what it caches for the screen under it.
        /// </summary>
        public const string CACHE_SIGNATURE = "Trials.Dialog";

        private string title = "Trial";
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                if (title != value)
                {
                    this.title = value;

                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// The progress dialog of the trial being loaded; LoaderAsync closes it.
        /// </summary>
        private ProgressDialog Dialog { get; set; }

        /// <summary>
        /// What made the last load fail.
        /// </summary>
        public Exception LoadingException { get; set; }

        /// <summary>
        /// The messages of an exception and of the ones inside it (an aggregate's included), one a
        /// line, each once.
        /// </summary>
        public Func<Exception, string> InnerMessages { get; set; } = exception =>
        {
            var messages = new List<string>();
            void add(Exception ex)
            {
                if (ex == null)
                    return;
                if (!(ex is AggregateException) && !messages.Contains(ex.Message))
                    messages.Add(ex.Message);
                foreach (var inner in (ex as AggregateException)?.InnerExceptions ?? (IEnumerable<Exception>)new[] { ex.InnerException })
                    add(inner);
            }
            add(exception);
            return string.Join(Environment.NewLine, messages);
        };

        #region Load by code

        /// <summary>
        /// The trial that the load by code built the tree from.
        /// </summary>
        private ObservableTrial treetrial;

        /// <summary>
        /// When set, the next load by code checks again the fields checked before it (once).
        /// </summary>
        private bool autocheck;

        private HashSet<TrialItem> selectedItems;
        /// <summary>
        /// The fields checked as a whole; setting it checks the tree's fields among them.
        /// </summary>
        public HashSet<TrialItem> SelectedItems
        {
            get
            {
                return this.selectedItems;
            }

            set
            {
                this.selectedItems = value;
                foreach (var node in TreeItems ?? new ObservableCollection<TrialTreeItem>())
                {
                    if (value != null && value.Contains(node.Item))
                        node.IsChecked = true;
                }
                RaisePropertyChanged("SelectedItems");
            }
        }

        private ObservableCollection<SpeciesDataDefinitions> listDataDefinitions;
        /// <summary>
        /// The loaded trial's species with their labels and characterization tables.
        /// </summary>
        public ObservableCollection<SpeciesDataDefinitions> ListDataDefinitions
        {
            get
            {
                return this.listDataDefinitions;
            }

            set
            {
                if (listDataDefinitions != value)
                {
                    this.listDataDefinitions = value;

                    RaisePropertyChanged("ListDataDefinitions");
                }
            }
        }

        /// <summary>
        /// A load by code that the user cancelled: the screen is usable again and shows the trial
        /// that stays loaded.
        /// </summary>
        private void LoadTrialWasCancelled()
        {
            IsLoading = false;
            IsLoadingCharacterizationColumns = false;
            TrialToLoad = trialLoaded == null ? TrialToLoad : trialLoaded.Code;
        }

        /// <summary>
        /// The known type that a characterization type parsed from a group code stands for; null
        /// for no type or a code that no known type has.
        /// </summary>
        internal static SpeciesCharacterizationType ConvertCTStructToEnum(SpeciesCharacterizationType ctStruct)
        {
            return ctStruct == null ? null : SpeciesCharacterizationType.Known.FirstOrDefault(x => x.IsEquals(ctStruct));
        }

        #endregion

        #region Edit characterization

        /// <summary>
        /// The signature of the listing's news in the progress window of the bulk edit.
        /// </summary>
        private readonly Guid loadingCancelSignal = Guid.NewGuid();

        /// <summary>
        /// The log of the bulk edits, shown in the screen after each edit.
        /// </summary>
        private ColumnHistories columnHistories;

        private string[] editHistory;
        /// <summary>
        /// The lines of the log of the bulk edits that the screen shows, newest first.
        /// </summary>
        public string[] EditHistory
        {
            get
            {
                return this.editHistory;
            }

            set
            {
                this.editHistory = value;
                RaisePropertyChanged("EditHistory");
            }
        }

        /// <summary>
        /// The checked items below node (depth first), as ListCheckedItems finds them.
        /// </summary>
        private List<TrialTreeItem> GetCheckedItems(TrialTreeItem node)
        {
            var list = new List<TrialTreeItem>();
            ListCheckedItems(node, list);
            return list;
        }

        /// <summary>
        /// Adds to list (a collection) the checked items below node, depth first; a partly checked
        /// item is not added but its children are looked at, an unchecked one ends its branch.
        /// </summary>
        private void ListCheckedItems(TrialTreeItem node, IEnumerable<TrialTreeItem> list)
        {
            foreach (var child in node.Items)
            {
                if (child.IsChecked == true)
                    ((ICollection<TrialTreeItem>)list).Add(child);
                if (child.IsChecked != false)
                    ListCheckedItems(child, list);
            }
        }

        /// <summary>
        /// Puts every item below node in itemsChecked or itemsUnchecked, depth first; a partly
        /// checked item goes in neither, its children do.
        /// </summary>
        internal void SeparateCheckedUnchecked(TrialTreeItem node, List<TrialTreeItem> itemsChecked, List<TrialTreeItem> itemsUnchecked)
        {
            foreach (var child in node.Items)
            {
                if (child.IsChecked == true)
                    itemsChecked.Add(child);
                else if (child.IsChecked == false)
                    itemsUnchecked.Add(child);
                SeparateCheckedUnchecked(child, itemsChecked, itemsUnchecked);
            }
        }

        /// <summary>
        /// Saves the values entered in the bulk edit into the item's characterization group (its
        /// data collection's, fruit's, plant's or variety's), then puts them in the tree's columns
        /// of that group. Items without a group are left as they are.
        /// </summary>
        private void LoadCharacterizationValueEntry(TrialTreeItem item, Dictionary<int, Dictionary<SpeciesCharacterizationType, CharacterizationRow>> data, EditCharacterizationDialog dialog)
        {
            var group = item.DataCollection?.CharacterizationGroup ?? item.Fruit?.CharacterizationGroup ?? item.Plant?.CharacterizationGroup ?? item.Data?.CharacterizationGroup;
            if (group == null)
                return;
            var row = new CharacterizationDialogViewModel.CharacterizationItem
            {
                Concept = new CharacterizationDialogViewModel.CharacterizationConcept { CharacterizationGroup = group }
            };
            row.Concept.CharacterizationItem = row;
            row.Data = dialog.ViewModel.History.Select(entry =>
            {
                var cell = new CharacterizationDialogViewModel.CharacterizationItemData(true) { DataDefinition = entry.DataDefinition, Row = row };
                cell.ReloadData(null);
                cell.CurrentValue = entry.Value;
                return cell;
            }).ToArray();
            var values = new List<CharacterizationDataValue>();
            row.GetValues(values, null, false, null, DateTime.Today);
            if (values.Count > 0)
                Global.CallAPI(x => x.SaveCharacterizationDataValues(values.ToArray(), DateTime.Today, null));
            Global.Action(() => UpdateCharacterizationDataValues(row));
        }

        /// <summary>
        /// The log of the bulk edits of the characterization (one per user, in the local data
        /// folder): the lines that EditCharacterizationDialog wrote, each beginning with the
        /// signature of the screen that made the edit.
        /// </summary>
        public class ColumnHistories
        {
            private readonly DialogViewModel viewModel;

            public ColumnHistories(DialogViewModel viewModel)
            {
                this.viewModel = viewModel;
            }

            public static string LogPath => Path.Combine(Global.GetLocalDataDirectory(), string.Format("TrialEditCharacterization{0}.log.txt", Global.User.Id.ToString("N")));

            public string[] Lines { get; private set; } = new string[0];

            /// <summary>
            /// Reads the log (no file: no lines).
            /// </summary>
            public void Load()
            {
                Lines = File.Exists(LogPath) ? File.ReadAllLines(LogPath) : new string[0];
            }

            /// <summary>
            /// Reads the log again and shows in the screen the last lines (count, or all when null)
            /// written for the screen of signature, newest first.
            /// </summary>
            public void ShowHistory(string signature, int? count)
            {
                Load();
                var lines = Lines.Where(x => x.StartsWith(signature + "\t")).Reverse();
                viewModel.EditHistory = (count.HasValue ? lines.Take(count.Value) : lines).ToArray();
            }
        }

        #endregion

        #region Select same

        private bool isSelectionListBoxVisible;
        /// <summary>
        /// Shows the panel where the grade to select the same of is picked; a grade that no
        /// variety has is this panel's error.
        /// </summary>
        public bool IsSelectionListBoxVisible
        {
            get
            {
                return this.isSelectionListBoxVisible;
            }

            set
            {
                if (isSelectionListBoxVisible != value)
                {
                    this.isSelectionListBoxVisible = value;

                    RaisePropertyChanged("IsSelectionListBoxVisible");
                }
            }
        }

        /// <summary>
        /// The varieties of the tree, among which the same grade is selected.
        /// </summary>
        public IEnumerable<TrialTreeItem> ListSelectionItems => GetPlainList(TreeItems).Where(x => x.IsVariety).ToList();

        /// <summary>
        /// What selecting the same grade found for each variety: checked when its accession has the
        /// grade picked, unchecked otherwise.
        /// </summary>
        public Dictionary<TrialTreeItem, TrialTreeItemChecked> ListSelectionChangeCache { get; } = new Dictionary<TrialTreeItem, TrialTreeItemChecked>();

        /// <summary>
        /// The requests for the same grade: false while one runs, true once its result is in.
        /// </summary>
        public ConcurrentDictionary<Guid, bool> CancelationRequests { get; } = new ConcurrentDictionary<Guid, bool>();

        public class TrialTreeItemChecked
        {
            public bool? IsChecked { get; set; }
        }

        #endregion

        #region Follow female or male

        /// <summary>
        /// Puts at the tree's root a node for each field of the trial (the loaded one when null)
        /// where the accession is sown; their varieties come with LoadTreeTrialVarietyLevel.
        /// </summary>
        private Task LoadTrialAccession(Accession accession, Trial trial, Guid? cancelSignal)
        {
            trial = trial ?? trialLoaded;
            var fields = (trial?.Items ?? new TrialItem[0])
                .Where(x => x.TrialItemVarieties?.Any(y => y.IdAccession == accession.Id || y.Info?.IdAccession == accession.Id) == true)
                .Select(x => new TrialTreeItem(this, x.Id) { IsClient = true, Name = Global.GetTrialItemLabel(trial, x, false), Item = x, IsChecked = false })
                .ToList();
            Global.Action(() =>
            {
                foreach (var field in fields)
                    TreeItems.Add(field);
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds the plants of the field's varieties that have none shown (when the trial allows
        /// plants).
        /// </summary>
        private Task LoadTreeTrialPlantLevel(TrialTreeItem clientInfo, Guid? cancelSignal)
        {
            var varieties = clientInfo.Items.Where(x => x.IsVariety && !x.Items.Any(y => y.IsPlant)).ToList();
            if (!trialLoaded.Configuration.AllowPlants || varieties.Count == 0)
                return Task.CompletedTask;
            var plants = CacheObject.ListTrialItemsTreeLoaded(trialLoaded.Id, true, false, false, cancelSignal)?.Item1 ?? new TrialItemVarietyPlant[0];
            Global.Action(() =>
            {
                foreach (var variety in varieties)
                    AppendPlants(variety, variety.Data, plants);
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds the fruits of the field's varieties that have none shown (when the trial allows
        /// fruits).
        /// </summary>
        private Task LoadTreeTrialFruitLevel(TrialTreeItem clientInfo, Guid? cancelSignal)
        {
            var varieties = clientInfo.Items.Where(x => x.IsVariety && !x.Items.Any(y => y.IsFruit)).ToList();
            if (!trialLoaded.Configuration.AllowFruits || varieties.Count == 0)
                return Task.CompletedTask;
            var fruits = CacheObject.ListTrialItemsTreeLoaded(trialLoaded.Id, false, true, false, cancelSignal)?.Item2 ?? new TrialItemVarietyFruit[0];
            Global.Action(() =>
            {
                foreach (var variety in varieties)
                    AppendFruits(variety, variety.Data, fruits);
            });
            return Task.CompletedTask;
        }

        #endregion
    }

    /// <summary>
    /// A trial as the load by code lays it out: its fields (lots), each with its varieties.
    /// </summary>
    public class ObservableTrial
    {
        public ObservableTrial(Trial trial)
        {
            Trial = trial;
            Items = new ObservableCollection<ObservableTrialItem>((trial.Items ?? new TrialItem[0]).Select(x => new ObservableTrialItem(x)));
        }

        public Trial Trial { get; }

        public ObservableCollection<ObservableTrialItem> Items { get; }
    }

    /// <summary>
    /// A field of the trial with its varieties.
    /// </summary>
    public class ObservableTrialItem
    {
        public ObservableTrialItem(TrialItem item)
        {
            Item = item;
            Items = new ObservableCollection<TrialItemVariety>(item.TrialItemVarieties ?? new TrialItemVariety[0]);
        }

        public TrialItem Item { get; }

        public ObservableCollection<TrialItemVariety> Items { get; }
    }

    /// <summary>
    /// A species of the loaded trial: its labels (characterization types), its characterization
    /// (IdCharacterization, the one its labels name; Guid.Empty when none) and its tables (Data:
    /// 0 main characters, 1 summary characteristics, 2 pedigree, by characterization type).
    /// </summary>
    public class SpeciesDataDefinitions
    {
        public SpeciesLite Species { get; set; }

        public SpeciesLabelLite[] Labels { get; set; }

        public Guid IdCharacterization { get; set; }

        public Dictionary<int, Dictionary<SpeciesCharacterizationType, CharacterizationRow>> Data { get; set; }

        /// <summary>
        /// These definitions when they are of species; null otherwise.
        /// </summary>
        public SpeciesDataDefinitions this[SpeciesLite species] => species != null && species.Id == Species?.Id ? this : null;
    }
}
