/*
 * Each of the three dependency properties copies its value into the control's view model through
 * its change callback. A click opens the gallery as a modal window over a new DialogViewModel
 * filled from those values. When the gallery closes, a different value is written back through
 * DataFileValue.
 */
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery
{
    /// <summary>
    /// A cell's photos: a click opens them in the gallery, and a value that the gallery changed
    /// (unless ReadOnly) becomes the cell's (DataFileValue binds both ways).
    /// </summary>
    public partial class DataPhotoCellViewer : UserControl
    {
        /// <summary>
        /// A value that is not a DataFileValue reaches the view model as null.
        /// </summary>
        public static readonly DependencyProperty DataFileValueProperty =
            DependencyProperty.Register("DataFileValue", typeof(object), typeof(DataPhotoCellViewer),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataPhotoCellViewer)d).ViewModel.DataFileValue = e.NewValue as DataFileValue));

        public static readonly DependencyProperty IdOfflineWorkProperty =
            DependencyProperty.Register("IdOfflineWork", typeof(long?), typeof(DataPhotoCellViewer),
                new PropertyMetadata(null, (d, e) => ((DataPhotoCellViewer)d).ViewModel.IdOfflineWork = (long?)e.NewValue));

        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register("ReadOnly", typeof(bool), typeof(DataPhotoCellViewer),
                new PropertyMetadata(false, (d, e) => ((DataPhotoCellViewer)d).ViewModel.ReadOnly = (bool)e.NewValue));

        public DataPhotoCellViewer()
        {
            InitializeComponent();
            // Only the button gets the view model as context, so the control's own inherited
            // context, used by its bindings, stays as it is.
            btnOpen.DataContext = ViewModel;
        }

        public DataPhotoCellViewerViewModel ViewModel { get; } = new DataPhotoCellViewerViewModel();

        public object DataFileValue
        {
            get { return GetValue(DataFileValueProperty); }
            set { SetValue(DataFileValueProperty, value); }
        }

        public long? IdOfflineWork
        {
            get { return (long?)GetValue(IdOfflineWorkProperty); }
            set { SetValue(IdOfflineWorkProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Dialog { Owner = Window.GetWindow(this) };
            dialog.ViewModel = new DialogViewModel
            {
                DataFileValue = ViewModel.DataFileValue,
                IdOfflineWork = ViewModel.IdOfflineWork,
                ReadOnly = ViewModel.ReadOnly
            };
            // ShowDialog blocks until the gallery closes, so the check below reads its final
            // value.
            dialog.ShowDialog();
            // This is a reference comparison. The gallery replaces its DataFileValue with its
            // working copy only when marks are saved, so a gallery closed without marks writes
            // nothing back.
            if (!ViewModel.ReadOnly && dialog.ViewModel.DataFileValue != ViewModel.DataFileValue)
            {
                // Going through the dependency property runs its callback, which updates the view
                // model, and pushes the value to the cell's two-way binding.
                DataFileValue = dialog.ViewModel.DataFileValue;
            }
        }
    }
}
