using System;
using System.Windows;

namespace Dornebex.Noah.Portable.Controls.Trials.List
{
    /// <summary>
    /// Picks a trial from a list: the trials given (a search's result), or all. MyDialogResult is
    /// true when one was picked (Data.SelectedItem).
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        public DialogViewModel Data { get; } = new DialogViewModel();

        public bool? MyDialogResult { get; private set; }

        public Dialog(Guid[] ids)
        {
            InitializeComponent();
            DataContext = Data;

            if (Global.IsInDesignMode)
                return;

            Loaded += (sender, e) => Data.LoadAsync(ids);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (Data.SelectedItem == null)
                return;
            MyDialogResult = true;
            Close();
        }

        private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Ok_Click(sender, e);
        }
    }
}
