// Stand-in for the company backend (Azure Mobile Apps server with custom APIs), written for this app:
// the in-memory store of the 12 tables, seeded from data.json, with the server-side bookkeeping
// (createdAt/updatedAt/version, StammSync, LastBelegMove) and what the custom APIs record.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    public class BackendStore
    {
        public static readonly string[] BelegTables = { "Beleg", "Belegzeile", "Arbeitszeit", "Zulage", "BelegDokument" };
        public static readonly string[] MasterTables = { "Kunde", "Artikel", "Mitarbeiter", "TaetigkeitVorlage", "ZulageVorlage", "Geschaeftsfall" };
        public static readonly string[] TableNames = BelegTables.Concat(MasterTables).Append("Benutzer").ToArray();

        public static readonly JsonNodeOptions NodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        static readonly string[] SystemProperties = { "id", "createdAt", "updatedAt", "version", "deleted" };

        readonly object _lock = new object();
        /// <summary>
        /// Rows live only in this process's memory, keyed by id within each table, and are gone
        /// when it ends; an Azure Mobile Apps server keeps its tables in a database.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, JsonObject>> _tables = new Dictionary<string, Dictionary<string, JsonObject>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        readonly List<string> _notifiedIds = new List<string>();
        readonly List<Dictionary<string, string>> _syncLogs = new List<Dictionary<string, string>>();
        DateTimeOffset _lastStamp = DateTimeOffset.MinValue;

        public DateTimeOffset LastBelegMove { get; private set; }
        public DateTimeOffset StammSync { get; private set; }
        public List<JsonObject> MobileSettings { get; } = new List<JsonObject>();
        public List<JsonObject> Plz { get; } = new List<JsonObject>();

        public BackendStore(string dataFile)
        {
            foreach (var name in TableNames)
                _tables[name] = new Dictionary<string, JsonObject>();

            var data = JsonNode.Parse(File.ReadAllText(dataFile), NodeOptions).AsObject();
            foreach (var setting in data["MobileSettings"]?.AsArray() ?? new JsonArray())
                MobileSettings.Add(setting.AsObject());
            foreach (var plz in data["Plz"]?.AsArray() ?? new JsonArray())
                Plz.Add(plz.AsObject());
            var tables = data["Tables"]?.AsObject() ?? new JsonObject();
            foreach (var table in tables)
            {
                foreach (var row in table.Value.AsArray())
                    Insert(table.Key, ResolveRelativeDates(row.AsObject()));
            }
            var move = data["LastBelegMove"]?.GetValue<string>();
            LastBelegMove = move == null ? DateTimeOffset.MinValue : DateTimeOffset.Parse(RelativeDate(move) ?? move, CultureInfo.InvariantCulture);
            StammSync = _lastStamp;
        }

        // Seed values like "@today+3 08:00" (days from today) or "@week+1/3 08:00" (week offset,
        // weekday 1 = Monday .. 7 = Sunday; weeks counted like the app's tiles, so on a Sunday
        // week 0 is the one starting tomorrow) become UTC dates of the server's start day.
        static readonly Regex RelativePattern = new Regex(@"^@(today|week)([+-]\d+)?(?:/([1-7]))?(?:\s+(\d{1,2}):(\d{2}))?$");

        public static string RelativeDate(string text)
        {
            var m = RelativePattern.Match(text);
            if (!m.Success) return null;
            int offset = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
            DateTime date = DateTime.Today;
            if (m.Groups[1].Value == "today")
                date = date.AddDays(offset);
            else
            {
                var monday = date.AddDays((int)DayOfWeek.Monday - (int)date.DayOfWeek);
                int weekday = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 1;
                date = monday.AddDays(offset * 7 + weekday - 1);
            }
            if (m.Groups[4].Success)
                date = date.AddHours(int.Parse(m.Groups[4].Value)).AddMinutes(int.Parse(m.Groups[5].Value));
            return FormatDate(date.ToUniversalTime());
        }

        static JsonObject ResolveRelativeDates(JsonObject row)
        {
            foreach (var property in row.ToList())
            {
                if (property.Value is JsonValue v && v.TryGetValue(out string s) && s.StartsWith("@"))
                    row[property.Key] = RelativeDate(s) ?? s;
            }
            return row;
        }

        public static string FormatDate(DateTimeOffset date)
        {
            return date.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        public static string Str(JsonObject row, string name)
        {
            var node = row?[name];
            if (node == null) return null;
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        public static bool IsDeleted(JsonObject row)
        {
            return row["deleted"]?.GetValue<bool>() == true;
        }

        static string CamelName(string name)
        {
            return JsonNamingPolicy.CamelCase.ConvertName(name);
        }

        static JsonObject Copy(JsonObject row)
        {
            return row == null ? null : JsonNode.Parse(row.ToJsonString(), NodeOptions).AsObject();
        }

        Dictionary<string, JsonObject> Table(string table)
        {
            return _tables.TryGetValue(table, out var rows) ? rows : throw new ArgumentException("Unknown table " + table);
        }

        public bool HasTable(string table)
        {
            return _tables.ContainsKey(table);
        }

        // Each write gets an updatedAt later than every earlier one (ms steps) and a new version.
        void Stamp(string table, JsonObject row)
        {
            var now = DateTimeOffset.UtcNow;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
            if (now <= _lastStamp) now = _lastStamp.AddMilliseconds(1);
            _lastStamp = now;
            if (row["createdAt"] == null) row["createdAt"] = FormatDate(now);
            row["updatedAt"] = FormatDate(now);
            row["version"] = Guid.NewGuid().ToString("N");
            if (MasterTables.Contains(table, StringComparer.OrdinalIgnoreCase))
                StammSync = now;
        }

        // ---- server-side reads and writes (also used by the HTTP endpoints) ----

        public JsonObject Get(string table, string id)
        {
            lock (_lock)
                return Copy(id != null && Table(table).TryGetValue(id, out var row) ? row : null);
        }

        public List<JsonObject> List(string table)
        {
            lock (_lock)
                return Table(table).Values.Select(Copy).ToList();
        }

        /// <summary>Adds a row (with "id"; one is made if missing); returns the stored row, or null if the id exists.</summary>
        public JsonObject Insert(string table, JsonObject item)
        {
            lock (_lock)
            {
                string id = Str(item, "id") ?? Guid.NewGuid().ToString("N");
                if (Table(table).ContainsKey(id)) return null;
                var row = new JsonObject(NodeOptions) { ["id"] = id };
                foreach (var property in item)
                {
                    if (!SystemProperties.Contains(property.Key, StringComparer.OrdinalIgnoreCase))
                        row[CamelName(property.Key)] = property.Value?.DeepClone();
                }
                row["deleted"] = false;
                Stamp(table, row);
                Table(table)[id] = row;
                return Copy(row);
            }
        }

        /// <summary>Sets the given fields of a row as a server write; returns the stored row, or null if unknown.</summary>
        public JsonObject Update(string table, string id, JsonObject fields)
        {
            lock (_lock)
            {
                if (id == null || !Table(table).TryGetValue(id, out var row)) return null;
                string benutzerBefore = Str(row, "benutzerId");
                foreach (var property in fields)
                {
                    if (!SystemProperties.Contains(property.Key, StringComparer.OrdinalIgnoreCase))
                        row[CamelName(property.Key)] = property.Value?.DeepClone();
                }
                Stamp(table, row);
                if (string.Equals(table, "Beleg", StringComparison.OrdinalIgnoreCase) && Str(row, "benutzerId") != benutzerBefore)
                    LastBelegMove = _lastStamp;
                return Copy(row);
            }
        }

        /// <summary>Sets one field, e.g. Update("Arbeitszeit", id, "Imported", true).</summary>
        public JsonObject Update(string table, string id, string field, object value)
        {
            return Update(table, id, new JsonObject { [field] = JsonSerializer.SerializeToNode(value) });
        }

        /// <summary>Soft delete (deleted = true); returns the stored row, or null if unknown.</summary>
        public JsonObject Delete(string table, string id)
        {
            lock (_lock)
            {
                if (id == null || !Table(table).TryGetValue(id, out var row)) return null;
                row["deleted"] = true;
                Stamp(table, row);
                return Copy(row);
            }
        }

        // ---- the logged-in user and the rows they see ----

        public JsonObject FindBenutzerByOid(string oid)
        {
            lock (_lock)
                return Copy(Table("Benutzer").Values.FirstOrDefault(b => !IsDeleted(b) && string.Equals(Str(b, "oId"), oid, StringComparison.OrdinalIgnoreCase)));
        }

        public string NewToken(string oid)
        {
            lock (_lock)
            {
                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = oid;
                return token;
            }
        }

        /// <summary>The Benutzer row of the user holding the token (a row without id when the account has none), or null.</summary>
        public JsonObject UserForToken(string token)
        {
            string oid;
            lock (_lock)
            {
                if (token == null || !_tokens.TryGetValue(token, out oid)) return null;
            }
            return FindBenutzerByOid(oid) ?? new JsonObject { ["oId"] = oid };
        }

        string BelegOwner(string belegId)
        {
            return belegId != null && Table("Beleg").TryGetValue(belegId, out var beleg) ? Str(beleg, "benutzerId") : null;
        }

        /// <summary>The id of the order a row belongs to (the row itself for Beleg), or null.</summary>
        string OrderOf(string table, JsonObject row)
        {
            switch (table.ToLowerInvariant())
            {
                case "beleg": return Str(row, "id");
                case "belegzeile":
                case "belegdokument":
                case "arbeitszeit": return Str(row, "belegId");
                case "zulage":
                    return Table("Arbeitszeit").TryGetValue(Str(row, "arbeitszeitId") ?? "", out var az) ? Str(az, "belegId") : null;
                default: return null;
            }
        }

        bool IsVisible(string table, JsonObject row, JsonObject user)
        {
            string userId = Str(user, "id");
            // An account without a Benutzer row owns no rows.
            if (userId == null && !MasterTables.Contains(table, StringComparer.OrdinalIgnoreCase)) return false;
            switch (table.ToLowerInvariant())
            {
                case "beleg": return Str(row, "benutzerId") == userId;
                case "belegzeile":
                case "belegdokument": return BelegOwner(Str(row, "belegId")) == userId;
                case "arbeitszeit":
                    if (string.IsNullOrEmpty(Str(row, "belegId")))
                        return !string.IsNullOrEmpty(Str(user, "mitarbeiterId")) && Str(row, "mitarbeiterId") == Str(user, "mitarbeiterId");
                    return BelegOwner(Str(row, "belegId")) == userId;
                case "zulage":
                    return Table("Arbeitszeit").TryGetValue(Str(row, "arbeitszeitId") ?? "", out var az) && IsVisible("Arbeitszeit", az, user);
                case "benutzer": return Str(row, "id") == userId;
                default: return true;
            }
        }

        /// <summary>Rows of a table the user sees, ordered by updatedAt.</summary>
        public List<JsonObject> Visible(string table, JsonObject user)
        {
            lock (_lock)
                return Table(table).Values.Where(r => IsVisible(table, r, user))
                    .OrderBy(r => DateTimeOffset.Parse(Str(r, "updatedAt"), CultureInfo.InvariantCulture)).ThenBy(r => Str(r, "id"))
                    .Select(Copy).ToList();
        }

        public JsonObject GetVisible(string table, string id, JsonObject user)
        {
            lock (_lock)
                return id != null && Table(table).TryGetValue(id, out var row) && IsVisible(table, row, user) ? Copy(row) : null;
        }

        /// <summary>True when the row (as stored or as sent) belongs to an order assigned to another user.</summary>
        public bool IsOtherUsersOrder(string table, JsonObject row, JsonObject user)
        {
            lock (_lock)
            {
                string belegId = row == null ? null : OrderOf(table, row);
                if (belegId == null || !Table("Beleg").TryGetValue(belegId, out var beleg)) return false;
                return Str(beleg, "benutzerId") != Str(user, "id");
            }
        }

        // ---- what the custom APIs record ----

        public void AddNotified(string belegId)
        {
            lock (_lock) _notifiedIds.Add(belegId);
        }

        public List<string> NotifiedIds()
        {
            lock (_lock) return _notifiedIds.ToList();
        }

        public void AddSyncLog(Dictionary<string, string> call)
        {
            lock (_lock) _syncLogs.Add(call);
        }

        public List<Dictionary<string, string>> SyncLogs()
        {
            lock (_lock) return _syncLogs.ToList();
        }
    }
}
