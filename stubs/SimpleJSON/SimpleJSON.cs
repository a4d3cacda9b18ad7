// Stand-in for the SimpleJSON library (namespace SimpleJSON): a JSON node tree read and written with System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument doc = JsonDocument.Parse(aJSON)) return JSONNode.From(doc.RootElement);
        }
    }

    /// <summary>A node; this base class itself is the "nothing here" node a missing key or index gives (Value "", AsInt 0).</summary>
    public class JSONNode
    {
        public virtual JSONNode this[string aKey] { get { return new JSONNode(); } }
        public virtual JSONNode this[int aIndex] { get { return new JSONNode(); } }
        public virtual string Value { get { return ""; } }
        public virtual int Count { get { return 0; } }

        public int AsInt
        {
            get
            {
                int i; double d;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }

        internal static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var c = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject()) c.Add(p.Name, From(p.Value));
                    return c;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray()) a.Add(From(item));
                    return a;
                case JsonValueKind.String: return new JSONData(e.GetString());
                case JsonValueKind.Null: return new JSONNode();
                default: return new JSONData(e.GetRawText());
            }
        }
    }

    /// <summary>A JSON object; keys keep the order they were added in.</summary>
    public class JSONClass : JSONNode
    {
        /// <summary>
        /// JSONClass does not override Count, so an object reports 0. In SimpleJSON, Count of an
        /// object is its number of keys.
        /// </summary>
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        /// <summary>
        /// A repeated key is appended and lookup returns its first value. In SimpleJSON, adding an
        /// existing key replaces its value.
        /// </summary>
        public void Add(string aKey, JSONNode aItem) { items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem)); }

        public override JSONNode this[string aKey]
        {
            get { foreach (var kv in items) if (kv.Key == aKey) return kv.Value; return new JSONNode(); }
        }

        /// <summary>The object as JSON text, each value as a string (the game adds strings).</summary>
        public override string ToString()
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                foreach (var kv in items) w.WriteString(kv.Key, kv.Value.Value);
                w.WriteEndObject();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public void Add(JSONNode aItem) { items.Add(aItem); }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex] : new JSONNode(); }
        }

        public override int Count { get { return items.Count; } }
    }

    /// <summary>A string, number or true/false, kept as its text.</summary>
    public class JSONData : JSONNode
    {
        readonly string data;

        public JSONData(string aData) { data = aData; }

        public override string Value { get { return data; } }
    }
}
