/*
 * Converts Currency to and from JSON. It reads integer or string tokens and always writes the
 * value back as a string.
 */
using System;
using Newtonsoft.Json;

namespace MelleVel.DataTypes
{
  public class CurrencyConverter : JsonConverter
  {
    #region Overriden Methods

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(Currency);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      try
      {
        // Json.NET reports integer tokens as long, so this branch is the usual path. The int check
        // covers readers that supply Int32.
        if (reader.Value is long)
        {
          return (Currency)(long)reader.Value;
        }
        if (reader.Value is int)
        {
          return (Currency)(long)(int)reader.Value;
        }
        return (Currency)(string)reader.Value;
      }
      catch (InvalidCastException)
      {
        // Float, boolean and other token kinds fail the casts and end here, with the value and its
        // type name in the message.
        throw new UnityEngine.UnityException(string.Format("Cannot convert {0} type:{1} to currency", reader.Value, reader.Value.GetType().Name));
      }
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      writer.WriteValue((string)(Currency)value);
    }

    #endregion
  }
}
