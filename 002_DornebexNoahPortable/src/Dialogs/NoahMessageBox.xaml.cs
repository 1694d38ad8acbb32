using System.Windows;
using System.Windows.Media;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// The program's message box: a message, an icon and a set of buttons; Show answers the button
    /// pressed.
    /// </summary>
    public partial class NoahMessageBox : NoahWindow
    {
        /// <summary>
        /// The buttons to show (Ok, Cancel, YesNo, YesNoCancel) and the button pressed (Ok, Cancel,
        /// Yes, No).
        /// </summary>
        public enum TypeButton
        {
            Ok,
            Cancel,
            Yes,
            No,
            YesNo,
            YesNoCancel
        }

        public enum TypeIcon
        {
            Info,
            Warning,
            Error,
            Stop
        }

        private TypeButton result;

        private NoahMessageBox(string message, TypeButton typeButton, TypeIcon typeIcon, string title, string details)
        {
            InitializeComponent();
            lblMessage.Text = message;
            if (title != null)
                Title = title;
            if (details != null)
            {
                lblDetails.Text = details;
                lblDetails.Visibility = Visibility.Visible;
            }

            lblIcon.Text = typeIcon == TypeIcon.Info ? "i" : typeIcon == TypeIcon.Warning ? "!" : "✖";
            lblIcon.Foreground = typeIcon == TypeIcon.Info ? Brushes.SteelBlue : typeIcon == TypeIcon.Warning ? Brushes.DarkOrange : Brushes.Firebrick;

            var yesNo = typeButton == TypeButton.YesNo || typeButton == TypeButton.YesNoCancel;
            btnYes.Visibility = btnNo.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            btnOk.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
            btnCancel.Visibility = typeButton == TypeButton.YesNoCancel || typeButton == TypeButton.Cancel ? Visibility.Visible : Visibility.Collapsed;
            (yesNo ? btnYes : btnOk).IsDefault = true;

            // Closing the window without a button answers as the box's "no" would.
            result = typeButton == TypeButton.Ok ? TypeButton.Ok : typeButton == TypeButton.YesNo ? TypeButton.No : TypeButton.Cancel;
        }

        /// <summary>
        /// Shows the box modally and answers the button pressed. Callable from any thread: the box
        /// opens on the UI thread. With topmost it stays above every window (for boxes with no
        /// owner).
        /// </summary>
        public static TypeButton Show(string message, TypeButton typeButton, TypeIcon typeIcon, Window owner = null, string title = null, string details = null, bool topmost = false)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
                return dispatcher.Invoke(() => Show(message, typeButton, typeIcon, owner, title, details, topmost));

            var box = new NoahMessageBox(message, typeButton, typeIcon, title, details);
            if (owner != null && owner.IsVisible)
                box.Owner = owner;
            else
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            box.Topmost = topmost;
            box.ShowDialog();
            return box.result;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            result = sender == btnYes ? TypeButton.Yes : sender == btnNo ? TypeButton.No : sender == btnOk ? TypeButton.Ok : TypeButton.Cancel;
            Close();
        }
    }
}
