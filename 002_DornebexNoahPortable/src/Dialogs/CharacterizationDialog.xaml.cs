using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Dornebex.Noah.Portable.Controls.Common;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// The characterization editor: the grid of rows × data definitions of its view model, or its
    /// current row as a form. The view model (CharacterizationDialogViewModel*.cs) holds the
    /// work; this window shows it.
    /// </summary>
    public partial class CharacterizationDialog : NoahWindow
    {
        /// <summary>
        /// How often a long job reports its progress to the window at most.
        /// </summary>
        public static TimeSpan UpdateProgressOffset { get; } = TimeSpan.FromMilliseconds(250);

        public CharacterizationDialogViewModel ViewModel { get; private set; }

        private Task loading = Task.CompletedTask;

        public CharacterizationDialog()
        {
            InitializeComponent();
            Closed += (sender, e) => ViewModel?.Dispose();
        }

        public CharacterizationDialog(CharacterizationDialogViewModel viewModel, Window owner) : this()
        {
            ViewModel = viewModel;
            viewModel.ParentWindow = owner;
            if (owner != null && owner.IsVisible)
            {
                Owner = owner;
            }
        }

        /// <summary>
        /// Shows the view model: it loads its rows (when it has none yet) and builds the grid's
        /// columns, then the auto-save starts.
        /// </summary>
        public void Configure(CharacterizationDialogViewModel viewModel)
        {
            ViewModel = viewModel;
            viewModel.Window = this;
            viewModel.ConceptTemplate = (DataTemplate)FindResource("ConceptTemplate");
            viewModel.DoScrollToSelected += ViewModel_DoScrollToSelected;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            DataContext = viewModel;
            loading = ConfigureAsync(viewModel);
        }

        private async Task ConfigureAsync(CharacterizationDialogViewModel viewModel)
        {
            try
            {
                if (viewModel.Items == null || viewModel.Items.Count == 0)
                {
                    await viewModel.LoadAsync();
                }
                else
                {
                    // Rows deserialized (an offline work, an auto-save) before this window existed
                    // found no cell templates: they take them now.
                    foreach (var data in viewModel.Items.SelectMany(x => x.Data))
                    {
                        data.Template = viewModel.GetTemplate(data.DataDefinition, false);
                        data.TemplateExpanded = viewModel.GetTemplate(data.DataDefinition, true);
                    }
                }
                viewModel.CreateColumns();
                viewModel.ChangeAutoSaveTimer(false);
            }
            catch (Exception ex)
            {
                Global.Log(ex);
                NoahMessageBox.Show("Error loading the characterization: " + ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
            }
        }

        /// <summary>
        /// Configures and shows the window; done when its rows are loaded.
        /// </summary>
        public Task InitializeAsync(CharacterizationDialogViewModel viewModel)
        {
            Configure(viewModel);
            Show();
            return loading;
        }

        /// <summary>
        /// Opens an offline work (its recovery copy with runRecovery) to edit it offline.
        /// </summary>
        public static void OpenOffline(long idOfflineWork, bool runRecovery, Window owner)
        {
            var work = CharacterizationOfflineDatabase.LoadWorkOffline(idOfflineWork, runRecovery, out string workData, out Dictionary<int, string> items);
            var viewModel = work == null ? null : CharacterizationDialogViewModel.Deserialize(workData, items);
            if (viewModel == null)
            {
                NoahMessageBox.Show("The offline work cannot be opened.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                return;
            }
            viewModel.WorkOffline = work;
            viewModel.WorkingOffline = true;
            viewModel.ShowButtonWorkOffline = false;
            Open(viewModel, owner);
        }

        /// <summary>
        /// Opens the rows that an online auto-save kept, to save them.
        /// </summary>
        public static void OpenAutoSave(AutoSaveOnline autoSave, Window owner)
        {
            var workData = AutoSaveOnlineDatabase.LoadAutoSave(autoSave.Id, out Dictionary<int, string> items);
            var viewModel = workData == null ? null : CharacterizationDialogViewModel.Deserialize(workData, items);
            if (viewModel == null)
            {
                NoahMessageBox.Show("The auto-save cannot be opened.", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                return;
            }
            viewModel.IdAutoSave = autoSave.Id;
            Open(viewModel, owner);
        }

        private static void Open(CharacterizationDialogViewModel viewModel, Window owner)
        {
            var dialog = new CharacterizationDialog(viewModel, owner);
            dialog.Configure(viewModel);
            dialog.Show();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Columns":
                    dataGrid.Columns.Clear();
                    foreach (var column in ViewModel?.Columns ?? new List<DataGridColumn>())
                    {
                        dataGrid.Columns.Add(column);
                    }
                    UpdateFastScrollColumn();
                    break;
                case "CharacterizationDialogMode":
                    // The cells are made again, so they take what the mode changes (their
                    // editability, the expanded templates).
                    UpdateFastScrollColumn();
                    dataGrid.Items.Refresh();
                    break;
            }
        }

        /// <summary>
        /// The fast scroll column shows in the fast scroll grid only.
        /// </summary>
        private void UpdateFastScrollColumn()
        {
            var index = ViewModel?.FastScrollColumnIndex;
            var column = index == null ? null : dataGrid.Columns.FirstOrDefault(x => x.Header == ViewModel.CustomColumns[index.Value]);
            if (column != null)
            {
                column.Visibility = ViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.DataGridFastScroll ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Scrolls to the row selected when asked (the view model may ask from a worker thread).
        /// </summary>
        private void ViewModel_DoScrollToSelected(object sender, EventArgs e)
        {
            var item = ViewModel?.Items?.FirstOrDefault(x => x.IsSelected);
            if (item != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (dataGrid.IsVisible)
                    {
                        dataGrid.ScrollIntoView(item);
                    }
                }));
            }
        }

        private static CharacterizationDialogViewModel.CharacterizationItemData Cell(object sender)
        {
            return (sender as FrameworkElement)?.DataContext as CharacterizationDialogViewModel.CharacterizationItemData;
        }

        private void Cell_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var cell = Cell(sender);
            if (cell != null)
            {
                ViewModel.LastFocused = cell;
                cell.IsFocused = true;
            }
        }

        /// <summary>
        /// A cell that the keyboard focus left is no longer focused (setting it focused moves the
        /// focus back to it).
        /// </summary>
        private void Cell_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var cell = Cell(sender);
            if (cell != null && !((UIElement)sender).IsKeyboardFocusWithin)
            {
                cell.IsFocused = false;
            }
        }

        /// <summary>
        /// A cell set focused (the move after a value, the voice commands) takes the keyboard focus.
        /// </summary>
        private void Cell_IsFocusedChanged(object sender, DataTransferEventArgs e)
        {
            if (e.Property == TagProperty && Cell(sender)?.IsFocused == true)
            {
                ((UIElement)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }

        /// <summary>
        /// Enter takes the value and moves on as InputMode says.
        /// </summary>
        private void Cell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && Cell(sender) is CharacterizationDialogViewModel.CharacterizationItemData cell)
            {
                (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                if (ViewModel.HandleEnterKeyCommand.CanExecute(cell))
                {
                    ViewModel.HandleEnterKeyCommand.Execute(cell);
                }
                if (Properties.Settings.Default.SoundBeepOnPressEnter)
                {
                    Global.PlayBeepSound();
                }
                cell.IsFocused = false;
                cell.MoveNext();
                e.Handled = true;
            }
        }

        private void Cell_ValueEntered(object sender, EventArgs e)
        {
            Cell(sender)?.MoveNext();
        }

        private void MultiEnum_Closed(object sender, EventArgs e)
        {
            Cell(sender)?.MoveNext();
        }

        /// <summary>
        /// An audio cell opens the recorder with its recording; OK keeps the new one.
        /// </summary>
        private void Audio_Click(object sender, RoutedEventArgs e)
        {
            var cell = Cell(sender);
            if (cell == null)
            {
                return;
            }
            var dialog = new AudioRecorderDialog { Owner = this };
            if (cell.CurrentValue is DataFileValue value)
            {
                dialog.ViewModel.EditCommand.Execute(value);
            }
            if (dialog.ShowDialog() == true && cell.IsEditable && dialog.ViewModel.DataFileValue != null)
            {
                cell.CurrentValue = dialog.ViewModel.DataFileValue;
                cell.MoveNext();
            }
        }

        /// <summary>
        /// Icons edited in a row mark it changed.
        /// </summary>
        private void UserIcons_InputIconsChanged(object sender, UserIconsInputIconsChangedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is CharacterizationDialogViewModel.CharacterizationItem item)
            {
                item.IsIconsChanged = true;
            }
        }
    }
}
