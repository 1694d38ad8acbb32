using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dornebex.Noah.Portable.Controls.FileBrowser;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Newtonsoft.Json;
using UtilitiesLibrary.Data.SQLiteUtilities;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using DirectoryInfo = System.IO.DirectoryInfo;

namespace Dornebex.Noah.Portable.Tools
{
    /// <summary>
    /// The characterization works kept offline, in LocalData/CharacterizationOffline.sqlite: each
    /// work's editor state and rows (with their auto-saved copies), and its saves in the order they
    /// were made (commits of values, icons, custom column changes, research selections, files),
    /// which StartUpload sends to the service. The work's files live in its folder (GetWorkDirectory).
    /// </summary>
    public static class CharacterizationOfflineDatabase
    {
        /// <summary>
        /// A custom column context that keeps its own offline changes.
        /// </summary>
        public interface IOfflineWorkSave
        {
            bool SaveOffline(long idOfflineWork);
        }

        /// <summary>
        /// What a work's saved state carries besides its rows.
        /// </summary>
        [Flags]
        public enum OfflineWorkOptions
        {
            HasUndoState = 1,
            HasTempCaptureState = 2
        }

        /// <summary>
        /// What shows a work's upload (a row of the Characterization Offline window).
        /// </summary>
        public interface IOfflineWorkStatus
        {
            void UpdateStatus(bool isUploading, double progress, string totalUploaded_totalSaves, string progresLabel, bool isError);
        }

        /// <summary>
        /// The offline works are JSON without the values that are their types' defaults.
        /// </summary>
        public static JsonSerializerSettings JsonSerializerSettingsIgnoreDefaults { get; } = new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore };

        // The kinds of save (OfflineWorkSave.Type). A file's save holds its full name (Data) and
        // its owner (Extra, FileOwner).
        private const string SaveCommit = "Commit";
        private const string SaveIcons = "Icons";
        private const string SaveCustomColumn = "CustomColumn";
        private const string SaveResearchSelection = "ResearchSelection";
        private const string SaveFile = "File";

