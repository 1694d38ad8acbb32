// Placeholders: the plainest classes that let the program's start compile and run. Each belongs to
// a later piece of work (its screen, the characterization editor, the offline database), which
// replaces it here with the real class.
using System;
using System.Collections.Generic;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;
using Newtonsoft.Json;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    public class Dialog : Window
    {
        public DialogViewModel ViewModel { get; } = new DialogViewModel();
    }

    // What the characterization editor asks of the accessions window: the accession to load.
    public class DialogViewModel
    {
        public string AccessionToLoad { get; set; }
        public SimpleCommand LoadAccessionCommand { get; } = new SimpleCommand(o => false, o => { });
    }
}

namespace Dornebex.Noah.Portable.Controls.GerminationTasks
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.StockControl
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

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchPlants
{
    // The research plant of a characterization row (its own file waits on the research plants work).
    public class ResearchPlantItem : BaseModel
    {
        [JsonProperty]
        public ResearchPlant Plant { get; set; }
    }
}

namespace Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery
{
    // The photo gallery (its XAML and view model belong to the files work): it shows nothing.
    public class Dialog : Window
    {
        public DialogViewModel ViewModel
        {
            get { return DataContext as DialogViewModel; }
            set { DataContext = value; }
        }
    }

    public class DialogViewModel : BaseModel
    {
        public DataFileValue DataFileValue { get; set; }
        public long? IdOfflineWork { get; set; }
        public bool ReadOnly { get; set; }
    }
}

namespace Dornebex.Noah.Portable.Dialogs
{
    // The audio recorder (its XAML belongs to the files work): it records nothing; EditCommand
    // takes the recording to edit.
    public class AudioRecorderDialog : Window
    {
        public AudioRecorderDialogViewModel ViewModel { get; } = new AudioRecorderDialogViewModel();
    }

    public class AudioRecorderDialogViewModel : BaseModel
    {
        public AudioRecorderDialogViewModel()
        {
            EditCommand = new SimpleCommand(o => true, o => DataFileValue = o as DataFileValue);
        }

        public DataFileValue DataFileValue { get; set; }
        public SimpleCommand EditCommand { get; }
    }

    // The files of an offline work (its window belongs to the offline work): it shows nothing.
    public class OfflineWorkFilesDialog : Window
    {
        public OfflineWorkFilesDialog(long idOfflineWork, CharacterizationDialogViewModel.CharacterizationConceptFileBrowser fileBrowser) { }

        public OfflineWorkFilesDialogViewModel ViewModel { get; } = new OfflineWorkFilesDialogViewModel();
    }

    public class OfflineWorkFilesDialogViewModel : BaseModel
    {
        public List<string> ListFilesBeforeOpen { get; set; }
        public SimpleCommand TakePhotoCommand { get; } = new SimpleCommand(o => false, o => { });
        public SimpleCommand UploadFileCommand { get; } = new SimpleCommand(o => false, o => { });
        public void PopulateFileList() { }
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
        public static void DeleteAutoSaveData(long id) { }
        // Keeps the editor's state (workData) and its changed rows; returns the record's id.
        public static long? SaveAutoSave(long? id, Guid idUser, string name, string workData, Dictionary<int, string> items) { return id; }
        // The editor's state and rows of a record; null when there is none.
        public static string LoadAutoSave(long id, out Dictionary<int, string> items) { items = null; return null; }
    }

    // An icons change made offline, for the upload.
    public class OfflineWorkSaveIcons
    {
        public SaveUserIconsTable Table { get; set; }
        public Guid IdObject { get; set; }
        public string Icons { get; set; }
    }

    public static class CharacterizationOfflineDatabase
    {
        // A custom column context that keeps its own offline changes.
        public interface IOfflineWorkSave
        {
            bool SaveOffline(long idOfflineWork);
        }

        // The offline works are JSON without the values that are their types' defaults.
        public static JsonSerializerSettings JsonSerializerSettingsIgnoreDefaults { get; } = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore };

        public static void DoBackup(Action<double> progress) { }
        public static void CleanBackups(int keep) { }
        public static bool GetNeedUpload() { return false; }
        // A new work (its editor state and rows); returns its id, -1 when it cannot be made.
        public static long CreateWorkOffline(Guid idCompany, string name, string workData, Dictionary<int, string> items, int numRows, int numColumns, out long workDataId) { workDataId = -1; return -1; }
        // The work's state and rows (their recovery copies with runRecovery); null when there is none.
        public static CharacterizationDialogViewModel.WorkingOfflineData LoadWorkOffline(long idOfflineWork, bool runRecovery, out string workData, out Dictionary<int, string> items) { workData = null; items = null; return null; }
        // Rows of the work's data; with autoSave, as their recovery copies.
        public static void SaveOfflineWorkDataItems(long workDataId, Dictionary<int, string> items, bool autoSave) { }
        public static bool ExistsAllWorkDataItems(long workDataId) { return false; }
        public static CharacterizationDialogViewModel.WorkingOfflineData AppendOfflineCommit(long idOfflineWork, long workDataId, string workData, Dictionary<int, string> items, string commit, string extra) { return new CharacterizationDialogViewModel.WorkingOfflineData { Id = idOfflineWork, IdData = workDataId }; }
        public static void AppendOfflineSaveIcons(long idOfflineWork, OfflineWorkSaveIcons icons) { }
        // A custom column's change (its type and JSON); returns its id, negative when not kept.
        public static long AppendOfflineCustomColumnCommit(long workDataId, string type, string commit) { return -1; }
        public static void DeleteAutoSave(long workDataId) { }
        public static void SynchronizeOfflineDataDefinitionDocumentation(List<DataDefinition> dataDefinitions) { }
    }
}
