using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using System.Collections.Generic;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : UserControl
    {
        readonly List<ProgressDialogViewModel> viewModels = new List<ProgressDialogViewModel>();
        readonly Window owner;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        public static ProgressDialog Create(ProgressDialogViewModel progress, Window window)
        {
            ProgressDialog dialog = null;

            Global.Action(() =>
            {
                if (window.Content is FrameworkElement element)
                {
                    dialog = Global.FindControlByName(element, "ProgressDialog") as ProgressDialog;
                }
                if (dialog == null)
                {
                    dialog = new ProgressDialog(window);
                    if (window.Content is Grid grid)
                    {
                        dialog.Name = "ProgressDialog";
                        // Spanning every column and row, with at least one of each, makes the
                        // overlay cover the whole grid even when it has no definitions.
                        dialog.SetValue(Grid.ColumnSpanProperty, Math.Max(grid.ColumnDefinitions.Count, 1));
                        dialog.SetValue(Grid.RowSpanProperty, Math.Max(grid.RowDefinitions.Count, 1));
                        grid.Children.Add(dialog);
                        dialog.Visibility = Visibility.Hidden;
                    }
                }
                dialog.Show(progress);
            });

            return dialog;
        }

        void Show(ProgressDialogViewModel progress)
        {
            Global.Action(() =>
            {
                // Removing and unsubscribing first lets the same view model be shown again without
                // a duplicate list entry or a second handler, and moves it to the end so it
                // becomes the visible one.
                viewModels.Remove(progress);
                progress.PropertyChanged -= ViewModel_PropertyChanged;
                viewModels.Add(progress);
                // This is set before subscribing, so resetting IsClosed does not trigger a close
                // on this view model.
                progress.IsClosed = false;
                progress.PropertyChanged += ViewModel_PropertyChanged;
                DataContext = progress;
                Visibility = Visibility.Visible;
            });
        }

        ProgressDialog(Window owner) : this()
        {
            this.owner = owner;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
        }


        public void Close(ProgressDialogViewModel viewModel)
        {
            // Nothing happens here unless the owner's content is a Grid, so the view model stays
            // listed and subscribed.
            if (owner.Content is Grid grid)
            {
                viewModels.Remove(viewModel);
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                // The handler is detached first, so setting IsClosed here does not call Close
                // again.
                viewModel.IsClosed = true;
                if (viewModels.Count == 0)
                {
                    Visibility = Visibility.Hidden;
                    grid.Children.Remove(this);
                    owner.Activate();
                }
                else
                {
                    // The last entry is the newest still open, so closing the top one brings back
                    // the one shown before it.
                    Show(viewModels[viewModels.Count - 1]);
                }
            }
        }

        public void ShowDialog()
        {
            if (viewModels.Count > 0)
            {
                Show(viewModels[viewModels.Count - 1]);
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null argument is treated as a close request, as is IsClosed becoming true;
            // IsClosed becoming false is ignored.
            if (sender is ProgressDialogViewModel viewModel && (
                e == null || e.PropertyName == "IsClosed" && viewModel.IsClosed))
            {
                Close(viewModel);
            }
        }
    }
}
