using System.ComponentModel;
using Dornebex.Noah.Portable.Dialogs;

namespace Dornebex.Noah.Portable.Controls.GerminationTasks
{
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        private ProgressDialog progressDialog;

        public DialogViewModel ViewModel
        {
            get
            {
                return DataContext as DialogViewModel;
            }
        }

        public Dialog()
        {
            InitializeComponent();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// A load shows its progress over the window; a failed one stays there on its error until
        /// the user closes it.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DialogViewModel.IsLoading))
            {
                if (ViewModel.IsLoading)
                {
                    progressDialog = ProgressDialog.Create(ViewModel.Progress, this);
                }
                else if (!ViewModel.Progress.Error)
                {
                    progressDialog.Close(ViewModel.Progress);
                }
            }
        }
    }
}
