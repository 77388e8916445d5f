/*
 * Holds one location-specific override of a default setting as a key/value string pair read from
 * JSON, and converts the string into the type of the target property.
 */
namespace MelleVel.Settings
{
	using MelleVel.DataTypes;
	using Newtonsoft.Json;
	using System;
	public class LocationDefaultOverride
	{
		[JsonProperty("key")]
		public string Key;

		[JsonProperty("value")]
		public string Value;

		/// <summary>
		/// Converts Value to PropertyType, unwrapping Nullable first so int? converts as int.
		/// Convert.ChangeType with the invariant culture is tried first. If it throws, the typed
		/// parsers below are tried for float, double, int, bool and Currency. Any other type, or a
		/// parse failure, ends in an exception naming the types and the value. Example: int? with
		/// Value "abc" gives "Int32:Int32 From Value: abc Cannot be converted".
		/// </summary>
		public object GetValue(Type PropertyType)
		{
			Type UnderlyingType = Nullable.GetUnderlyingType(PropertyType);
			if (UnderlyingType != null)
			{
				PropertyType = UnderlyingType;
			}

			try
			{
				return Convert.ChangeType(Value, PropertyType, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				try
				{
					if (PropertyType == typeof(float))
					{
						return FloatValue;
					}
					if (PropertyType == typeof(double))
					{
						return DoubleValue;
					}
					if (PropertyType == typeof(int))
					{
						return IntValue;
					}
					if (PropertyType == typeof(bool))
					{
						return BoolValue;
					}
					if (PropertyType == typeof(Currency))
					{
						return CurrencyValue;
					}
					throw new Exception();
				}
				catch
				{
					string[] Messages = { PropertyType.Name, ":", UnderlyingType != null ? UnderlyingType.Name : string.Empty, " From Value: ", Value, " Cannot be converted" };
					string Message = string.Join(string.Empty, Messages);
					throw new Exception(Message);
				}
			}
		}

		/// <summary>
		/// Parse uses the invariant culture, so Value takes '.' as the decimal separator whatever
		/// the device locale.
		/// </summary>
		[JsonIgnore] public double DoubleValue { get { return double.Parse(Value, System.Globalization.CultureInfo.InvariantCulture); } }
		[JsonIgnore] public float FloatValue { get { return float.Parse(Value, System.Globalization.CultureInfo.InvariantCulture); } }
		/// <summary>
		/// int.Parse here uses the current culture, unlike the float and double parsers.
		/// </summary>
		[JsonIgnore] public int IntValue { get { return int.Parse(Value); } }
		[JsonIgnore] public Currency CurrencyValue { get { return Currency.Parse(Value); } }
		[JsonIgnore] public bool BoolValue { get { return bool.Parse(Value); } }

	}
}
