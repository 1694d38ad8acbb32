/*
 * Enumerates the kinds of object a file browser entry can stand for, from the root directory and
 * plain entries to accessions, inventory tasks, research plants, trials and accession-research
 * links.
 */
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.Controls.Common;
using Dornebex.Noah.Portable.Controls.Researches.PlantCrosses;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.FileBrowser {
    public enum ObjectType {
        RootDirectory,
        Entry,
        Accession,
        InventoryTask,
        ResearchPlant,
        Trial,
        AccessionResearchSelection,
        AccessionResearchPlant
    }
}
