using System.Windows;
using Dornebex.Noah.Portable.Dialogs;

namespace Dornebex.Noah.Portable.Controls.InventoryTasks
{
    /// <summary>
    /// Shows and edits the task's info; its DataContext is an InfoDialogViewModel.
    /// </summary>
    public partial class InfoDialog : NoahWindow
    {
        public InfoDialog()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((InfoDialogViewModel)DataContext).Save())
                    Close();
                else
                    NoahMessageBox.Show("Error saving", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, this);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                NoahMessageBox.Show(ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, this);
            }
        }

        // Shown modeless, so IsCancel alone does not close it.
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
