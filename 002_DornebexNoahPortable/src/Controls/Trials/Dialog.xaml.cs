using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    /// <summary>
    /// The trials screen: a trial loaded by its code, its fields, varieties, plants, fruits and data
    /// collections as a tree of checks, and the characterization of what is checked.
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        public DialogViewModel ViewModel
        {
            get
            {
                return Resources["MyViewModel"] as DialogViewModel;
            }
        }

        public Dialog()
        {
            InitializeComponent();

            if (Global.IsInDesignMode)
                return;

            ViewModel.Window = this;
            DataContext = ViewModel;
        }

        /// <summary>
        /// The characterization of the checked items; "Fast" (the item's Tag) takes the definitions
        /// last chosen for the scope without asking again.
        /// </summary>
        private void Characterize_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.TreeItems != null && !ViewModel.IsLoading && !ViewModel.IsLoadingCharacterizationColumns)
                ViewModel.LoadCharacterizations((sender as FrameworkElement)?.Tag);
        }

        private void FilterChecked_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.TreeItems == null)
                return;
            foreach (var item in ViewModel.TreeItems)
                ViewModel.FilterCheckedVarieties(item);
        }

        /// <summary>
        /// Checks the items whose parents are the item's female, male or both (the menu item's Tag).
        /// </summary>
        private void SelectByParent_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            if (!(menuItem.DataContext is DialogViewModel.TrialTreeItem item) || item.Data == null)
                return;
            // The accession's own pedigree, or else the one the cache holds (loaded when missing).
            var accession = ViewModel.LoadAccessionByTreeItem(item);
            var pedigree = accession == null ? null : accession.PedigreeInfo ?? CacheObject.LoadAccessionPedigreeInfo(accession.Id);
            if (pedigree == null)
                return;
            var tag = menuItem.Tag as string;
            ViewModel.SelectByMale(tag == "Male" ? null : pedigree.IdAccessionFemale, tag == "Female" ? null : pedigree.IdAccessionMale, ViewModel.TreeItems);
        }

        private void Follow_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem)?.DataContext is DialogViewModel.TrialTreeItem item && item.Data != null)
                ViewModel.TrialAccessionTreeItem_Follow_Click(sender);
        }

        private void CloseSelectSame_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.IsSelectionListBoxVisible = false;
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null && ViewModel.SelectNodeCommand.CanExecute(e.NewValue))
                ViewModel.SelectNodeCommand.Execute(e.NewValue);
        }
    }
}
