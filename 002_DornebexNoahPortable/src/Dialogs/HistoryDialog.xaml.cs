/*
 * Backs a history dialog window with a view model that holds a title, a list of item view models
 * and a close command. The parameterless constructor builds the XAML and then calls
 * App.FreezeResources on the window's resources, and the other constructor chains to it before
 * attaching the view model. Property setters raise a changing notice before storing a value and a
 * changed notice after, and only when the value differs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Interaction logic for HistoryDialog.xaml
    /// </summary>
    public partial class HistoryDialog : NoahWindow
    {
        public HistoryDialogViewModel ViewModel { get; private set; }

        public HistoryDialog() : base()
        {
            InitializeComponent();
            App.FreezeResources(this.Resources);
        }

        public HistoryDialog(HistoryDialogViewModel viewModel) : this()
        {
            // This runs after this(), so InitializeComponent has already run, and the same object
            // becomes both DataContext and ViewModel.
            this.DataContext = ViewModel = viewModel;
        }
    }

    public class HistoryDialogViewModel : BaseModel
    {
        private string windowTitle;
        public string WindowTitle 
        { 
            get => windowTitle; 
            set
            {
                if (windowTitle != value)
                {
                    RaisePropertyChanging();
                    windowTitle = value;
                    RaisePropertyChanged();
                }
            }
        }

        private List<HistoryDialogItemViewModel> items;
        public List<HistoryDialogItemViewModel> Items
        {
            get => items;
            set
            {
                // This compares references, so adding to the existing list raises nothing because
                // List<T> sends no change notices, and bindings refresh only when a new list is
                // assigned.
                if (items != value)
                {
                    RaisePropertyChanging();
                    items = value;
                    RaisePropertyChanged();
                }
            }
        }

        public SimpleCommand OnCloseCommand { get; set; }

        public HistoryDialogViewModel()
        {
            Items = new List<HistoryDialogItemViewModel>();
            // The first delegate always returns true, so the command is always enabled.
            OnCloseCommand = new SimpleCommand(o => { return true; }, o =>
            {
            });
        }
    }
}
