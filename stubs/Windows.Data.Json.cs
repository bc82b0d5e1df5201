// Stand-in for Windows.Data.Json, which only Windows has: the members this program calls, handing the
// work on to System.Text.Json. ToString writes compact JSON in insertion order with only the escapes
// JSON requires.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Windows.Data.Json
{
    public sealed class JsonValue
    {
        internal readonly System.Text.Json.Nodes.JsonNode Node;

        private JsonValue(System.Text.Json.Nodes.JsonNode node)
        {
            Node = node;
        }

        public static JsonValue CreateNumberValue(double input)
        {
            return new JsonValue(System.Text.Json.Nodes.JsonValue.Create(input));
        }

        public static JsonValue CreateStringValue(string input)
        {
            return new JsonValue(System.Text.Json.Nodes.JsonValue.Create(input));
        }
    }

    public sealed class JsonObject
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly System.Text.Json.Nodes.JsonObject node = new System.Text.Json.Nodes.JsonObject();

        /// <summary>Throws on a key that is already present, as Windows does.</summary>
        public void Add(string key, JsonValue value)
        {
            node.Add(key, value.Node);
        }

        public override string ToString()
        {
            return node.ToJsonString(Options);
        }
    }
}
