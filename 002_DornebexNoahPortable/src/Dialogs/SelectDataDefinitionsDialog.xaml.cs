using System.ComponentModel;
using System.Windows;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Picks data definitions, by data group, for a scope; the view model loads the groups once the
    /// window is up, and its DialogResult (OK or Cancel) closes the window as MyDialogResult.
    /// </summary>
    public partial class SelectDataDefinitionsDialog : NoahWindow
    {
        public SelectDataDefinitionsDialogViewModel ViewModel { get; }

        public bool? MyDialogResult { get; private set; }

        public SelectDataDefinitionsDialog(SelectDataDefinitionsDialogViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Loaded += (sender, e) =>
            {
                viewModel.ReloadSelectorInfo();
                viewModel.ReloadDataGroups();
            };
            Closed += (sender, e) => viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectDataDefinitionsDialogViewModel.DialogResult) && ViewModel.DialogResult.HasValue)
            {
                MyDialogResult = ViewModel.DialogResult;
                Close();
            }
        }

        private void btnProfiles_Click(object sender, RoutedEventArgs e)
        {
            btnProfiles.ContextMenu.PlacementTarget = btnProfiles;
            btnProfiles.ContextMenu.IsOpen = true;
        }
    }
}
