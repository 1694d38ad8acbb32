using System;
using System.Collections.Generic;
using System.Linq;

namespace Dornebex.Noah.Portable.Tools
{
    /// <summary>
    /// An online editor's auto-save, as MainWindow's Restore AutoSave lists it.
    /// </summary>
    public class AutoSaveOnline
    {
        public long Id { get; set; } = -1;
        public string Name { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// What the online characterization editor's auto-save keeps of its changed rows (in the
    /// offline works' database) until they are saved or the editor closes, so that they can be
    /// opened again after a crash. A record whose rows were saved keeps no data.
    /// </summary>
    public static class AutoSaveOnlineDatabase
    {
        /// <summary>
        /// Drops the user's records that keep no data.
        /// </summary>
        public static void CleanAutoSave(Guid idUser)
        {
            using (var db = CharacterizationOfflineDatabase.GetDatabase())
            {
                db.Execute("DELETE FROM AutoSaveItem WHERE IdAutoSave IN (SELECT Id FROM AutoSave WHERE IdUser = {0} AND WorkData IS NULL)", idUser);
                db.Execute("DELETE FROM AutoSave WHERE IdUser = {0} AND WorkData IS NULL", idUser);
            }
        }

        /// <summary>
        /// The user's records that keep data, the newest first.
        /// </summary>
        public static List<AutoSaveOnline> ListAutoSave(Guid idUser)
        {
            using (var db = CharacterizationOfflineDatabase.GetDatabase())
            {
                var query = db.GetCommand();
                query.SQL = "SELECT Id, Name, UpdatedAt FROM AutoSave WHERE IdUser = @pIdUser AND WorkData IS NOT NULL ORDER BY UpdatedAt DESC";
                query.AddParameter("@pIdUser", idUser);
                return db.Select(query).Rows.Select(x => new AutoSaveOnline { Id = x.Get<long>("Id"), Name = x.Get<string>("Name"), UpdatedAt = x.Get<DateTime>("UpdatedAt") }).ToList();
            }
        }

        public static void DeleteAutoSave(long id)
        {
            using (var db = CharacterizationOfflineDatabase.GetDatabase())
            {
                db.Execute("DELETE FROM AutoSaveItem WHERE IdAutoSave = {0}", id);
                db.Execute("DELETE FROM AutoSave WHERE Id = {0}", id);
            }
        }

        /// <summary>
        /// Drops what the record keeps (its rows were saved); the record stays for the next
        /// auto-save of the same editor.
        /// </summary>
        public static void DeleteAutoSaveData(long id)
        {
            using (var db = CharacterizationOfflineDatabase.GetDatabase())
            {
                db.Execute("DELETE FROM AutoSaveItem WHERE IdAutoSave = {0}", id);
                db.Execute("UPDATE AutoSave SET WorkData = NULL WHERE Id = {0}", id);
            }
        }

        /// <summary>
        /// Keeps the editor's state (workData) and its changed rows, in the record id (a new one
        /// when there is none); returns the record's id.
        /// </summary>
        public static long? SaveAutoSave(long? id, Guid idUser, string name, string workData, Dictionary<int, string> items)
        {
            using (var db = CharacterizationOfflineDatabase.GetDatabase())
            {
                if (id == null || db.Execute("UPDATE AutoSave SET Name = {0}, WorkData = {1}, UpdatedAt = {2} WHERE Id = {3}", name, workData, DateTime.UtcNow, id) == 0)
                    id = db.GetScalar<long>("INSERT INTO AutoSave (IdUser, Name, WorkData, UpdatedAt) VALUES ({0}, {1}, {2}, {3}) RETURNING Id", idUser, name, workData, DateTime.UtcNow);
                db.Execute("DELETE FROM AutoSaveItem WHERE IdAutoSave = {0}", id);
                foreach (var item in items ?? new Dictionary<int, string>())
                    db.Execute("INSERT OR REPLACE INTO AutoSaveItem (IdAutoSave, ArrayIndex, ItemData) VALUES ({0}, {1}, {2})", id, item.Key, item.Value);
                return id;
            }
        }

        /// <summary>
        /// The editor's state and rows of a record; null when it keeps none.
        /// </summary>
        public static string LoadAutoSave(long id, out Dictionary<int, string> items)
        {
            using (var db = CharacterizationOfflineDatabase.GetDatabase())
            {
                var query = db.GetCommand();
                query.SQL = "SELECT ArrayIndex, ItemData FROM AutoSaveItem WHERE IdAutoSave = @pId";
                query.AddParameter("@pId", id);
                items = db.Select(query).Rows.ToDictionary(x => x.Get<int>("ArrayIndex"), x => x.Get<string>("ItemData"));
                return db.GetScalar<string>("SELECT WorkData FROM AutoSave WHERE Id = {0}", id);
            }
        }
    }
}
