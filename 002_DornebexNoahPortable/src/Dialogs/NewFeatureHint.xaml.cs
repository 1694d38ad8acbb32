using System.Linq;
using System.Windows;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Where the hint stands beside its target.
    /// </summary>
    public enum NewFeatureHintAlignMode
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// A note beside a control telling of a new feature. Each hint (by its key) shows until the
    /// user dismisses it with OK; the keys dismissed are kept in the settings.
    /// </summary>
    public partial class NewFeatureHint : Window
    {
        private readonly string key;
        private readonly NewFeatureHintAlignMode alignMode;
        private readonly FrameworkElement target;

        private NewFeatureHint(string key, string text, NewFeatureHintAlignMode alignMode, FrameworkElement target)
        {
            InitializeComponent();
            this.key = key;
            this.alignMode = alignMode;
            this.target = target;
            lblText.Text = text;
        }

        public static void Show(string key, string text, NewFeatureHintAlignMode alignMode, Window owner, FrameworkElement target)
        {
            if ((Properties.Settings.Default.NewFeatureHintsShown ?? "").Split(';').Contains(key))
                return;
            new NewFeatureHint(key, text, alignMode, target) { Owner = owner }.Show();
        }

        /// <summary>
        /// Once the hint has its size, it is placed beside the target (screen coordinates turned
        /// into the window's units).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var corner = PresentationSource.FromVisual(target).CompositionTarget.TransformFromDevice.Transform(target.PointToScreen(new Point(0, 0)));
            var middleLeft = corner.X + (target.ActualWidth - ActualWidth) / 2;
            var middleTop = corner.Y + (target.ActualHeight - ActualHeight) / 2;
            switch (alignMode)
            {
                case NewFeatureHintAlignMode.Left:
                    Left = corner.X - ActualWidth - 5;
                    Top = middleTop;
                    break;
                case NewFeatureHintAlignMode.Right:
                    Left = corner.X + target.ActualWidth + 5;
                    Top = middleTop;
                    break;
                case NewFeatureHintAlignMode.Top:
                    Left = middleLeft;
                    Top = corner.Y - ActualHeight - 5;
                    break;
                default:
                    Left = middleLeft;
                    Top = corner.Y + target.ActualHeight + 5;
                    break;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            var settings = Properties.Settings.Default;
            settings.NewFeatureHintsShown = string.IsNullOrEmpty(settings.NewFeatureHintsShown) ? key : settings.NewFeatureHintsShown + ";" + key;
            settings.Save();
            Close();
        }
    }
}
