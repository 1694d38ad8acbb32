/*
 * Lists the two modes for plant crosses: the default mode and ByFilial.
 */
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Researches.PlantCrosses {
    public enum PlantCrossesMode {
        Default,
        ByFilial
    }
}
