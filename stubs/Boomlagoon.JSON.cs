// Stand-in for Boomlagoon.JSON: the members DailyMazeDataManager calls, handing on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace Boomlagoon.JSON
{
    public class JSONValue
    {
        readonly JsonElement e;
        internal JSONValue(JsonElement e) { this.e = e; }
        public JSONObject Obj { get { return e.ValueKind == JsonValueKind.Object ? new JSONObject(e) : null; } }
        public override string ToString() { return e.GetRawText(); }
    }

    public class JSONArray : IEnumerable<JSONValue>
    {
        readonly JsonElement e;
        internal JSONArray(JsonElement e) { this.e = e; }
        public IEnumerator<JSONValue> GetEnumerator()
        {
            foreach (JsonElement item in e.EnumerateArray()) yield return new JSONValue(item);
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class JSONObject
    {
        readonly JsonElement e;
        internal JSONObject(JsonElement e) { this.e = e; }

        public static JSONObject Parse(string jsonString)
        {
            try
            {
                JsonElement root = JsonDocument.Parse(jsonString).RootElement;
                return root.ValueKind == JsonValueKind.Object ? new JSONObject(root) : null;
            }
            catch (JsonException) { return null; }
        }

        JsonElement? Get(string key, JsonValueKind kind)
        {
            JsonElement v;
            return e.TryGetProperty(key, out v) && v.ValueKind == kind ? v : (JsonElement?)null;
        }
        public JSONArray GetArray(string key) { JsonElement? v = Get(key, JsonValueKind.Array); return v == null ? null : new JSONArray(v.Value); }
        public double GetNumber(string key) { JsonElement? v = Get(key, JsonValueKind.Number); return v == null ? 0 : v.Value.GetDouble(); }
        public string GetString(string key) { JsonElement? v = Get(key, JsonValueKind.String); return v == null ? null : v.Value.GetString(); }
    }
}
