// Stand-in for SimpleJSON (JSON.Parse and JSONNode), built over System.Text.Json.Nodes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            // JsonNode.Parse throws a JsonException on text that is not strict JSON, which
            // SimpleJSON's looser parser may accept.
            return new JSONNode(JsonNode.Parse(aJSON));
        }
    }

    // A missing child or a JSON null holds no node and compares equal to null.
    public class JSONNode
    {
        readonly JsonNode node;

        public JSONNode(JsonNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// Unlike SimpleJSON, these indexers only read; SimpleJSON's can also set or add children.
        /// </summary>
        public JSONNode this[int aIndex]
        {
            get
            {
                if (node is JsonArray array && aIndex >= 0 && aIndex < array.Count)
                {
                    return new JSONNode(array[aIndex]);
                }
                if (node is JsonObject obj && aIndex >= 0 && aIndex < obj.Count)
                {
                    return new JSONNode(obj.ElementAt(aIndex).Value);
                }
                return new JSONNode(null);
            }
        }

        public JSONNode this[string aKey]
        {
            get
            {
                return new JSONNode(node is JsonObject obj && obj.TryGetPropertyValue(aKey, out JsonNode child) ? child : null);
            }
        }

        public int Count
        {
            get { return node is JsonArray array ? array.Count : node is JsonObject obj ? obj.Count : 0; }
        }

        public string Value
        {
            get
            {
                if (node is JsonValue v)
                {
                    return v.TryGetValue(out string s) ? s : v.ToJsonString();
                }
                return "";
            }
        }

        public float AsFloat
        {
            get { return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f; }
        }

        public int AsInt
        {
            get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int) d : 0; }
        }

        public bool AsBool
        {
            get { return bool.TryParse(Value, out bool b) ? b : !string.IsNullOrEmpty(Value); }
        }

        // Array elements, or the values of an object.
        public IEnumerable<JSONNode> Children
        {
            get
            {
                if (node is JsonArray array)
                {
                    return array.Select(n => new JSONNode(n));
                }
                if (node is JsonObject obj)
                {
                    return obj.Select(p => new JSONNode(p.Value));
                }
                return Enumerable.Empty<JSONNode>();
            }
        }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.node == null;
            bool bNull = b == null || (b is JSONNode bn && bn.node == null);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            if (b is string s)
            {
                return a.node is JsonValue && a.Value == s;
            }
            // Objects and arrays compare here by content; in SimpleJSON two such nodes are equal
            // only when they are the same node.
            return b is JSONNode other && JsonNode.DeepEquals(a.node, other.node);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
        public static implicit operator float(JSONNode d) { return d == null ? 0f : d.AsFloat; }
        public static implicit operator int(JSONNode d) { return d == null ? 0 : d.AsInt; }
        public static implicit operator bool(JSONNode d) { return d == null ? false : d.AsBool; }
    }
}
