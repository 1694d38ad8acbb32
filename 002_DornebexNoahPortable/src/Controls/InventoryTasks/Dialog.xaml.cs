/*
 * Hosts the inventory task window. It takes its view model from the window's resources, hands it
 * this window and the three state templates, and moves focus to the scan box with its text
 * selected each time the view model raises SelectScanCode.
 */
using System;
using System.Windows;

namespace Dornebex.Noah.Portable.Controls.InventoryTasks
{
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        public DialogViewModel ViewModel
        {
            get
            {
                return Resources["MyViewModel"] as DialogViewModel;
            }
        }

        public Dialog()
        {
            InitializeComponent();

            // In the designer the view model gets no window, no templates and no handler.
            if (Global.IsInDesignMode)
                return;

            ViewModel.Window = this;
            ViewModel.StatePendingTemplate = Resources["StatePendingTemplate"] as DataTemplate;
            ViewModel.StateOkTemplate = Resources["StateOkTemplate"] as DataTemplate;
            ViewModel.StateBadTemplate = Resources["StateBadTemplate"] as DataTemplate;
            ViewModel.SelectScanCode += ViewModel_SelectScanCode;
        }

        /// <summary>
        /// After a scan or a save the scan box takes the next code.
        /// </summary>
        private void ViewModel_SelectScanCode(object sender, EventArgs e)
        {
            txtScan.Focus();
            txtScan.SelectAll();
        }
    }
}
