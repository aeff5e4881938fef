// Stand-in for the Azure Mobile Apps client, written for this app: the local store in one SQLite file
// (Microsoft.Data.Sqlite). Each defined model gets a table of (id, item JSON); __operations holds the
// operation queue in order, __deltatokens the last updatedAt pulled per table and query id.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    /// <summary>
    /// Each row is kept as a single JSON text column, not as one column per property as in the real
    /// SQLite store, so the SQL schema takes nothing from the model's properties.
    /// </summary>
    public class MobileServiceSQLiteStore
    {
        private readonly string _path;
        private readonly Dictionary<string, Type> _tables = new Dictionary<string, Type>();
        private SqliteConnection _connection;

        /// <summary>
        /// A relative file name lives in the local application data folder.
        /// </summary>
        public MobileServiceSQLiteStore(string fileName)
        {
            _path = Path.IsPathRooted(fileName)
                ? fileName
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), fileName);
        }

        /// <summary>
        /// Registers the model type; its table is named after the class.
        /// </summary>
        public void DefineTable<T>()
        {
            // The real store throws InvalidOperationException when a table is defined after
            // initialization. Here the type is still recorded, but while the connection stays
            // open, Open returns early and creates no SQL table for it, so later reads or writes
            // of that table fail in SQLite.
            _tables[typeof(T).Name] = typeof(T);
        }

        internal Type GetTableType(string table)
        {
            return _tables.TryGetValue(table, out var type)
                ? type
                : throw new InvalidOperationException("Table '" + table + "' is not defined.");
        }

        internal void Open()
        {
            if (_connection != null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path, Pooling = false }.ToString());
            _connection.Open();
            Execute("CREATE TABLE IF NOT EXISTS __operations (sequence INTEGER PRIMARY KEY AUTOINCREMENT, tableName TEXT NOT NULL, itemId TEXT NOT NULL, kind INTEGER NOT NULL, item TEXT NOT NULL)");
            Execute("CREATE TABLE IF NOT EXISTS __deltatokens (tableName TEXT NOT NULL, queryId TEXT NOT NULL, value TEXT NOT NULL, PRIMARY KEY (tableName, queryId))");
            foreach (string table in _tables.Keys)
                Execute("CREATE TABLE IF NOT EXISTS " + Quote(table) + " (id TEXT PRIMARY KEY, item TEXT NOT NULL)");
        }

        internal void Close()
        {
            _connection?.Dispose();
            _connection = null;
        }

        internal List<JObject> ReadAll(string table)
        {
            var items = new List<JObject>();
            using (var command = Command("SELECT item FROM " + QuotedTable(table)))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    items.Add((JObject)MobileServiceSerializer.Parse(reader.GetString(0)));
            }
            return items;
        }

        internal JObject Lookup(string table, string id)
        {
            using (var command = Command("SELECT item FROM " + QuotedTable(table) + " WHERE id = $p0", id))
            {
                var json = command.ExecuteScalar() as string;
                return json == null ? null : (JObject)MobileServiceSerializer.Parse(json);
            }
        }

        internal void Upsert(string table, string id, JObject item)
        {
            Execute("INSERT INTO " + QuotedTable(table) + " (id, item) VALUES ($p0, $p1) ON CONFLICT(id) DO UPDATE SET item = excluded.item",
                id, item.ToString(Formatting.None));
        }

        internal void Delete(string table, string id)
        {
            Execute("DELETE FROM " + QuotedTable(table) + " WHERE id = $p0", id);
        }

        internal List<MobileServiceTableOperation> GetOperations()
        {
            return ReadOperations(Command("SELECT sequence, tableName, itemId, kind, item FROM __operations ORDER BY sequence"));
        }

        internal MobileServiceTableOperation GetOperation(string table, string id)
        {
            var operations = ReadOperations(Command("SELECT sequence, tableName, itemId, kind, item FROM __operations WHERE tableName = $p0 AND itemId = $p1", table, id));
            return operations.Count == 0 ? null : operations[0];
        }

        internal long CountOperations(string table)
        {
            using (var command = table == null
                ? Command("SELECT COUNT(*) FROM __operations")
                : Command("SELECT COUNT(*) FROM __operations WHERE tableName = $p0", table))
            {
                return (long)command.ExecuteScalar();
            }
        }

        internal void AddOperation(string table, string id, MobileServiceTableOperationKind kind, JObject item)
        {
            Execute("INSERT INTO __operations (tableName, itemId, kind, item) VALUES ($p0, $p1, $p2, $p3)",
                table, id, (int)kind, item.ToString(Formatting.None));
        }

        internal void UpdateOperation(long sequence, MobileServiceTableOperationKind kind, JObject item)
        {
            Execute("UPDATE __operations SET kind = $p0, item = $p1 WHERE sequence = $p2", (int)kind, item.ToString(Formatting.None), sequence);
        }

        internal void DeleteOperation(long sequence)
        {
            Execute("DELETE FROM __operations WHERE sequence = $p0", sequence);
        }

        internal string GetDeltaToken(string table, string queryId)
        {
            using (var command = Command("SELECT value FROM __deltatokens WHERE tableName = $p0 AND queryId = $p1", table, queryId))
                return command.ExecuteScalar() as string;
        }

        internal void SetDeltaToken(string table, string queryId, string value)
        {
            Execute("INSERT INTO __deltatokens (tableName, queryId, value) VALUES ($p0, $p1, $p2) ON CONFLICT(tableName, queryId) DO UPDATE SET value = excluded.value",
                table, queryId, value);
        }

        internal void DeleteDeltaToken(string table, string queryId)
        {
            Execute("DELETE FROM __deltatokens WHERE tableName = $p0 AND queryId = $p1", table, queryId);
        }

        private string QuotedTable(string table)
        {
            return Quote(GetTableType(table).Name);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static List<MobileServiceTableOperation> ReadOperations(SqliteCommand command)
        {
            var operations = new List<MobileServiceTableOperation>();
            using (command)
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    operations.Add(new MobileServiceTableOperation
                    {
                        Sequence = reader.GetInt64(0),
                        TableName = reader.GetString(1),
                        ItemId = reader.GetString(2),
                        Kind = (MobileServiceTableOperationKind)reader.GetInt32(3),
                        Item = (JObject)MobileServiceSerializer.Parse(reader.GetString(4))
                    });
                }
            }
            return operations;
        }

        private void Execute(string sql, params object[] values)
        {
            using (var command = Command(sql, values))
                command.ExecuteNonQuery();
        }

        private SqliteCommand Command(string sql, params object[] values)
        {
            if (_connection == null)
                throw new InvalidOperationException("The store is not initialized.");
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            return command;
        }
    }
}
