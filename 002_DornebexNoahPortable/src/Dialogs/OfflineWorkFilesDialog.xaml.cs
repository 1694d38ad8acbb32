using System.Windows;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// The files that an offline work keeps for a row (its file browser's object).
    /// </summary>
    public partial class OfflineWorkFilesDialog : NoahWindow
    {
        public OfflineWorkFilesDialog(long idOfflineWork, CharacterizationDialogViewModel.CharacterizationConceptFileBrowser fileBrowser)
        {
            InitializeComponent();
            ViewModel = new OfflineWorkFilesDialogViewModel(idOfflineWork, fileBrowser) { Window = this };
            DataContext = ViewModel;
        }

        public OfflineWorkFilesDialogViewModel ViewModel { get; }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
