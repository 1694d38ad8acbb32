using System.ComponentModel;
using Dornebex.Noah.Portable.Controls.Common;

namespace Dornebex.Noah.Portable.Controls.StockControl
{
    /// <summary>
    /// Lógica de interacción para Dialog.xaml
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

            // The designer lists nothing.
            if (Global.IsInDesignMode)
                return;

            ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
            ViewModel.Start();
        }

        /// <summary>
        /// Each listing of the items sets the pager: its pages from the total, on the page listed.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.ItemsTotal))
            {
                pager.Configure(ViewModel.ItemsRequestPage, ViewModel.ItemsTotal);
            }
        }

        private void pager_CurrentPageChanged(object sender, CurrentPageChangedEventArgs e)
        {
            ViewModel.ItemsPage = e.CurrentPage;
        }
    }
}
