using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Trials.List
{
    /// <summary>
    /// The trials to pick one from: those given (a search's result), or else the service's list.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        private ObservableCollection<Trial> items = new ObservableCollection<Trial>();
        public ObservableCollection<Trial> Items
        {
            get
            {
                return this.items;
            }

            set
            {
                if (items != value)
                {
                    this.items = value;

                    RaisePropertyChanged("Items");
                }
            }
        }

        private Trial selectedItem;
        public Trial SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                if (selectedItem != value)
                {
                    this.selectedItem = value;

                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        private bool isLoading;
        public bool IsLoading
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

        /// <summary>
        /// Lists the trials of ids, or all the service lists (newest first) when ids is null; each
        /// trial comes through the cache. An error leaves the list empty.
        /// </summary>
        public System.Threading.Tasks.Task LoadAsync(Guid[] ids)
        {
            IsLoading = true;
            if (ids != null)
                return System.Threading.Tasks.Task.Run(() => Fill(ids));
            return CacheObject.ListTrialsAsync(null, new TrialState[0], null, (list, total, ex) => Fill(list ?? new Guid[0]));
        }

        private void Fill(Guid[] ids)
        {
            var trials = ids.Select(CacheObject.LoadTrial).Where(x => x != null).ToList();
            Global.Action(() =>
            {
                Items = new ObservableCollection<Trial>(trials);
                IsLoading = false;
            });
        }
    }
}
