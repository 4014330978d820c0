// Stand-in for the small JSON library the scripts call unqualified (JsonSerializer.Encode/Decode);
// the text is written and parsed by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class JsonSerializer {
	/// <summary>The key under which an object names its class.</summary>
	public const string TypeHint = "__type";

	public static string Encode(object value) => JsonConvert.SerializeObject(value);

	/// <summary>
	/// Objects come back as Hashtable, arrays as ArrayList, whole numbers as int (long when too
	/// big), other numbers as double. An object that names its class under "__type" comes back as
	/// an instance of it, its public fields and properties set from its other keys.
	/// </summary>
	public static object Decode(string json) {
		using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
			return Plain(JToken.ReadFrom(reader));
	}

	static object Plain(JToken token) {
		switch (token.Type) {
		case JTokenType.Object:
			JObject obj = (JObject)token;
			if (obj[TypeHint] != null) return Instance(obj);
			Hashtable table = new Hashtable();
			foreach (JProperty p in obj.Properties()) table[p.Name] = Plain(p.Value);
			return table;
		case JTokenType.Array:
			ArrayList list = new ArrayList();
			foreach (JToken item in token) list.Add(Plain(item));
			return list;
		case JTokenType.Integer:
			long number = (long)token;
			return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
		default:
			return ((JValue)token).Value;
		}
	}

	static object Instance(JObject obj) {
		string typeName = (string)obj[TypeHint];
		Type type = Type.GetType(typeName) ?? typeof(JsonSerializer).Assembly.GetType(typeName);
		if (type == null) throw new JsonException("Unknown type " + typeName);
		object instance = Activator.CreateInstance(type, true);
		foreach (JProperty p in obj.Properties()) {
			FieldInfo field = type.GetField(p.Name, BindingFlags.Public | BindingFlags.Instance);
			PropertyInfo property = field == null ? type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance) : null;
			if (field != null) field.SetValue(instance, To(p.Value, field.FieldType));
			else if (property != null && property.CanWrite) property.SetValue(instance, To(p.Value, property.PropertyType));
		}
		return instance;
	}

	/// <summary>
	/// The value as the member's type; lists and arrays item by item, so that their items may name
	/// their classes, and engine objects (such as a Reactable) by their name.
	/// </summary>
	static object To(JToken token, Type type) {
		if (token.Type == JTokenType.Null) return null;
		if (token is JObject obj && obj[TypeHint] != null) return Instance(obj);
		if (token is JArray array && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))) {
			Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
			foreach (JToken item in array) items.Add(To(item, itemType));
			if (!type.IsArray) return items;
			Array result = Array.CreateInstance(itemType, items.Count);
			items.CopyTo(result, 0);
			return result;
		}
		if (typeof(UnityEngine.Object).IsAssignableFrom(type) && token.Type == JTokenType.String)
			return Pathfinding.Serialization.UnityObjectConverter.Find((string)token, type);
		if (type == typeof(object) || type == typeof(Hashtable)) return Plain(token);
		return token.ToObject(type);
	}
}
