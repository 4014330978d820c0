// Stand-in for the JSON helper of the Prime31 plug-ins, as src/InAppPurchaseManager.cs uses it. It
// hands the text to the backend client's JSON reader, which gives back plain objects for a plain
// target: Dictionary<string, object>, object[], string, int, long, double, bool or null.
using Galmetec.ServerEngine.Client.JsonFx;

namespace Prime31
{
    public static class Json
    {
        public static T decode<T>(string json)
        {
            return (T)new JsonReader(json).Deserialize(typeof(T));
        }
    }
}
