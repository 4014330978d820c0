using System;
using System.Collections.Generic;
using Assets._Common;
using Pathfinding.Serialization.JsonFx;

namespace Pathfinding.Serialization {
	/// <summary>
	/// Writes an Id as {"Value": text} and reads it back.
	/// </summary>
	public class IdConverter : JsonConverter {
		public override bool CanConvert(Type type) {
			return type == typeof(Id);
		}

		public override Dictionary<string, object> WriteJson(Type type, object value) {
			return new Dictionary<string, object> { { "Value", ((Id)value).Value } };
		}

		public override object ReadJson(Type type, Dictionary<string, object> value) {
			return new Id((string)value["Value"]);
		}
	}
}
