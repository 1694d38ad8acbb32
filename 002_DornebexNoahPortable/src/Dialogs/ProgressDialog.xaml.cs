using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : UserControl
    {
        readonly List<ProgressDialogViewModel> viewModels = new List<ProgressDialogViewModel>();
        readonly Window owner;
        bool? dialogResult;

        /// <summary>
        /// Cancelled by the user's cancel, so that the work waiting on it stops; a new job (Create)
        /// gets a fresh one.
        /// </summary>
        public CancellationTokenSource CancellationToken { get; private set; } = new CancellationTokenSource();

        /// <summary>
        /// Setting it ends the dialog, as it does a window's: the view model shown now closes.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogResult;
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public ProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A dialog of its own over the application's active window; Show puts it there.
        /// </summary>
        public ProgressDialog(ProgressDialogViewModel progress) : this(Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current.MainWindow)
        {
            viewModels.Add(progress);
        }

        /// <summary>
        /// The window's dialog shows progress (over the view models it already shows). With hidden,
        /// the view model is taken in but the dialog stays hidden until ShowDialog.
        /// </summary>
        public static ProgressDialog Create(ProgressDialogViewModel progress, Window window, bool hidden = false)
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
                    Attach(dialog, window);
                }
                if (dialog.CancellationToken.IsCancellationRequested)
                {
                    dialog.CancellationToken = new CancellationTokenSource();
                }
                dialog.Show(progress);
                if (hidden)
                {
                    dialog.Hide();
                }
            });

            return dialog;
        }

        static void Attach(ProgressDialog dialog, Window window)
        {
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

        /// <summary>
        /// Shows the dialog made for one view model (new ProgressDialog(progress)).
        /// </summary>
        public void Show()
        {
            if (Parent == null)
            {
                Attach(this, owner);
            }
            if (viewModels.Count > 0)
            {
                Show(viewModels[viewModels.Count - 1]);
            }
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

        /// <summary>
        /// Closes the view model shown now, from any thread.
        /// </summary>
        public void Close()
        {
            Global.Action(() =>
            {
                if (DataContext is ProgressDialogViewModel viewModel && viewModels.Contains(viewModel))
                {
                    Close(viewModel);
                }
            });
        }

        /// <summary>
        /// Ends the dialog from any thread: every view model it shows closes.
        /// </summary>
        public void Stop()
        {
            Global.Action(() =>
            {
                foreach (var viewModel in viewModels.ToArray())
                {
                    Close(viewModel);
                }
            });
        }

        /// <summary>
        /// Hides the dialog; its view models stay, for ShowDialog to show again.
        /// </summary>
        public void Hide()
        {
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the dialog and returns once it is gone (closed, hidden, or its window closed); the
        /// UI keeps working meanwhile, so the work can close it.
        /// </summary>
        public void ShowDialog()
        {
            if (viewModels.Count > 0)
            {
                Show(viewModels[viewModels.Count - 1]);
                if (IsVisible)
                {
                    var frame = new DispatcherFrame();
                    DependencyPropertyChangedEventHandler gone = (sender, e) => frame.Continue = false;
                    IsVisibleChanged += gone;
                    Dispatcher.PushFrame(frame);
                    IsVisibleChanged -= gone;
                }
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
                // Only the user's cancel gets here (Close detaches this handler before it sets
                // IsClosed), so the work waiting on the token stops too.
                CancellationToken.Cancel();
                Close(viewModel);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ProgressDialogViewModel)?.Cancel();
        }
    }
}
