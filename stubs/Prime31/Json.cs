// Stand-in for the JSON helper of the Prime31 plug-ins, as src/InAppPurchaseManager.cs uses it. It
// hands the parsing on to System.Text.Json and gives back plain objects: Dictionary<string, object>,
// List<object>, string, long, double, bool or null.
using System.Collections.Generic;
using System.Text.Json;

namespace Prime31
{
    public static class Json
    {
        public static T decode<T>(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return (T)ToObject(document.RootElement);
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = ToObject(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long whole;
                    return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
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
