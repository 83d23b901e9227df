// Stand-in for the MiniJSON plug-in: hands on to System.Text.Json, with MiniJSON's value types (Dictionary<string,object>, List<object>, string, long, double, bool, null).
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // null when the text is not JSON, as MiniJSON answers.
        public static object Deserialize(string json)
        {
            if (null == json) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json))
                    return toObject(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object toObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = toObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(toObject(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj, options);
        }
    }
}
