// Placeholders: the plainest classes that let the program's start compile and run. Each belongs to
// a later piece of work (its screen, the characterization editor, the offline database), which
// replaces it here with the real class.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.InventoryTasks
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.StockControl
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchGermination
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchPlants
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.Researches.PlantCrosses
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.CharacterizationOffline
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Dialogs
{
    public class CharacterizationDialog : Window
    {
        public static void OpenAutoSave(Tools.AutoSaveOnline autoSave, Window owner) { }
    }
}

namespace Dornebex.Noah.Portable.Tools
{
    public class AutoSaveOnline
    {
        public long Id { get; set; } = -1;
        public string Name { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public static class AutoSaveOnlineDatabase
    {
        public static void CleanAutoSave(Guid idUser) { }
        public static List<AutoSaveOnline> ListAutoSave(Guid idUser) { return new List<AutoSaveOnline>(); }
        public static void DeleteAutoSave(long id) { }
    }

    public static class CharacterizationOfflineDatabase
    {
        public static void DoBackup(Action<double> progress) { }
        public static void CleanBackups(int keep) { }
        public static bool GetNeedUpload() { return false; }
    }
}
