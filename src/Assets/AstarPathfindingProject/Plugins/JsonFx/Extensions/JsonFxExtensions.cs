/*
 * Serializes any object to a compact JSON string and deserializes a JSON string into a requested
 * type, both through JsonFx. The writer and reader settings are built on first access and then
 * cached in static fields. Both register the same five type converters, so the text ToJson
 * produces can be read back by ToObject.
 */
using System.Text;
using Pathfinding.Serialization.JsonFx;
using Pathfinding.Serialization;
using Pathfinding;

namespace Assets.AstarPathfindingProject.Plugins.JsonFx.Extensions {
	public static class JsonFXExtensions {
		
		static JsonWriterSettings _commonWriterSettings;
		static JsonReaderSettings _commonJsonReaderSettings;
		public static JsonWriterSettings CommonWriterSettings {
			get {
				if (_commonWriterSettings != null) return _commonWriterSettings;
				_commonWriterSettings = new JsonWriterSettings();
				// Pretty printing is off, so the output stays on a single line.
				_commonWriterSettings.PrettyPrint = false;
				_commonWriterSettings.AddTypeConverter(new VectorConverter());
				_commonWriterSettings.AddTypeConverter(new UnityObjectConverter());
				_commonWriterSettings.AddTypeConverter(new IdConverter());
				_commonWriterSettings.AddTypeConverter(new IdKeyValuePairConverter());
				_commonWriterSettings.AddTypeConverter(new ISynergableKeyValuePairConverter());
				return _commonWriterSettings;
			}
		}
		
		public static JsonReaderSettings CommonJsonReaderSettings {
			get {
				if (_commonJsonReaderSettings != null) return _commonJsonReaderSettings;
				_commonJsonReaderSettings = new JsonReaderSettings();
				_commonJsonReaderSettings.AddTypeConverter(new VectorConverter());
				_commonJsonReaderSettings.AddTypeConverter(new UnityObjectConverter());
				_commonJsonReaderSettings.AddTypeConverter(new IdConverter());
				_commonJsonReaderSettings.AddTypeConverter(new IdKeyValuePairConverter());
				_commonJsonReaderSettings.AddTypeConverter(new ISynergableKeyValuePairConverter());
				return _commonJsonReaderSettings;
			}
		}
		
		public static string ToJson(this object obj) {
			StringBuilder builder = new StringBuilder(string.Empty);
			// The writer appends into builder, so the finished text is read from builder only
			// after Write returns.
			var jw = new JsonWriter(builder, CommonWriterSettings);
            jw.Write(obj);
			return builder.ToString();
		}
		
		/// <summary>
		/// T picks the target type.
		/// </summary>
		public static T ToObject<T>(this string json) {
			JsonReader jr = new JsonReader(json, CommonJsonReaderSettings);
			// Deserialize receives the target type at runtime and returns object, so the cast only
			// gives the result its static type T.
			return (T)jr.Deserialize(typeof(T));
		}
	}
}
