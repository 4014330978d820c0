using System;
using System.Collections.Generic;
using Assets._Common;
using Pathfinding.Serialization.JsonFx;

namespace Pathfinding.Serialization {
	/// <summary>
	/// Writes a pair of ids, such as a synergy pattern, as {"Key": text, "Value": text} and reads it
	/// back; a missing id stays null.
	/// </summary>
	public class IdKeyValuePairConverter : JsonConverter {
		public override bool CanConvert(Type type) {
			return type == typeof(KeyValuePair<Id, Id>);
		}

		public override Dictionary<string, object> WriteJson(Type type, object value) {
			var pair = (KeyValuePair<Id, Id>)value;
			return new Dictionary<string, object> {
				{ "Key", pair.Key == null ? null : pair.Key.Value },
				{ "Value", pair.Value == null ? null : pair.Value.Value }
			};
		}

		public override object ReadJson(Type type, Dictionary<string, object> value) {
			object key, val;
			value.TryGetValue("Key", out key);
			value.TryGetValue("Value", out val);
			return new KeyValuePair<Id, Id>(key == null ? null : new Id((string)key), val == null ? null : new Id((string)val));
		}
	}
}
