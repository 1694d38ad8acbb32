/*
 * Both entry points build the box through Create and read the answer from the private result
 * field, which starts as Cancel and only btnOk_Click sets to Ok. Show blocks on ShowDialog and
 * returns the answer with the text through an out parameter. ShowAsync opens the box modelessly,
 * returns at once and passes text and answer to the callback from the Closed event. Callers off
 * the UI thread are re-dispatched to it first. Value reads the password box or the text box,
 * depending on the password flag.
 */
using System;
using System.Windows;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Asks the user for a text. Show waits for the answer; ShowAsync hands it to a callback when
    /// the box closes. Anything but Ok (Cancel, the close box) answers Cancel and no text.
    /// </summary>
    public partial class NoahInputBox : NoahWindow
    {
        public enum TypeButton
        {
            Ok,
            Cancel
        }

        /// <summary>
        /// Null accepts any text.
        /// </summary>
        private readonly Func<string, bool> validate;
        private readonly bool password;
        private TypeButton result = TypeButton.Cancel;

        /// <summary>
        /// validate (may be null) must accept the text for Ok to close the box; wide makes it wider,
        /// multiline takes several lines, password hides what is typed; visibility is the Cancel
        /// button's.
        /// </summary>
        private NoahInputBox(string message, string defaultText, Func<string, bool> validate, bool multiline, bool wide, bool password, Visibility visibility)
        {
            InitializeComponent();
            this.validate = validate;
            this.password = password;
            lblMessage.Text = message;
            txtValue.Text = defaultText ?? string.Empty;
            if (wide)
                Width = 600;
            if (multiline)
            {
                txtValue.AcceptsReturn = true;
                txtValue.TextWrapping = TextWrapping.Wrap;
                txtValue.Height = 120;
            }
            if (password)
            {
                txtValue.Visibility = Visibility.Collapsed;
                pwdValue.Visibility = Visibility.Visible;
                // The hidden text box keeps the default too, but Value reads only the password box
                // in password mode.
                pwdValue.Password = defaultText ?? string.Empty;
            }
            btnCancel.Visibility = visibility;
            Loaded += (sender, e) =>
            {
                if (password)
                {
                    pwdValue.Focus();
                }
                else
                {
                    txtValue.Focus();
                    // Selecting the default text lets typing replace it at once.
                    txtValue.SelectAll();
                }
            };
        }

        private string Value => password ? pwdValue.Password : txtValue.Text;

        public static TypeButton Show(out string text, string message, string defaultText, Func<string, bool> validate = null, bool multiline = false, bool wide = false, bool password = false, Window owner = null, Visibility visibility = Visibility.Visible)
        {
            // Callers on a worker thread (a row's state change) are answered from the UI thread.
            var dispatcher = Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                string answer = null;
                // An out parameter cannot be used inside a lambda, so the answer goes through a
                // local and is copied out afterward.
                var result = dispatcher.Invoke(() => Show(out answer, message, defaultText, validate, multiline, wide, password, owner, visibility));
                text = answer;
                return result;
            }

            var box = Create(message, defaultText, validate, multiline, wide, password, owner, visibility);
            box.ShowDialog();
            // The text is null for every answer but Ok, even if the user typed something.
            text = box.result == TypeButton.Ok ? box.Value : null;
            return box.result;
        }

        public static void ShowAsync(string message, Action<string, TypeButton> callback, string defaultText, Func<string, bool> validate = null, bool multiline = false, bool wide = false, bool password = false, Window owner = null, Visibility visibility = Visibility.Visible)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                // BeginInvoke does not wait, so the caller returns before the box opens; the
                // callback later runs on the UI thread.
                dispatcher.BeginInvoke(new Action(() => ShowAsync(message, callback, defaultText, validate, multiline, wide, password, owner, visibility)));
                return;
            }

            var box = Create(message, defaultText, validate, multiline, wide, password, owner, visibility);
            // Closed fires however the box closes, so the callback always gets exactly one answer.
            box.Closed += (sender, e) => callback(box.result == TypeButton.Ok ? box.Value : null, box.result);
            box.Show();
        }

        private static NoahInputBox Create(string message, string defaultText, Func<string, bool> validate, bool multiline, bool wide, bool password, Window owner, Visibility visibility)
        {
            var box = new NoahInputBox(message, defaultText, validate, multiline, wide, password, visibility);
            // A hidden or null owner is not attached; the box then centers on the screen.
            if (owner != null && owner.IsVisible)
                box.Owner = owner;
            else
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return box;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Rejected text leaves the box open with no message, and result stays Cancel.
            if (validate != null && !validate(Value))
                return;
            result = TypeButton.Ok;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
