namespace Dornebex.Noah.Portable.Controls.Researches.ResearchPlants
{
    /// <summary>
    /// Lógica de interacción para Dialog.xaml
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        public Dialog()
        {
            InitializeComponent();
            // The rows' messages and the windows opened from the list belong to this window.
            ((DialogViewModel)DataContext).Window = this;
        }
    }
}
