using System;
using System.Windows;
using System.Windows.Input;

namespace Dornebex.Noah.Portable.Controls.CharacterizationOffline
{
    /// <summary>
    /// The offline works of its view model (those in the trash with ShowTrash), listed when the
    /// window loads and again each time it comes back while the view model asks for it
    /// (NeedReload), as after a work was opened in the editor.
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        public Dialog() : this(new DialogViewModel())
        {
        }

        public Dialog(DialogViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            viewModel.Window = this;
            viewModel.IsConnectionAvailable = Global.TestInternetConnectionToNoah?.ConnectionAvailable == true;
            DataContext = viewModel;
        }

        public DialogViewModel ViewModel { get; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ReloadCommand.Execute(null);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (ViewModel.NeedReload)
            {
                ViewModel.ReloadCommand.Execute(null);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ViewModel.Dispose();
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.OpenCommand.CanExecute(null))
            {
                ViewModel.OpenCommand.Execute(null);
            }
        }
    }
}
