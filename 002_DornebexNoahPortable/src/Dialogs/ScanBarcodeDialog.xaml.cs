using System;
using System.Windows;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Reads a code: a scanner working as a keyboard types it and presses Enter, or the user types
    /// it. The code goes to the caller; an empty code or a cancel gives nothing.
    /// </summary>
    public partial class ScanBarcodeDialog : NoahWindow
    {
        private string code;

        private ScanBarcodeDialog()
        {
            InitializeComponent();
        }

        public static void Show(Window owner, Action<string> onCode)
        {
            var dialog = new ScanBarcodeDialog();
            if (owner != null && owner.IsVisible)
                dialog.Owner = owner;
            else
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dialog.ShowDialog();
            if (!string.IsNullOrEmpty(dialog.code))
                onCode(dialog.code);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtCode.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            code = txtCode.Text.Trim();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