        // Dates are UTC. The online auto-saves (AutoSaveOnlineDatabase) live in this file too.
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS OfflineWork (Id INTEGER PRIMARY KEY AUTOINCREMENT, IdCompany GUID NOT NULL, Name TEXT, NumRows INTEGER NOT NULL, NumColumns INTEGER NOT NULL, AllowUpload BOOLEAN NOT NULL DEFAULT 1, CreatedAt DATETIME NOT NULL, DeletedAt DATETIME);
CREATE TABLE IF NOT EXISTS OfflineWorkData (Id INTEGER PRIMARY KEY AUTOINCREMENT, IdOfflineWork INTEGER NOT NULL, WorkData TEXT);
CREATE TABLE IF NOT EXISTS OfflineWorkDataItem (Id INTEGER PRIMARY KEY AUTOINCREMENT, IdOfflineWorkData INTEGER NOT NULL, ArrayIndex INTEGER NOT NULL, ItemData TEXT, AutoSave TEXT, UNIQUE (IdOfflineWorkData, ArrayIndex));
CREATE TABLE IF NOT EXISTS OfflineWorkSave (Id INTEGER PRIMARY KEY AUTOINCREMENT, IdOfflineWork INTEGER NOT NULL, Type TEXT NOT NULL, Data TEXT, Extra TEXT, Length INTEGER NOT NULL, CreatedAt DATETIME NOT NULL, UploadedAt DATETIME, Exception TEXT);
CREATE TABLE IF NOT EXISTS DataDefinition (Id GUID PRIMARY KEY, Data TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS AutoSave (Id INTEGER PRIMARY KEY AUTOINCREMENT, IdUser GUID NOT NULL, Name TEXT, WorkData TEXT, UpdatedAt DATETIME NOT NULL);
CREATE TABLE IF NOT EXISTS AutoSaveItem (IdAutoSave INTEGER NOT NULL, ArrayIndex INTEGER NOT NULL, ItemData TEXT, PRIMARY KEY (IdAutoSave, ArrayIndex));
CREATE VIEW IF NOT EXISTS ViewOfflineWorkStats AS SELECT OfflineWork.Id AS IdOfflineWork,
	COUNT(OfflineWorkSave.Id) AS TotalSaves,
	COUNT(OfflineWorkSave.UploadedAt) AS TotalSavesUploaded,
	COUNT(OfflineWorkSave.Exception) AS TotalSavesWithException,
	(SELECT Exception FROM OfflineWorkSave S WHERE S.IdOfflineWork = OfflineWork.Id AND S.Exception IS NOT NULL ORDER BY S.Id LIMIT 1) AS FirstException,
	MAX(OfflineWorkSave.UploadedAt) AS LastUploadedAt,
	SUM(OfflineWorkSave.Type = 'File') AS TotalFiles,
	EXISTS (SELECT 1 FROM OfflineWorkData D INNER JOIN OfflineWorkDataItem I ON I.IdOfflineWorkData = D.Id WHERE D.IdOfflineWork = OfflineWork.Id AND I.AutoSave IS NOT NULL) AS HasAutoSave
FROM OfflineWork LEFT JOIN OfflineWorkSave ON OfflineWorkSave.IdOfflineWork = OfflineWork.Id
GROUP BY OfflineWork.Id;
CREATE VIEW IF NOT EXISTS ViewOfflineWorkSize AS SELECT OfflineWork.Id AS IdOfflineWork,
	IFNULL((SELECT SUM(Length) FROM OfflineWorkSave S WHERE S.IdOfflineWork = OfflineWork.Id), 0)
	+ IFNULL((SELECT SUM(IFNULL(LENGTH(D.WorkData), 0) + IFNULL(LENGTH(I.ItemData), 0) + IFNULL(LENGTH(I.AutoSave), 0)) FROM OfflineWorkData D LEFT JOIN OfflineWorkDataItem I ON I.IdOfflineWorkData = D.Id WHERE D.IdOfflineWork = OfflineWork.Id), 0) AS TotalLength
FROM OfflineWork;";

        private static readonly Dictionary<long, List<IOfflineWorkStatus>> statuses = new Dictionary<long, List<IOfflineWorkStatus>>();

        public static event EventHandler IsUploadingChanged;

        public static bool IsUploading { get; private set; }

        private static string DatabaseFile => Path.Combine(Global.GetLocalDataDirectory(), "CharacterizationOffline.sqlite");

        private static string BackupDirectory => Directory.CreateDirectory(Path.Combine(Global.GetLocalDataDirectory(), "Backups")).FullName;

        /// <summary>
        /// The database, made on first use; the caller disposes it.
        /// </summary>
        public static SQLiteConnector GetDatabase()
        {
            var db = new SQLiteConnector(DatabaseFile, System.Data.SQLite.SynchronizationModes.Normal, false, false);
            if (db.UserVersion == 0)
            {
                db.Execute(Schema);
                db.UserVersion = 1;
            }
            return db;
        }

        /// <summary>
        /// The folder of the work's files (that of DataFileValue.GetFilename).
        /// </summary>
        public static string GetWorkDirectory(long idOfflineWork)
        {
            return Path.Combine(Path.GetTempPath(), "NoahCache", "Offline" + idOfflineWork);
        }

        #region Backups

        /// <summary>
        /// Copies the database into LocalData/Backups; progress gets the share done.
        /// </summary>
        public static void DoBackup(Action<double> progress)
        {
            var file = new FileInfo(DatabaseFile);
            if (!file.Exists)
                return;
            var backup = Path.Combine(BackupDirectory, $"CharacterizationOffline_{DateTime.Now:yyyyMMdd_HHmmss}.sqlite");
            using (var source = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = File.Create(backup))
            {
                var buffer = new byte[1 << 20];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, read);
                    progress?.Invoke(source.Position / (double)source.Length);
                }
            }
        }

        /// <summary>
        /// Keeps the newest backups, as many as keep.
        /// </summary>
        public static void CleanBackups(int keep)
        {
            foreach (var file in new DirectoryInfo(BackupDirectory).GetFiles("CharacterizationOffline_*.sqlite").OrderByDescending(x => x.Name).Skip(Math.Max(0, keep)))
                file.Delete();
        }

        #endregion

        #region Works

        /// <summary>
        /// A new work (its editor state and rows); returns its id, -1 when it cannot be made.
        /// </summary>
        public static long CreateWorkOffline(Guid idCompany, string name, string workData, Dictionary<int, string> items, int numRows, int numColumns, out long workDataId)
        {
            try
            {
                using (var db = GetDatabase())
                {
                    var id = db.GetScalar<long>("INSERT INTO OfflineWork (IdCompany, Name, NumRows, NumColumns, CreatedAt) VALUES ({0}, {1}, {2}, {3}, {4}) RETURNING Id", idCompany, name, numRows, numColumns, DateTime.UtcNow);
                    workDataId = db.GetScalar<long>("INSERT INTO OfflineWorkData (IdOfflineWork, WorkData) VALUES ({0}, {1}) RETURNING Id", id, workData);
                    SaveItems(db, workDataId, items, "ItemData");
                    return id;
                }
            }
            catch (Exception ex)
            {
                Global.Log(ex);
                workDataId = -1;
                return -1;
            }
        }

        /// <summary>
        /// The work's state and rows (their auto-saved copies with runRecovery); null when there is
        /// no such work.
        /// </summary>
        public static CharacterizationDialogViewModel.WorkingOfflineData LoadWorkOffline(long idOfflineWork, bool runRecovery, out string workData, out Dictionary<int, string> items)
        {
            workData = null;
            items = null;
            using (var db = GetDatabase())
            {
                var work = GetWork(db, idOfflineWork, out workData);
                if (work != null)
                {
                    var query = db.GetCommand();
                    query.SQL = $"SELECT ArrayIndex, {(runRecovery ? "IFNULL(AutoSave, ItemData)" : "ItemData")} AS ItemData FROM OfflineWorkDataItem WHERE IdOfflineWorkData = @pIdData";
                    query.AddParameter("@pIdData", work.IdData);
                    items = db.Select(query).Rows.Where(x => x.Get<string>("ItemData") != null).ToDictionary(x => x.Get<int>("ArrayIndex"), x => x.Get<string>("ItemData"));
                }
                return work;
            }
        }

        private static CharacterizationDialogViewModel.WorkingOfflineData GetWork(SQLiteConnector db, long idOfflineWork, out string workData)
        {
            var row = db.SelectRow(@"SELECT OfflineWork.IdCompany AS IdCompany, OfflineWork.NumRows AS NumRows, OfflineWorkData.Id AS IdData, OfflineWorkData.WorkData AS WorkData, ViewOfflineWorkStats.HasAutoSave AS HasAutoSave
FROM OfflineWork
INNER JOIN OfflineWorkData ON OfflineWorkData.IdOfflineWork = OfflineWork.Id
INNER JOIN ViewOfflineWorkStats ON ViewOfflineWorkStats.IdOfflineWork = OfflineWork.Id
WHERE OfflineWork.Id = {0}", idOfflineWork);
            workData = row?.Get<string>("WorkData");
            return row == null ? null : new CharacterizationDialogViewModel.WorkingOfflineData
            {
                Id = idOfflineWork,
                IdCompany = row.Get<Guid>("IdCompany"),
                IdData = row.Get<long>("IdData"),
                NumRows = row.Get<int>("NumRows"),
                HasAutoSave = row.Get<bool>("HasAutoSave")
            };
        }

        /// <summary>
        /// Rows of the work's data (an index and its JSON each); with autoSave, as their auto-saved
        /// copies, which the next commit drops.
        /// </summary>
        public static void SaveOfflineWorkDataItems(long workDataId, Dictionary<int, string> items, bool autoSave)
        {
            using (var db = GetDatabase())
                SaveItems(db, workDataId, items, autoSave ? "AutoSave" : "ItemData");
        }

        private static void SaveItems(SQLiteConnector db, long workDataId, Dictionary<int, string> items, string column)
        {
            db.Execute("BEGIN");
            foreach (var item in items ?? new Dictionary<int, string>())
                db.Execute($"INSERT INTO OfflineWorkDataItem (IdOfflineWorkData, ArrayIndex, {column}) VALUES ({{0}}, {{1}}, {{2}}) ON CONFLICT (IdOfflineWorkData, ArrayIndex) DO UPDATE SET {column} = excluded.{column}", workDataId, item.Key, item.Value);
            db.Execute("COMMIT");
        }

        /// <summary>
        /// True when every row of the work has its data.
        /// </summary>
        public static bool ExistsAllWorkDataItems(long workDataId)
        {
            using (var db = GetDatabase())
                return db.GetScalar<bool>(@"SELECT COUNT(OfflineWorkDataItem.Id) >= OfflineWork.NumRows FROM OfflineWorkData
INNER JOIN OfflineWork ON OfflineWork.Id = OfflineWorkData.IdOfflineWork
LEFT JOIN OfflineWorkDataItem ON OfflineWorkDataItem.IdOfflineWorkData = OfflineWorkData.Id AND OfflineWorkDataItem.ItemData IS NOT NULL
WHERE OfflineWorkData.Id = {0}", workDataId);
        }

        /// <summary>
        /// A save of the work: its new state and changed rows (their auto-saved copies dropped), and
        /// the values and extras saved (JSON) as a commit to upload. Gives the work as it now is.
        /// </summary>
        public static CharacterizationDialogViewModel.WorkingOfflineData AppendOfflineCommit(long idOfflineWork, long workDataId, string workData, Dictionary<int, string> items, string commit, string extra)
        {
            return AppendOfflineCommit(idOfflineWork, workDataId, workData, items, commit, extra, out _);
        }

        /// <summary>
        /// The same, giving the commit's save (-1 with none).
        /// </summary>
        public static CharacterizationDialogViewModel.WorkingOfflineData AppendOfflineCommit(long idOfflineWork, long workDataId, string workData, Dictionary<int, string> items, string commit, string extra, out long idCommit)
        {
            using (var db = GetDatabase())
            {
                db.Execute("UPDATE OfflineWorkData SET WorkData = {0} WHERE Id = {1}", workData, workDataId);
                db.Execute("UPDATE OfflineWorkDataItem SET AutoSave = NULL WHERE IdOfflineWorkData = {0}", workDataId);
                SaveItems(db, workDataId, items, "ItemData");
                idCommit = commit != null || extra != null ? AppendSave(db, idOfflineWork, SaveCommit, commit, extra, (commit?.Length ?? 0) + (extra?.Length ?? 0)) : -1;
                return GetWork(db, idOfflineWork, out _);
            }
        }

        /// <summary>
        /// The values of a commit (a save of a work), each with its data definition's name.
        /// </summary>
        public static List<Tuple<string, CharacterizationDataValue>> LoadCommit(long idCommit)
        {
            using (var db = GetDatabase())
            {
                var commit = db.GetScalar<string>("SELECT Data FROM OfflineWorkSave WHERE Id = {0} AND Type = {1}", idCommit, SaveCommit);
                var values = (commit == null ? null : JsonConvert.DeserializeObject<List<CharacterizationDataValue>>(commit, JsonSerializerSettingsIgnoreDefaults)) ?? new List<CharacterizationDataValue>();
                return values.Select(x => Tuple.Create(JsonConvert.DeserializeObject<DataDefinition>(db.GetScalar<string>("SELECT Data FROM DataDefinition WHERE Id = {0}", x.IdDataDefinition) ?? "{}").Name, x)).ToList();
            }
        }

        /// <summary>
        /// A work's state to keep: its rows by index (as the editor's Serialize gives them) and its
        /// name, that SaveOffline writes into a work. The editor keeps none of the options' states.
        /// </summary>
        public static IOfflineWorkSave SerializeWorkState(OfflineWorkOptions options, string name, Dictionary<int, string> items)
        {
            return new WorkState { Name = name, Items = items };
        }

        private class WorkState : IOfflineWorkSave
        {
            public string Name;
            public Dictionary<int, string> Items;

            public bool SaveOffline(long idOfflineWork)
            {
                using (var db = GetDatabase())
                {
                    var work = GetWork(db, idOfflineWork, out _);
                    if (work == null)
                        return false;
                    SaveItems(db, work.IdData, Items, "ItemData");
                    if (Name != null)
                        db.Execute("UPDATE OfflineWork SET Name = {0} WHERE Id = {1}", Name, idOfflineWork);
                    return true;
                }
            }
        }

        /// <summary>
        /// Drops the auto-saved copies of the work's rows.
        /// </summary>
        public static void DeleteAutoSave(long workDataId)
        {
            using (var db = GetDatabase())
                db.Execute("UPDATE OfflineWorkDataItem SET AutoSave = NULL WHERE IdOfflineWorkData = {0}", workDataId);
        }

        public static void AppendOfflineSaveIcons(long idOfflineWork, OfflineWorkSaveIcons icons)
        {
            var data = JsonConvert.SerializeObject(icons);
            using (var db = GetDatabase())
                AppendSave(db, idOfflineWork, SaveIcons, data, null, data.Length);
        }

        /// <summary>
        /// A custom column's change (its type and JSON); returns its id, negative when not kept.
        /// </summary>
        public static long AppendOfflineCustomColumnCommit(long workDataId, string type, string commit)
        {
            using (var db = GetDatabase())
            {
                var idOfflineWork = db.GetScalar<long?>("SELECT IdOfflineWork FROM OfflineWorkData WHERE Id = {0}", workDataId);
                return idOfflineWork == null ? -1 : AppendSave(db, idOfflineWork.Value, SaveCustomColumn, commit, type, commit?.Length ?? 0);
            }
        }

        public static void AppendOfflineResearchSelection(long idOfflineWork, OfflineWorkResearchSelectionSaveData selection)
        {
            var data = JsonConvert.SerializeObject(selection);
            using (var db = GetDatabase())
                AppendSave(db, idOfflineWork, SaveResearchSelection, data, null, data.Length);
        }

        /// <summary>
        /// A file kept with the work for the files of an object (ObjectType, IdObject).
        /// </summary>
        public static void AppendOfflineFile(long idOfflineWork, ObjectType objectType, Guid idObject, string filename)
        {
            using (var db = GetDatabase())
                AppendSave(db, idOfflineWork, SaveFile, filename, FileOwner(objectType, idObject), new FileInfo(filename).Length);
        }

        /// <summary>
        /// The full names of the files kept with the work for an object.
        /// </summary>
        public static List<string> ListOfflineFiles(long idOfflineWork, ObjectType objectType, Guid idObject)
        {
            using (var db = GetDatabase())
            {
                var query = db.GetCommand();
                query.SQL = "SELECT Data FROM OfflineWorkSave WHERE IdOfflineWork = @pId AND Type = @pType AND Extra = @pOwner ORDER BY Id";
                query.AddParameter("@pId", idOfflineWork);
                query.AddParameter("@pType", SaveFile);
                query.AddParameter("@pOwner", FileOwner(objectType, idObject));
                return db.Select(query).Rows.Select(x => x.Get<string>("Data")).ToList();
            }
        }

        private static string FileOwner(ObjectType objectType, Guid idObject)
        {
            return $"{(int)objectType}:{idObject:N}";
        }

        private static long AppendSave(SQLiteConnector db, long idOfflineWork, string type, string data, string extra, long length)
        {
            return db.GetScalar<long>("INSERT INTO OfflineWorkSave (IdOfflineWork, Type, Data, Extra, Length, CreatedAt) VALUES ({0}, {1}, {2}, {3}, {4}, {5}) RETURNING Id", idOfflineWork, type, data, extra, length, DateTime.UtcNow);
        }

        /// <summary>
        /// Keeps the data definitions of the works offline (the upload reads their types).
        /// </summary>
        public static void SynchronizeOfflineDataDefinitionDocumentation(List<DataDefinition> dataDefinitions)
        {
            using (var db = GetDatabase())
            {
                db.Execute("BEGIN");
                foreach (var dataDefinition in dataDefinitions ?? new List<DataDefinition>())
                    db.Execute("INSERT OR REPLACE INTO DataDefinition (Id, Data) VALUES ({0}, {1})", dataDefinition.Id, JsonConvert.SerializeObject(dataDefinition));
                db.Execute("COMMIT");
            }
        }

        public static void ChangeAllowUpload(long idOfflineWork, bool allowUpload)
        {
            using (var db = GetDatabase())
                db.Execute("UPDATE OfflineWork SET AllowUpload = {0} WHERE Id = {1}", allowUpload, idOfflineWork);
        }

        /// <summary>
        /// Into the trash (trash) or out of it; false when there is no such work.
        /// </summary>
        public static bool MoveWorkToTrash(long idOfflineWork, bool trash)
        {
            using (var db = GetDatabase())
                return db.Execute("UPDATE OfflineWork SET DeletedAt = {0} WHERE Id = {1}", trash ? DateTime.UtcNow : (DateTime?)null, idOfflineWork) > 0;
        }

        /// <summary>
        /// The work, its saves and its files, for good; false when there is no such work.
        /// </summary>
        public static bool DeleteOfflineWork(long idOfflineWork)
        {
            bool deleted;
            using (var db = GetDatabase())
            {
                db.Execute("DELETE FROM OfflineWorkDataItem WHERE IdOfflineWorkData IN (SELECT Id FROM OfflineWorkData WHERE IdOfflineWork = {0})", idOfflineWork);
                db.Execute("DELETE FROM OfflineWorkData WHERE IdOfflineWork = {0}", idOfflineWork);
                db.Execute("DELETE FROM OfflineWorkSave WHERE IdOfflineWork = {0}", idOfflineWork);
                deleted = db.Execute("DELETE FROM OfflineWork WHERE Id = {0}", idOfflineWork) > 0;
            }
            if (Directory.Exists(GetWorkDirectory(idOfflineWork)))
                Directory.Delete(GetWorkDirectory(idOfflineWork), true);
            return deleted;
        }

        /// <summary>
        /// True when a work of the company, out of the trash and not left out of the uploads, has
        /// saves to upload.
        /// </summary>
        public static bool GetNeedUpload()
        {
            using (var db = GetDatabase())
                return db.GetScalar<bool>(@"SELECT EXISTS (SELECT 1 FROM OfflineWork INNER JOIN OfflineWorkSave ON OfflineWorkSave.IdOfflineWork = OfflineWork.Id
WHERE OfflineWork.IdCompany = {0} AND OfflineWork.DeletedAt IS NULL AND OfflineWork.AllowUpload AND OfflineWorkSave.UploadedAt IS NULL)", Global.Company?.Id);
        }

        #endregion

        #region Upload

        public static void RegisterOfflineWorkStatus(long idOfflineWork, IOfflineWorkStatus status)
        {
            lock (statuses)
            {
                if (!statuses.TryGetValue(idOfflineWork, out var list))
                    statuses[idOfflineWork] = list = new List<IOfflineWorkStatus>();
                list.Add(status);
            }
        }

        public static void UnRegisterOfflineWorkStatus(long idOfflineWork, IOfflineWorkStatus status)
        {
            lock (statuses)
            {
                if (statuses.TryGetValue(idOfflineWork, out var list) && list.Remove(status) && list.Count == 0)
                    statuses.Remove(idOfflineWork);
            }
        }

        private static void UpdateStatus(long idOfflineWork, bool isUploading, int done, int total, string label, bool isError)
        {
            IOfflineWorkStatus[] list;
            lock (statuses)
                list = statuses.TryGetValue(idOfflineWork, out var registered) ? registered.ToArray() : new IOfflineWorkStatus[0];
            foreach (var status in list)
                status.UpdateStatus(isUploading, total > 0 ? done / (double)total : 0, total > 0 ? $"{done}/{total}" : string.Empty, label, isError);
        }

        /// <summary>
        /// Sends, on a worker thread, the saves not uploaded yet of each work (of the company, out
        /// of the trash and not left out of the uploads), in the order they were made; a work stops
        /// at its first save that fails, which keeps the error. Done when all works are.
        /// </summary>
        public static Task StartUpload(Guid idCompany, long[] ids, UploadOfflineWorksPreferences preferences)
        {
            lock (statuses)
            {
                if (IsUploading)
                    return Task.CompletedTask;
                IsUploading = true;
            }
            IsUploadingChanged?.Invoke(null, EventArgs.Empty);
            return Task.Run(() =>
            {
                try
                {
                    foreach (var id in ids)
                        UploadWork(idCompany, id, preferences ?? new UploadOfflineWorksPreferences());
                }
                finally
                {
                    IsUploading = false;
                    IsUploadingChanged?.Invoke(null, EventArgs.Empty);
                }
            });
        }

        private static void UploadWork(Guid idCompany, long idOfflineWork, UploadOfflineWorksPreferences preferences)
        {
            List<TableRow> saves;
            int total;
            using (var db = GetDatabase())
            {
                var query = db.GetCommand();
                query.SQL = @"SELECT OfflineWorkSave.Id AS Id, Type, Data, Extra, OfflineWorkSave.CreatedAt AS CreatedAt FROM OfflineWorkSave
INNER JOIN OfflineWork ON OfflineWork.Id = OfflineWorkSave.IdOfflineWork
WHERE OfflineWork.Id = @pId AND OfflineWork.IdCompany = @pIdCompany AND OfflineWork.AllowUpload AND OfflineWork.DeletedAt IS NULL AND OfflineWorkSave.UploadedAt IS NULL
ORDER BY OfflineWorkSave.Id";
                query.AddParameter("@pId", idOfflineWork);
                query.AddParameter("@pIdCompany", idCompany);
                saves = db.Select(query).Rows;
                total = db.GetScalar<int>("SELECT COUNT(*) FROM OfflineWorkSave WHERE IdOfflineWork = {0}", idOfflineWork);
            }
            int done = total - saves.Count;
            bool isError = false;
            foreach (var save in saves)
            {
                UpdateStatus(idOfflineWork, true, done, total, "Uploading...", false);
                try
                {
                    Upload(idOfflineWork, save.Get<string>("Type"), save.Get<string>("Data"), save.Get<string>("Extra"), save.Get<DateTime>("CreatedAt"), preferences);
                    using (var db = GetDatabase())
                        db.Execute("UPDATE OfflineWorkSave SET UploadedAt = {0}, Exception = NULL WHERE Id = {1}", DateTime.UtcNow, save.Get<long>("Id"));
                    done++;
                }
                catch (Exception ex)
                {
                    Global.Log(ex);
                    using (var db = GetDatabase())
                        db.Execute("UPDATE OfflineWorkSave SET Exception = {0} WHERE Id = {1}", $"{ex.GetType().Name}: {ex.Message}", save.Get<long>("Id"));
                    isError = true;
                    break;
                }
            }
            UpdateStatus(idOfflineWork, false, done, total, isError ? "Error" : "Uploaded", isError);
        }

        private static void Upload(long idOfflineWork, string type, string data, string extra, DateTime createdAt, UploadOfflineWorksPreferences preferences)
        {
            switch (type)
            {
                case SaveCommit:
                    UploadCommit(idOfflineWork, data, extra, createdAt, preferences);
                    break;
                case SaveIcons:
                    var icons = JsonConvert.DeserializeObject<OfflineWorkSaveIcons>(data);
                    var group = Global.CallAPI(x => x.LoadCharacterizationGroup(icons.IdObject));
                    if (group == null)
                    {
                        if (!preferences.IgnoreMissingCharacterizationGroups)
                            throw new Exception("The characterization group of the icons does not exist");
                        break;
                    }
                    group.Icons = icons.Icons;
                    if (!Global.CallAPI(x => x.SaveCharacterizationGroup(group, null, null)))
                        throw new Exception("The service did not save the icons");
                    break;
                case SaveCustomColumn:
                    UploadCustomColumn(extra, data);
                    break;
                case SaveResearchSelection:
                    var selection = JsonConvert.DeserializeObject<OfflineWorkResearchSelectionSaveData>(data);
                    var plant = Global.CallAPI(x => x.LoadResearchPlant(selection.IdResearchPlant));
                    if (plant == null)
                    {
                        if (!preferences.IgnoreMissingResearchPlants)
                            throw new Exception("The research plant of the selection does not exist");
                        break;
                    }
                    plant.State = selection.State;
                    plant.SelectionNumber = selection.SelectionNumber;
                    plant.SelectionNumberPrefix = selection.SelectionNumberPrefix;
                    plant.SelectionLabel = selection.SelectionLabel;
                    if (Global.CallAPI(x => x.SaveResearchPlant(plant)) == null)
                        throw new Exception("The service did not save the research plant");
                    break;
                case SaveFile:
                    UploadFile(data, extra);
                    break;
                default:
                    throw new Exception("Unknown save " + type);
            }
        }

        /// <summary>
        /// The values (their data ids, which offline they lack, from their data definitions) and
        /// extras of a commit, with their files (the bytes from the work's folder where the JSON
        /// has none), saved on the day the values carry. The rows of groups that the service no
        /// longer has are an error, or left out when the preferences say so.
        /// </summary>
        private static void UploadCommit(long idOfflineWork, string commit, string extra, DateTime createdAt, UploadOfflineWorksPreferences preferences)
        {
            var values = (commit == null ? null : JsonConvert.DeserializeObject<List<CharacterizationDataValue>>(commit, JsonSerializerSettingsIgnoreDefaults)) ?? new List<CharacterizationDataValue>();
            var extras = (extra == null ? null : JsonConvert.DeserializeObject<List<CharacterizationGroupExtra>>(extra, JsonSerializerSettingsIgnoreDefaults)) ?? new List<CharacterizationGroupExtra>();
            var ids = values.Select(x => x.IdCharacterizationGroup).Concat(extras.Select(x => x.IdCharacterizationGroup)).Distinct().ToArray();
            if (ids.Length == 0)
                return;
            var groups = Global.CallAPI(x => x.LoadCharacterizationGroups(ids, null)) ?? new CharacterizationGroup[0];
            var missing = ids.Where(id => !groups.Any(x => x?.Id == id)).ToList();
            if (missing.Count > 0)
            {
                if (!preferences.IgnoreMissingCharacterizationGroups)
                    throw new Exception($"{missing.Count} characterization groups of the values do not exist");
                values.RemoveAll(x => missing.Contains(x.IdCharacterizationGroup));
                extras.RemoveAll(x => missing.Contains(x.IdCharacterizationGroup));
            }
            using (var db = GetDatabase())
            {
                foreach (var value in values)
                {
                    var dataDefinition = db.GetScalar<string>("SELECT Data FROM DataDefinition WHERE Id = {0}", value.IdDataDefinition)
                        ?? throw new Exception($"The data definition {value.IdDataDefinition} is not kept offline");
                    value.SetIdDataValue(JsonConvert.DeserializeObject<DataDefinition>(dataDefinition));
                }
            }
            var files = DataFileValue.EnumerateDataFileValues(null, values.Select(x => (object)x.DataFileValue).Concat(values.Select(x => x.DataFileValueHistoric)).ToArray()).ToList();
            foreach (var file in files.Where(x => x.Data == null && File.Exists(x.GetFilename(null, idOfflineWork))))
                file.Data = File.ReadAllBytes(file.GetFilename(null, idOfflineWork));
            if (files.Count > 0 && !DataFileValue.UploadDataFileValue(files, null))
                throw new Exception("The files of the values could not be uploaded");
            var date = values.FirstOrDefault()?.UpdatedAt.Date ?? createdAt.Date;
            if ((values.Count > 0 || extras.Count > 0) && !Global.CallAPI(x => x.SaveCharacterizationDataValuesWithExtra(values.ToArray(), extras.ToArray(), date, null)))
                throw new Exception("The service did not save the values");
        }

        /// <summary>
        /// Runs a custom column's change as it runs online. Apart, so that only such a save loads
        /// the editor's column types.
        /// </summary>
        private static void UploadCustomColumn(string type, string data)
        {
            ICharacterizationDialogCustomColumnDataContext context;
            switch (type)
            {
                case nameof(Controls.Accessions.RecodeAccessionViewModel):
                    context = JsonConvert.DeserializeObject<Controls.Accessions.RecodeAccessionViewModel>(data, JsonSerializerSettingsIgnoreDefaults);
                    break;
                default:
                    throw new Exception("Unknown custom column " + type);
            }
            if (!context.Execute())
                throw new Exception("The change of the custom column was not saved");
        }

        /// <summary>
        /// A file kept with the work, into its object's root directory (through NoahFiles' queue).
        /// </summary>
        private static void UploadFile(string filename, string owner)
        {
            var parts = owner.Split(':');
            var idDirectory = Controls.FileBrowser.DialogViewModel.GetRootDirectory((ObjectType)int.Parse(parts[0]), Guid.Parse(parts[1]));
            if (idDirectory == Guid.Empty)
                throw new Exception("The server gives no directory for the file " + Path.GetFileName(filename));
            var completed = new TaskCompletionSource<string>();
            var task = new NoahFiles.FileTask { IdDirectory = idDirectory, LocalFilename = filename };
            task.OnCompleted += x => completed.TrySetResult(x);
            NoahFiles.AddUpload(task);
            if (completed.Task.Result == null)
                throw new Exception($"The file {Path.GetFileName(filename)} could not be uploaded: {task.ErrorMessage}");
        }

        #endregion
    }

    /// <summary>
    /// How an upload treats what the service no longer has (the forced upload leaves it out).
    /// </summary>
    public class UploadOfflineWorksPreferences
    {
        public bool IgnoreMissingCharacterizationGroups { get; set; }
        public bool IgnoreMissingResearchPlants { get; set; }
    }

    /// <summary>
    /// An icons change made offline, for the upload.
    /// </summary>
    public class OfflineWorkSaveIcons
    {
        public SaveUserIconsTable Table { get; set; }
        public Guid IdObject { get; set; }
        public string Icons { get; set; }
    }

    /// <summary>
    /// A research plant's selection made offline, for the upload.
    /// </summary>
    public class OfflineWorkResearchSelectionSaveData
    {
        public Guid IdResearchPlant { get; set; }
        public ResearchPlantState State { get; set; }
        public int? SelectionNumber { get; set; }
        public string SelectionNumberPrefix { get; set; }
        public string SelectionLabel { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
