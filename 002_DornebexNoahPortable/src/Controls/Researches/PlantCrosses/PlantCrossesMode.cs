using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.Controls.ResearchPlants;
using Dornebex.Noah.Portable.Controls.RoundSelection;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using static Dornebex.Noah.Portable.Controls.ResearchPlants.ResearchPlant;

namespace Dornebex.Noah.Portable.Controls.Researches.PlantCrosses {
    /// <summary>
    /// Default is the zero value; ByFilial must be chosen explicitly.
    /// </summary>
    public enum PlantCrossesMode {
        Default,
        ByFilial
    }
}
