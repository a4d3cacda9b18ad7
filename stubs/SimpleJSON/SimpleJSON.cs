// Stand-in for the SimpleJSON library (namespace SimpleJSON): a JSON node tree read and written with System.Text.Json.
using System;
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
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument doc = JsonDocument.Parse(aJSON, options)) return JSONNode.From(doc.RootElement);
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

        public float AsFloat
        {
            get { float f; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f; }
        }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }

        internal virtual void Write(Utf8JsonWriter w) { w.WriteNullValue(); }

        public override string ToString()
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(w);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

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
                default: return new JSONData(e.GetRawText(), true);
            }
        }
    }

    /// <summary>A JSON object; keys keep the order they were added in, adding a key again replaces its value.</summary>
    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public void Add(string aKey, JSONNode aItem)
        {
            int i = items.FindIndex(kv => kv.Key == aKey);
            var kv2 = new KeyValuePair<string, JSONNode>(aKey, aItem ?? new JSONNode());
            if (i >= 0) items[i] = kv2; else items.Add(kv2);
        }

        public override JSONNode this[string aKey]
        {
            get { foreach (var kv in items) if (kv.Key == aKey) return kv.Value; return new JSONNode(); }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex].Value : new JSONNode(); }
        }

        public override int Count { get { return items.Count; } }

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartObject();
            foreach (var kv in items) { w.WritePropertyName(kv.Key); kv.Value.Write(w); }
            w.WriteEndObject();
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public void Add(JSONNode aItem) { items.Add(aItem ?? new JSONNode()); }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex] : new JSONNode(); }
        }

        public override int Count { get { return items.Count; } }

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartArray();
            foreach (JSONNode n in items) n.Write(w);
            w.WriteEndArray();
        }
    }

    /// <summary>A string, number or true/false; numbers and booleans keep their JSON text and are written unquoted.</summary>
    public class JSONData : JSONNode
    {
        readonly string data;
        readonly bool raw;

        public JSONData(string aData) { data = aData ?? ""; }
        internal JSONData(string rawText, bool raw) { data = rawText; this.raw = raw; }

        public override string Value { get { return data; } }

        internal override void Write(Utf8JsonWriter w)
        {
            if (raw) w.WriteRawValue(data); else w.WriteStringValue(data);
        }
    }
}
