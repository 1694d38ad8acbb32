using System;
using System.ComponentModel;

namespace Dornebex.Noah.Portable.Controls.Accessions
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

            if (Global.IsInDesignMode)
                return;

            ViewModel.Window = this;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ctrPedigree.LoadAccession += Pedigree_LoadAccession;
        }

        /// <summary>
        /// The events of the accession shown; the control asks the service for them, off the UI
        /// thread.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DialogViewModel.Accession))
                return;

            var accession = ViewModel.Accession;
            if (accession == null)
                ctrEvents.Clear();
            else
                Global.ThreadPool.Enqueue(() => ctrEvents.Load(accession.Id));
        }

        /// <summary>
        /// A parent or an origin clicked in the pedigree: the window shows that accession.
        /// </summary>
        private void Pedigree_LoadAccession(Guid idAccession)
        {
            ViewModel.LoadAccession(idAccession);
        }
    }
}
