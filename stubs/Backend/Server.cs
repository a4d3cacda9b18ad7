// Stand-in for the game's server: answers the API host's dynamodb/cognito POSTs and the file host's GETs in process, tables kept in a JSON file.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    public static class Server
    {
        public const string ApiHost = "api.puzzle-backend.example";
        public const string FilesHost = "files.example";

        static readonly object gate = new object();

        /// <summary>The database file in use: setting BACKEND_DB, else backend.json under persistentDataPath.</summary>
        public static string DbPath
        {
            get { return UnityStandIn.Settings.Get("BACKEND_DB", Path.Combine(UnityEngine.Application.persistentDataPath, "backend.json")); }
        }

        /// <summary>Answers url (post null = GET). False when the host is not one this server serves.</summary>
        public static bool TryHandle(string url, byte[] post, out byte[] body, out string error)
        {
            body = new byte[0];
            error = null;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return false;
            string host = uri.Host.ToLowerInvariant();
            if (host == FilesHost) { error = ServeFile(uri, out body); return true; }
            if (host != ApiHost) return false;

            string path = uri.AbsolutePath.TrimEnd('/');
            if (path != "/puzzle/dynamodb" && path != "/puzzle/cognito") { error = "404 Not Found"; return true; }
            if (post == null) { error = "405 Method Not Allowed"; return true; }
            JsonObject request;
            try { request = JsonNode.Parse(post).AsObject(); }
            catch (Exception) { error = "400 Bad Request"; return true; }

            lock (gate)
            {
                var db = Load();
                JsonObject answer = path == "/puzzle/dynamodb" ? DynamoDb(db, request) : Cognito(db, request);
                if (answer == null) { error = "400 Bad Request"; return true; }
                body = Encoding.UTF8.GetBytes(answer.ToJsonString());
            }
            return true;
        }

        static string ServeFile(Uri uri, out byte[] body)
        {
            body = new byte[0];
            string root = UnityStandIn.Settings.Get("FILES_ROOT", null);
            if (string.IsNullOrEmpty(root)) return "404 Not Found";
            string rootFull = Path.GetFullPath(root);
            string file = Path.GetFullPath(Path.Combine(rootFull, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
            if (!file.StartsWith(rootFull.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) || !File.Exists(file)) return "404 Not Found";
            body = File.ReadAllBytes(file);
            return null;
        }

        // {"operation":"read","payload":{"TableName":T,"Key":{...}}} / {"operation":"create","payload":{"TableName":T,"Item":{...}}}
        static JsonObject DynamoDb(JsonObject db, JsonObject request)
        {
            var payload = request["payload"] as JsonObject;
            string operation = Str(request["operation"]);
            string table = payload == null ? null : Str(payload["TableName"]);
            if (string.IsNullOrEmpty(table)) return null;
            var items = Child(Child(db, "Tables"), table, () => new JsonArray()).AsArray();

            if (operation == "read")
            {
                var key = payload["Key"] as JsonObject;
                if (key == null) return null;
                foreach (var node in items)
                {
                    var item = node as JsonObject;
                    bool match = item != null;
                    foreach (var field in key)
                        if (match && (!item.ContainsKey(field.Key) || Str(item[field.Key]) != Str(field.Value))) match = false;
                    if (match) return new JsonObject { ["Item"] = item.DeepClone() };
                }
                return new JsonObject();
            }
            if (operation == "create")
            {
                var item = payload["Item"] as JsonObject;
                if (item == null) return null;
                items.Add(item.DeepClone());
                Save(db);
                return new JsonObject();
            }
            return null;
        }

        // {"IdentityId":id|"","IdentityPoolId":…,"Token":fb token (optional),"Dataset":{"DatasetSyncCount":n,"Name":…,"RecordPatches":{k:v}}}
        static JsonObject Cognito(JsonObject db, JsonObject request)
        {
            var dataset = request["Dataset"] as JsonObject;
            if (dataset == null) return null;
            long clientCount;
            if (!TryLong(dataset["DatasetSyncCount"], out clientCount)) clientCount = 0;
            string name = Str(dataset["Name"]) ?? "default";
            string token = Str(request["Token"]);
            string identity = Str(request["IdentityId"]);

            var tokens = Child(db, "Tokens");
            string bound = string.IsNullOrEmpty(token) ? null : Str(tokens[token]);
            if (!string.IsNullOrEmpty(bound)) identity = bound;
            else if (string.IsNullOrEmpty(identity))
            {
                string pool = Str(request["IdentityPoolId"]) ?? "";
                string region = pool.Contains(":") ? pool.Substring(0, pool.IndexOf(':')) : "local";
                identity = region + ":" + Guid.NewGuid().ToString();
            }
            if (!string.IsNullOrEmpty(token) && bound == null) tokens[token] = identity;

            var data = Child(Child(Child(db, "Identities"), identity), name);
            var records = Child(data, "Records");
            long serverCount;
            if (!TryLong(data["SyncCount"], out serverCount)) serverCount = 0;

            if (clientCount >= serverCount)
            {
                if (dataset["RecordPatches"] is JsonObject patches)
                    foreach (var patch in patches)
                    {
                        if (patch.Value == null) records.Remove(patch.Key);
                        else records[patch.Key] = Str(patch.Value);
                    }
                serverCount++;
                data["SyncCount"] = serverCount;
            }
            Save(db);

            var list = new JsonArray();
            foreach (var record in records) list.Add(new JsonObject { ["Key"] = record.Key, ["Value"] = Str(record.Value) });
            return new JsonObject
            {
                ["IdentityId"] = identity,
                ["DatasetSyncCount"] = serverCount,
                ["Records"] = list,
                ["ServerTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
            };
        }

        static JsonObject Load()
        {
            string path = DbPath;
            if (File.Exists(path))
            {
                try { if (JsonNode.Parse(File.ReadAllText(path)) is JsonObject db) return db; }
                catch (JsonException) { }
                UnityEngine.Debug.Log("Backend: unreadable database " + path + ", starting empty");
            }
            return new JsonObject();
        }

        static void Save(JsonObject db)
        {
            string path = Path.GetFullPath(DbPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, db.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, path, true);
        }

        static JsonObject Child(JsonObject parent, string name) { return Child(parent, name, () => new JsonObject()).AsObject(); }

        static JsonNode Child(JsonObject parent, string name, Func<JsonNode> make)
        {
            var node = parent[name];
            if (node == null) { node = make(); parent[name] = node; }
            return node;
        }

        /// <summary>A value as text: strings as they are, anything else as its JSON.</summary>
        static string Str(JsonNode node)
        {
            if (node == null) return null;
            if (node is JsonValue v && v.TryGetValue(out string s)) return s;
            return node.ToJsonString();
        }

        static bool TryLong(JsonNode node, out long value)
        {
            value = 0;
            if (node is JsonValue v)
            {
                if (v.TryGetValue(out long l)) { value = l; return true; }
                if (v.TryGetValue(out double d)) { value = (long)d; return true; }
                if (v.TryGetValue(out string s)) return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }
            return false;
        }
    }
}
