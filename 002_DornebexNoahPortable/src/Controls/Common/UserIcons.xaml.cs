/*
 * Keeps the icons string both in the two-way Icons property and in the txtIcons box: a change of
 * the property rewrites the box, and leaving the box writes its trimmed text back and raises
 * InputIconsChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// A characterization group's icons, which the user can edit; InputIconsChanged tells of each
    /// edit.
    /// </summary>
    public partial class UserIcons : UserControl
    {
        /// <summary>
        /// The callback copies each new value straight into the box, so setting Icons to null
        /// empties it.
        /// </summary>
        public static readonly DependencyProperty IconsProperty =
            DependencyProperty.Register("Icons", typeof(string), typeof(UserIcons),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UserIcons)d).txtIcons.Text = (string)e.NewValue));

        public string Icons
        {
            get { return (string)GetValue(IconsProperty); }
            set { SetValue(IconsProperty, value); }
        }

        public event UserIconsInputIconsChangedEventHandler InputIconsChanged;

        public UserIcons()
        {
            InitializeComponent();
        }

        private void txtIcons_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text becomes null, and other text is trimmed, e.g. "  ab "
            // gives "ab".
            var icons = string.IsNullOrWhiteSpace(txtIcons.Text) ? null : txtIcons.Text.Trim();
            // The event fires only on a real change; setting Icons also runs the callback, which
            // shows the trimmed text in the box.
            if (icons != Icons)
            {
                Icons = icons;
                InputIconsChanged?.Invoke(this, new UserIconsInputIconsChangedEventArgs { Icons = icons });
            }
        }
    }
}
