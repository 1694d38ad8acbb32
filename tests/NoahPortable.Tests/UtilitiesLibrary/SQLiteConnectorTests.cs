using System;
using System.Data.SQLite;
using System.IO;
using UtilitiesLibrary.Data.SQLiteUtilities;
using Xunit;

namespace NoahPortable.Tests.UtilitiesLibrary
{
    /// <summary>
    /// Runs where the build put SQLite's native engine beside the tests; no package has one for
    /// Linux on Arm.
    /// </summary>
    public sealed class SQLiteFactAttribute : FactAttribute
    {
        public SQLiteFactAttribute()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix && !File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLite.Interop.dll")))
            {
                Skip = "No native SQLite engine for this platform (SQLite.Interop.dll is shipped for linux-x64 only).";
            }
        }
    }

    public class SQLiteConnectorTests
    {
        [SQLiteFact]
        public void TheDataValuesCacheStoresValuesAsParametersAndFindsThemByValue()
        {
            // The statements of the cache of data values (CacheObject).
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sqlite");
            try
            {
                SQLiteConnector.CreateDatabase(file, null, 0, SQLiteJournalModeEnum.Delete);
                using (var db = new SQLiteConnector(file, SynchronizationModes.Normal, false, true))
                {
                    db.Execute("CREATE TABLE StringDataValue (Id BLOB NOT NULL, Value TEXT NOT NULL);");
                    db.UserVersion = 1;
                    var id = Guid.NewGuid();
                    var value = "O'Neil {1}";
                    db.Execute("INSERT OR REPLACE INTO StringDataValue(Id, Value) VALUES(x'" + id.ToString("N") + "', {0});", value);

                    Assert.Equal(id.ToString("N").ToUpper(), db.GetScalar<string>("SELECT HEX(Id) FROM StringDataValue WHERE Value = {0}", value));
                    Assert.Null(db.GetScalar<string>("SELECT HEX(Id) FROM StringDataValue WHERE Value = {0}", "O'Neil"));
                    Assert.Equal(1, db.UserVersion);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
