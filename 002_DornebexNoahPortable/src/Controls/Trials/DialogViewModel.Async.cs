using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;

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

        #region Select same

        private bool isSelectionListBoxVisible;
        /// <summary>
        /// Shows the panel where the grade to select the same of is picked.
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
}
