// Stand-in for the JsonFx copy bundled with the A* Pathfinding Project
// (Pathfinding.Serialization.JsonFx). The JSON text is written and parsed by Newtonsoft.Json; this
// keeps JsonFx's rules: public fields and the public properties that can be both read and written
// (all those of anonymous types) take part, members marked JsonIgnore do not, enums are written by
// name, and the type converters added to the settings write and read the types they accept.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NJ = Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx {
	/// <summary>The member is neither written nor read.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute {
	}

	/// <summary>Writes a value of the types it accepts as a dictionary of plain values, and reads it back from one.</summary>
	public abstract class JsonConverter {
		public abstract bool CanConvert(Type type);
		public abstract Dictionary<string, object> WriteJson(Type type, object value);
		public abstract object ReadJson(Type type, Dictionary<string, object> value);

		[ThreadStatic]
		internal static NJ.JsonSerializer reading;

		/// <summary>A plain value of the dictionary ReadJson is given, read as the type, with the reader's converters.</summary>
		protected static object ToObject(object plain, Type type) => plain == null ? null : JToken.FromObject(plain).ToObject(type, reading ?? NJ.JsonSerializer.CreateDefault());
	}

	public class JsonWriterSettings {
		public bool PrettyPrint;
		internal readonly List<JsonConverter> converters = new List<JsonConverter>();

		public void AddTypeConverter(JsonConverter converter) {
			converters.Add(converter);
		}
	}

	public class JsonReaderSettings {
		internal readonly List<JsonConverter> converters = new List<JsonConverter>();

		public void AddTypeConverter(JsonConverter converter) {
			converters.Add(converter);
		}
	}

	public class JsonWriter {
		readonly StringBuilder output;
		readonly JsonWriterSettings settings;

		public JsonWriter(StringBuilder output, JsonWriterSettings settings) {
			this.output = output;
			this.settings = settings;
		}

		public static string Serialize(object value) {
			StringBuilder output = new StringBuilder();
			new JsonWriter(output, new JsonWriterSettings()).Write(value);
			return output.ToString();
		}

		public void Write(object value) {
			output.Append(NJ.JsonConvert.SerializeObject(value, NewtonsoftSettings.For(settings.converters, settings.PrettyPrint)));
		}
	}

	public class JsonReader {
		readonly string input;
		readonly JsonReaderSettings settings;

		public JsonReader(string input, JsonReaderSettings settings) {
			this.input = input;
			this.settings = settings;
		}

		public static T Deserialize<T>(string value) => (T)new JsonReader(value, new JsonReaderSettings()).Deserialize(typeof(T));

		public object Deserialize(Type type) => NJ.JsonConvert.DeserializeObject(input, type, NewtonsoftSettings.For(settings.converters, false));
	}

	static class NewtonsoftSettings {
		static readonly ContractResolver resolver = new ContractResolver();

		public static NJ.JsonSerializerSettings For(List<JsonConverter> converters, bool prettyPrint) {
			NJ.JsonSerializerSettings settings = new NJ.JsonSerializerSettings {
				ContractResolver = resolver,
				Formatting = prettyPrint ? NJ.Formatting.Indented : NJ.Formatting.None,
				ReferenceLoopHandling = NJ.ReferenceLoopHandling.Ignore,
				DateParseHandling = NJ.DateParseHandling.None,
				// A member read from the text gets a new value, as JsonFx sets it, even where the
				// constructor already filled a list.
				ObjectCreationHandling = NJ.ObjectCreationHandling.Replace,
			};
			settings.Converters.Add(new StringEnumConverter());
			foreach (JsonConverter converter in converters) settings.Converters.Add(new ConverterAdapter(converter));
			return settings;
		}

		sealed class ContractResolver : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
				bool anonymous = objectType.Name.Contains("AnonymousType");
				List<MemberInfo> members = new List<MemberInfo>();
				foreach (FieldInfo field in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
					if (!field.IsDefined(typeof(JsonIgnoreAttribute), true)) members.Add(field);
				foreach (PropertyInfo property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (property.CanRead && (property.CanWrite || anonymous) && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(JsonIgnoreAttribute), true))
						members.Add(property);
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				// Like JsonFx, a property with a private setter is read back too.
				if (member is PropertyInfo info && info.CanWrite) property.Writable = true;
				return property;
			}
		}

		sealed class ConverterAdapter : NJ.JsonConverter {
			readonly JsonConverter converter;

			public ConverterAdapter(JsonConverter converter) {
				this.converter = converter;
			}

			public override bool CanConvert(Type objectType) => converter.CanConvert(objectType);

			public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer) {
				serializer.Serialize(writer, converter.WriteJson(value.GetType(), value));
			}

			public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer) {
				if (reader.TokenType == NJ.JsonToken.Null) return null;
				NJ.JsonSerializer outer = JsonConverter.reading;
				JsonConverter.reading = serializer;
				try {
					return converter.ReadJson(objectType, (Dictionary<string, object>)Plain(JToken.Load(reader)));
				}
				finally {
					JsonConverter.reading = outer;
				}
			}

			/// <summary>Objects as dictionaries, arrays as object arrays, numbers, strings and booleans as they are.</summary>
			static object Plain(JToken token) {
				if (token is JObject obj) {
					Dictionary<string, object> result = new Dictionary<string, object>();
					foreach (JProperty p in obj.Properties()) result[p.Name] = Plain(p.Value);
					return result;
				}
				if (token is JArray array) {
					object[] result = new object[array.Count];
					for (int i = 0; i < result.Length; i++) result[i] = Plain(array[i]);
					return result;
				}
				return ((JValue)token).Value;
			}
		}
	}
}
