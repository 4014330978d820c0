using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

namespace Pathfinding.Serialization {
	/// <summary>
	/// Writes one of ISynergable.ActiveSynergies, a SynergyItem with the Synergy it gives, as
	/// {"Key": item, "Value": synergy} and reads it back. The pair is told by its types' names, so
	/// this converter does not tie the JSON setup to the inventory's classes.
	/// </summary>
	public class ISynergableKeyValuePairConverter : JsonConverter {
		public override bool CanConvert(Type type) {
			if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(KeyValuePair<,>)) return false;
			Type[] args = type.GetGenericArguments();
			return args[0].Name == "SynergyItem" && args[1].Name == "Synergy";
		}

		public override Dictionary<string, object> WriteJson(Type type, object value) {
			return new Dictionary<string, object> {
				{ "Key", type.GetProperty("Key").GetValue(value, null) },
				{ "Value", type.GetProperty("Value").GetValue(value, null) }
			};
		}

		public override object ReadJson(Type type, Dictionary<string, object> value) {
			object key, val;
			value.TryGetValue("Key", out key);
			value.TryGetValue("Value", out val);
			Type[] args = type.GetGenericArguments();
			return Activator.CreateInstance(type, ToObject(key, args[0]), ToObject(val, args[1]));
		}
	}
}
