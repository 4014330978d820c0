using System;
using System.Collections.Generic;
using Assets._Inventory;
using Pathfinding.Serialization.JsonFx;

namespace Pathfinding.Serialization {
	/// <summary>
	/// Writes one of ISynergable.ActiveSynergies, a SynergyItem with the Synergy it gives, as
	/// {"Key": item, "Value": synergy} and reads it back.
	/// </summary>
	public class ISynergableKeyValuePairConverter : JsonConverter {
		public override bool CanConvert(Type type) {
			return type == typeof(KeyValuePair<SynergyItem, Synergy>);
		}

		public override Dictionary<string, object> WriteJson(Type type, object value) {
			var pair = (KeyValuePair<SynergyItem, Synergy>)value;
			return new Dictionary<string, object> {
				{ "Key", pair.Key },
				{ "Value", pair.Value }
			};
		}

		public override object ReadJson(Type type, Dictionary<string, object> value) {
			object key, val;
			value.TryGetValue("Key", out key);
			value.TryGetValue("Value", out val);
			return new KeyValuePair<SynergyItem, Synergy>((SynergyItem)ToObject(key, typeof(SynergyItem)), (Synergy)ToObject(val, typeof(Synergy)));
		}
	}
}
