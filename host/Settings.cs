// The start program's settings (settings.json beside it): the stand-in servers (ports, 0 for any free
// one; the outside host names pointed at them) and, under each component type's name, the serialized
// values of the scenes' components, as a scene file would hold them.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using UnityEngine;

namespace Host
{
    public sealed class Settings
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
        readonly JsonObject root;

        public Settings(string file)
        {
            root = JsonNode.Parse(File.ReadAllText(file)).AsObject();
        }

        public static string DefaultFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "settings.json"); }
        }

        public JsonNode Server(string name)
        {
            return root["servers"][name];
        }

        // Sets the fields the settings hold for the component's type, as loading the scene would.
        public T Apply<T>(T component) where T : Component
        {
            JsonObject values = root[typeof(T).Name] as JsonObject;
            if (values == null)
                return component;
            foreach (var pair in values)
            {
                FieldInfo field = typeof(T).GetField(pair.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null)
                    throw new InvalidDataException(typeof(T).Name + " has no field " + pair.Key);
                field.SetValue(component, pair.Value.Deserialize(field.FieldType, options));
            }
            return component;
        }
    }
}
