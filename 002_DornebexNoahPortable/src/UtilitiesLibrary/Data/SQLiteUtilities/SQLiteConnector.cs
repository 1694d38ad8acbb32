/*
 * Wraps one SQLite connection. Prepare turns format-style SQL and its arguments into a Query of
 * text plus named parameters, and Run binds those to a fresh command under a lock on the
 * connection before Execute, GetScalar or Select reads the result. Select copies each row into a
 * TableRow, whose Get and the shared Convert map NULL to a default and other values to the
 * requested type. CreateDatabase makes a new file and opens it once; a connector opens its file in
 * the constructor and keeps it open until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace UtilitiesLibrary.Data.SQLiteUtilities
{
    /// <summary>
    /// One open connection to a SQLite file. In the SQL given to Execute, GetScalar and SelectRow,
    /// {0}, {1} … stand for the arguments, which reach SQLite as parameters.
    /// </summary>
    public class SQLiteConnector : IDisposable
    {
        private readonly SQLiteConnection connection;

        /// <summary>
        /// A null password sets none, and a pageSize of 0 or less keeps SQLite's default; opening
        /// the new file once applies these settings to it.
        /// </summary>
        public static void CreateDatabase(string file, string password, int pageSize, SQLiteJournalModeEnum journalMode)
        {
            SQLiteConnection.CreateFile(file);
            var builder = new SQLiteConnectionStringBuilder { DataSource = file, JournalMode = journalMode };
            if (password != null)
            {
                builder.Password = password;
            }
            if (pageSize > 0)
            {
                builder.PageSize = pageSize;
            }
            using (var db = new SQLiteConnection(builder.ToString()))
            {
                db.Open();
            }
        }

        public SQLiteConnector(string file, SynchronizationModes syncMode, bool readOnly, bool failIfMissing)
        {
            connection = new SQLiteConnection(new SQLiteConnectionStringBuilder
            {
                DataSource = file,
                SyncMode = syncMode,
                ReadOnly = readOnly,
                FailIfMissing = failIfMissing,
                // Not in an ambient transaction: Mono's WCF leaves one on a thread whose call failed.
                Enlist = false
            }.ToString());
            connection.Open();
        }

        public int UserVersion
        {
            get => GetScalar<int>("PRAGMA user_version;");
            // The int is put into the text rather than bound as a parameter.
            set => Execute("PRAGMA user_version = " + value + ";");
        }

        public int Execute(string sql, params object[] args)
        {
            return Run(Prepare(sql, args), command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// No row, or NULL, gives default(T).
        /// </summary>
        public T GetScalar<T>(string sql, params object[] args)
        {
            return GetScalar<T>(Prepare(sql, args));
        }

        public T GetScalar<T>(Query query)
        {
            // ExecuteScalar gives null when there is no row and DBNull for a NULL value; Convert
            // maps both to default(T).
            return Run(query, command => TableRow.Convert(command.ExecuteScalar(), default(T)));
        }

        /// <summary>
        /// The first row, or null when there is none.
        /// </summary>
        public TableRow SelectRow(string sql, params object[] args)
        {
            return Select(Prepare(sql, args)).Rows.FirstOrDefault();
        }

        public Table Select(Query query)
        {
            return Run(query, command =>
            {
                var table = new Table();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        table.Rows.Add(new TableRow(reader));
                    }
                }
                return table;
            });
        }

        public Query GetCommand()
        {
            return new Query();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        private static Query Prepare(string sql, object[] args)
        {
            // Example: "SELECT * FROM t WHERE a = {0} AND b = {1}" with (5, "x") becomes "... a =
            // @p0 AND b = @p1", with parameters @p0 = 5 and @p1 = "x". With no arguments the SQL
            // is left as is, so literal braces survive; with arguments they must be doubled as {{
            // }}.
            var query = new Query
            {
                SQL = args.Length == 0 ? sql : string.Format(sql, args.Select((a, i) => (object)("@p" + i)).ToArray())
            };
            for (int i = 0; i < args.Length; i++)
            {
                query.AddParameter("@p" + i, args[i]);
            }
            return query;
        }

        /// <summary>
        /// One command at a time: the connection is shared between threads.
        /// </summary>
        private T Run<T>(Query query, Func<SQLiteCommand, T> run)
        {
            lock (connection)
            {
                using (var command = new SQLiteCommand(query.SQL, connection))
                {
                    foreach (var parameter in query.Parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }
                    return run(command);
                }
            }
        }
    }

    public class Query : ICloneable
    {
        internal List<KeyValuePair<string, object>> Parameters { get; private set; } = new List<KeyValuePair<string, object>>();

        public string SQL { get; set; }

        public void AddParameter(string name, object value)
        {
            Parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        public object Clone()
        {
            // The copy gets its own parameter list, so adding to it leaves the original unchanged;
            // the parameter values themselves are shared.
            return new Query { SQL = SQL, Parameters = new List<KeyValuePair<string, object>>(Parameters) };
        }
    }

    public class Table
    {
        public List<TableRow> Rows { get; } = new List<TableRow>();
    }

    public class TableRow
    {
        /// <summary>
        /// Column names match without regard to case; when a result has two columns of the same
        /// name, the later one overwrites the earlier.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal TableRow(SQLiteDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                values[reader.GetName(i)] = reader.GetValue(i);
            }
        }

        public T Get<T>(string column)
        {
            return Get(column, default(T));
        }

        /// <summary>
        /// NULL gives defaultValue; other values are converted to T (an INTEGER to int or bool, a
        /// text date to DateTime …).
        /// </summary>
        public T Get<T>(string column, T defaultValue)
        {
            // A column the row lacks throws KeyNotFoundException rather than giving the default.
            return Convert(values[column], defaultValue);
        }

        internal static T Convert<T>(object value, T defaultValue)
        {
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            if (value is T same)
            {
                return same;
            }
            // Example: a SQLite INTEGER arrives as long, so Get<int> goes through ChangeType. For
            // int? the target is the underlying int, since ChangeType cannot produce a Nullable
            // type directly.
            return (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
