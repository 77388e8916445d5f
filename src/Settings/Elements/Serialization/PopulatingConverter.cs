using Newtonsoft.Json;
using System;

namespace MelleVel.Settings.Elements.Serialization
{
	/// <summary>
	/// Read-only converter that fills a new T from the object's properties by their JsonProperty
	/// names.
	/// </summary>
	public class PopulatingConverter<T> : JsonConverter
	{
		public override bool CanWrite { get { return false; } }
		public override bool CanConvert(Type objectType) { return typeof(T).IsAssignableFrom(objectType); }

		/// <summary>
		/// Creates the instance directly, because deserializing it would call this converter again.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			var target = Activator.CreateInstance(objectType);
			serializer.Populate(reader, target);
			return target;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
	}
}
