using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace MelleVel.Settings.Elements.Serialization
{
	/// <summary>
	/// Reads a Booster from its short string form ("profitX2", through Booster's conversion from
	/// string) or from an object with "t" and "e"; writes the short string form.
	/// </summary>
	public class BoosterConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) { return typeof(Booster).IsAssignableFrom(objectType); }

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			if (reader.TokenType == JsonToken.String)
			{
				return (Booster)(string)reader.Value;
			}
			var target = new Booster();
			serializer.Populate(JObject.Load(reader).CreateReader(), target);
			return target;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var text = (string)(Booster)value;
			if (string.IsNullOrEmpty(text))
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteValue(text);
			}
		}
	}
}
