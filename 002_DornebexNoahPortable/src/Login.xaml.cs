using System;
using System.Windows;

namespace Dornebex.Noah.Portable
{
    /// <summary>
    /// Asks the user and password and opens the session (Global.Login); on success MainWindow
    /// takes over. An empty field, a wrong password or a failed connection is told here, and the
    /// window stays for another try.
    /// </summary>
    public partial class Login : NoahWindow
    {
        public Login()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtUser.Focus();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            var user = txtUser.Text.Trim();
            var password = txtPassword.Password;
            if (user.Length == 0 || password.Length == 0)
            {
                lblMessage.Text = "Please, enter the user and the password.";
                (user.Length == 0 ? (UIElement)txtUser : txtPassword).Focus();
                return;
            }

            lblMessage.Text = "Connecting...";
            IsEnabled = false;
            // The service is called away from the UI thread, so the window keeps drawing.
            Global.ThreadPool.Enqueue(() =>
            {
                string error = null;
                try
                {
                    if (!Global.Login(user, password, null))
                        error = "Wrong user or password.";
                }
                catch (Exception ex)
                {
                    Global.Log("Login", "Exception", ex.ToString());
                    error = "Could not connect to Noah: " + ex.Message;
                }
                Global.Action(() =>
                {
                    if (error == null)
                    {
                        new MainWindow().Show();
                        Close();
                        return;
                    }
                    lblMessage.Text = error;
                    IsEnabled = true;
                    txtPassword.Focus();
                    txtPassword.SelectAll();
                });
            });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
