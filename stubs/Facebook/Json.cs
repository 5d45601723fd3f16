// Stand-in for the JSON types of the Facebook C# SDK, which can't be had here: JsonObject,
// JsonArray and the parser behind FacebookClient.DeserializeJson, built on System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook
{
    /// <summary>
    /// Turns JSON text into nested JsonObject and JsonArray values whose leaves are strings, int,
    /// long, double, bool or null, trying the narrowest number type first, and ToString on either
    /// collection writes it back through System.Text.Json with relaxed escaping.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        /// <summary>
        /// A missing key reads as null, as the SDK's object does.
        /// </summary>
        public new object this[string key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        public new ICollection<string> Keys
        {
            get { return base.Keys; }
        }

        public override string ToString()
        {
            return Json.Write(this);
        }
    }

    public class JsonArray : List<object>
    {
        public override string ToString()
        {
            return Json.Write(this);
        }
    }

    static class Json
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Write(object value)
        {
            return JsonSerializer.Serialize(value, options);
        }

        /// <summary>
        /// Throws JsonException on malformed or cut-off text.
        /// </summary>
        public static object Parse(string text)
        {
            using (var document = JsonDocument.Parse(text))
                return Convert(document.RootElement);
        }

        static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (var property in element.EnumerateObject())
                        obj[property.Name] = Convert(property.Value);
                    return obj;
                case JsonValueKind.Array:
                    var array = new JsonArray();
                    foreach (var item in element.EnumerateArray())
                        array.Add(Convert(item));
                    return array;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    if (element.TryGetInt32(out var i))
                        return i;
                    if (element.TryGetInt64(out var l))
                        return l;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
