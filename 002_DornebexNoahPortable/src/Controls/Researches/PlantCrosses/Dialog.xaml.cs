namespace Dornebex.Noah.Portable.Controls.Researches.PlantCrosses
{
    /// <summary>
    /// Lógica de interacción para Dialog.xaml
    /// </summary>
    public partial class Dialog : NoahWindow
    {
        public Dialog()
        {
            InitializeComponent();
        }
    }
}
