// Stand-in for the SimpleJSON parser (not available here), handing on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JsonElement element;
        readonly bool exists;

        internal JSONNode(JsonElement element, bool exists) { this.element = element; this.exists = exists; }

        // A missing key gives an empty node whose Value is "", as in SimpleJSON.
        public JSONNode this[string aKey] =>
            exists && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out var e) ? new JSONNode(e, true) : new JSONNode(default, false);

        public string Value
        {
            get
            {
                if (!exists) return "";
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Object: case JsonValueKind.Array: return "";
                    default: return element.GetRawText();
                }
            }
        }

        public IEnumerable<JSONNode> Childs
        {
            get
            {
                if (!exists) yield break;
                if (element.ValueKind == JsonValueKind.Array)
                    foreach (var e in element.EnumerateArray()) yield return new JSONNode(e, true);
                else if (element.ValueKind == JsonValueKind.Object)
                    foreach (var p in element.EnumerateObject()) yield return new JSONNode(p.Value, true);
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (var doc = JsonDocument.Parse(aJSON)) return new JSONNode(doc.RootElement.Clone(), true);
        }
    }
}
