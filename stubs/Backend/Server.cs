// Stand-in for the game's server: answers the API host's dynamodb/cognito POSTs and the file host's GETs in process, tables kept in a JSON file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    public static class Server
    {
        const string ApiHost = "api.puzzle-backend.example";
        const string FilesHost = "files.example";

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
            if (uri.Host == FilesHost) { error = ServeFile(uri, out body); return true; }
            if (uri.Host != ApiHost) return false;

            var request = JsonNode.Parse(post).AsObject();
            var db = Load();
            JsonObject answer = uri.AbsolutePath == "/puzzle/dynamodb" ? DynamoDb(db, request) : Cognito(db, request);
            body = Encoding.UTF8.GetBytes(answer.ToJsonString());
            return true;
        }

        // The file at the URL's path under the folder named by FILES_ROOT (none: no files).
        static string ServeFile(Uri uri, out byte[] body)
        {
            body = new byte[0];
            string root = UnityStandIn.Settings.Get("FILES_ROOT", null);
            if (string.IsNullOrEmpty(root)) return "404 Not Found";
            string file = Path.Combine(root, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            if (!File.Exists(file)) return "404 Not Found";
            body = File.ReadAllBytes(file);
            return null;
        }

        // {"operation":"read","payload":{"TableName":T,"Key":{...}}} / {"operation":"create","payload":{"TableName":T,"Item":{...}}}
        static JsonObject DynamoDb(JsonObject db, JsonObject request)
        {
            var payload = request["payload"].AsObject();
            var items = Child(Child(db, "Tables"), Str(payload["TableName"]), () => new JsonArray()).AsArray();

            if (Str(request["operation"]) == "read")
            {
                var key = payload["Key"].AsObject();
                foreach (JsonObject item in items)
                    if (key.All(field => Str(item[field.Key]) == Str(field.Value))) return new JsonObject { ["Item"] = item.DeepClone() };
                return new JsonObject();
            }
            // A create always appends, so a second item with the same key sits beside the first
            // and reads find the older one; in DynamoDB, writing an item whose key exists replaces
            // it.
            items.Add(payload["Item"].DeepClone());
            Save(db);
            return new JsonObject();
        }

        // {"IdentityId":id|"","IdentityPoolId":…,"Token":fb token (optional),"Dataset":{"DatasetSyncCount":n,"Name":…,"RecordPatches":{k:v}}}
        static JsonObject Cognito(JsonObject db, JsonObject request)
        {
            var dataset = request["Dataset"].AsObject();
            long clientCount = (long)dataset["DatasetSyncCount"];
            string token = Str(request["Token"]);
            string identity = Str(request["IdentityId"]);

            var tokens = Child(db, "Tokens");
            string bound = string.IsNullOrEmpty(token) ? null : Str(tokens[token]);
            if (!string.IsNullOrEmpty(bound)) identity = bound;
            else if (string.IsNullOrEmpty(identity)) identity = "local:" + Guid.NewGuid().ToString();
            if (!string.IsNullOrEmpty(token) && bound == null) tokens[token] = identity;

            var data = Child(Child(Child(db, "Identities"), identity), Str(dataset["Name"]));
            var records = Child(data, "Records");
            long serverCount = (long?)data["SyncCount"] ?? 0;

            // A stale sync count gets no error here: the patches are dropped and the stored
            // records come back, where Amazon Cognito Sync rejects such a write as a conflict.
            if (clientCount >= serverCount)
            {
                foreach (var patch in dataset["RecordPatches"].AsObject()) records[patch.Key] = Str(patch.Value);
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
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }

        static void Save(JsonObject db)
        {
            File.WriteAllText(DbPath, db.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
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
    }
}
