using System;
using System.Globalization;
using Newtonsoft.Json;

namespace MelleVel.DataTypes
{
  /// <summary>
  /// Immutable big number for idle-game amounts: Numerator × 10^Exponent. Below 10^16 the value
  /// is kept whole in Numerator (Exponent 0), so counts stay exact; above it Numerator holds 16
  /// significant digits in [10^15, 10^16) and Exponent the power of ten. A null Currency counts as
  /// zero in arithmetic and ordering, but only equals null.
  /// </summary>
  [JsonConverter(typeof(CurrencyConverter))]
  public class Currency : IComparable<Currency>
  {
    #region Constants

    public static readonly Currency ZERO = new Currency(0);

    protected const double MantissaMin = 1e15;
    protected const double MantissaMax = 1e16;

    /// <summary>
    /// Short form suffixes per thousand: K, M, B, T, then aa, ab … zz.
    /// </summary>
    protected static readonly string[] Suffixes = { "", "K", "M", "B", "T" };

    #endregion

    #region Fields

    protected readonly double mNumerator;
    protected readonly int mExponent;

    #endregion

    #region Properties

    public double Numerator { get { return this.mNumerator; } }
    public int Exponent { get { return this.mExponent; } }

    #endregion

    #region Constructors

    public Currency(double value) : this(value, 0)
    {
    }

    public Currency(double numerator, long exponent)
    {
      // Non-finite values (a division by zero) are kept as they are.
      if (numerator == 0 || double.IsNaN(numerator) || double.IsInfinity(numerator))
      {
        this.mNumerator = numerator == 0 ? 0 : numerator;
        return;
      }
      var digits = (long)Math.Floor(Math.Log10(Math.Abs(numerator)));
      var whole = digits + exponent < 16 ? Scale(numerator, exponent) : MantissaMax;
      if (Math.Abs(whole) < MantissaMax)
      {
        this.mNumerator = whole;
        return;
      }
      var shift = digits - 15;
      numerator = Scale(numerator, -shift);
      exponent += shift;
      // Log10 can be one off next to exact powers of ten.
      if (Math.Abs(numerator) >= MantissaMax) { numerator /= 10; exponent++; }
      else if (Math.Abs(numerator) < MantissaMin) { numerator *= 10; exponent--; }
      this.mNumerator = numerator;
      this.mExponent = (int)exponent;
    }

    public static Currency Create(double numerator, long exponent = 0)
    {
      return new Currency(numerator, exponent);
    }

    #endregion

    #region Methods

    public static bool IsNull(Currency value)
    {
      return ReferenceEquals(value, null);
    }

    protected static double Scale(double value, long power)
    {
      if (power == 0)
      {
        return value;
      }
      // Powers up to 10^22 are exact doubles; dividing by them keeps whole values exact.
      return power > 0 ? value * Math.Pow(10, power) : value / Math.Pow(10, -power);
    }

    protected static Currency Of(Currency value)
    {
      return IsNull(value) ? ZERO : value;
    }

    /// <summary>
    /// Raises to a power through logarithms once the result leaves double's range.
    /// </summary>
    public static Currency Pow(Currency value, float power)
    {
      value = Of(value);
      if (value.mNumerator <= 0 || Math.Abs(value.Log10() * power) < 300)
      {
        return new Currency(Math.Pow(value.ToDouble(), power));
      }
      var log = value.Log10() * power;
      var exponent = Math.Floor(log);
      return new Currency(Math.Pow(10, log - exponent), (long)exponent);
    }

    protected double Log10()
    {
      return Math.Log10(Math.Abs(this.mNumerator)) + this.mExponent;
    }

    /// <summary>
    /// Rounds to a whole number.
    /// </summary>
    public Currency Round()
    {
      return this.mExponent > 0 ? this : new Currency(Math.Round(this.mNumerator, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Rounds to a whole number with at most the given count of significant digits.
    /// </summary>
    public Currency Round(int digits)
    {
      var drop = this.mNumerator == 0 ? 0 : Math.Max(0, (long)Math.Floor(this.Log10()) + 1 - Math.Max(1, digits));
      if (drop <= this.mExponent)
      {
        return this.Round();
      }
      return new Currency(Math.Round(Scale(this.mNumerator, this.mExponent - drop), MidpointRounding.AwayFromZero), drop);
    }

    public double ToDouble()
    {
      return Scale(this.mNumerator, this.mExponent);
    }

    public float ToFloat()
    {
      return (float)this.ToDouble();
    }

    public int ToInt()
    {
      return (int)Math.Clamp(Math.Truncate(this.ToDouble()), int.MinValue, int.MaxValue);
    }

    public static Currency Parse(string text)
    {
      var value = text.Trim().Replace(",", "");
      var end = value.LastIndexOfAny("0123456789.".ToCharArray()) + 1;
      if (end == 0)
      {
        // "Infinity" or "NaN"; anything else throws a FormatException.
        return new Currency(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
      }
      var thousands = end < value.Length ? SuffixIndex(value.Substring(end)) : 0;
      value = value.Substring(0, end);
      var split = value.IndexOfAny(new[] { 'e', 'E' });
      var mantissa = split < 0 ? value : value.Substring(0, split);
      var exponent = (split < 0 ? 0 : long.Parse(value.Substring(split + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture)) + 3L * thousands;
      if (exponent >= 16)
      {
        // Read as mantissa × 10^15 so the 16 digits ToString wrote come back exactly.
        return new Currency(double.Parse(mantissa + "e15", NumberStyles.Float, CultureInfo.InvariantCulture), exponent - 15);
      }
      return new Currency(double.Parse(mantissa + "e" + exponent, NumberStyles.Float, CultureInfo.InvariantCulture));
    }

    protected static int SuffixIndex(string suffix)
    {
      var index = Array.FindIndex(Suffixes, x => string.Equals(x, suffix, StringComparison.OrdinalIgnoreCase));
      if (index >= 0)
      {
        return index;
      }
      if (suffix.Length == 2 && char.IsLower(suffix[0]) && char.IsLower(suffix[1]))
      {
        return Suffixes.Length + (suffix[0] - 'a') * 26 + (suffix[1] - 'a');
      }
      throw new FormatException("Unknown currency suffix: " + suffix);
    }

    protected static string SuffixOf(long thousands)
    {
      if (thousands < Suffixes.Length)
      {
        return Suffixes[thousands];
      }
      var index = thousands - Suffixes.Length;
      return index >= 26 * 26 ? null : new string(new[] { (char)('a' + index / 26), (char)('a' + index % 26) });
    }

    /// <summary>
    /// The exact text form, used by the JSON converter, the server and analytics: plain digits
    /// below 10^15 ("1500", "0.5"), scientific above ("1.2345e20"), always the shortest digits
    /// that read back to the same value.
    /// </summary>
    public override string ToString()
    {
      if (this.mExponent == 0 && Math.Abs(this.mNumerator) < MantissaMin || double.IsNaN(this.mNumerator) || double.IsInfinity(this.mNumerator))
      {
        return this.mNumerator.ToString("R", CultureInfo.InvariantCulture);
      }
      var text = Math.Abs(this.mNumerator).ToString("R", CultureInfo.InvariantCulture);
      var split = text.IndexOf('E');
      var power = split < 0 ? 0 : int.Parse(text.Substring(split + 1), CultureInfo.InvariantCulture);
      var mantissa = split < 0 ? text : text.Substring(0, split);
      var point = mantissa.IndexOf('.');
      var digits = point < 0 ? mantissa : mantissa.Remove(point, 1);
      var leading = digits.Length - digits.TrimStart('0').Length;
      digits = digits.Trim('0');
      long exponent = (point < 0 ? mantissa.Length : point) - 1 - leading + power + (long)this.mExponent;
      return (this.mNumerator < 0 ? "-" : "") + digits[0] + (digits.Length > 1 ? "." + digits.Substring(1) : "") + "e" + exponent;
    }

    /// <summary>
    /// With shortForm, the display text: three significant digits, cut (not rounded) so an amount
    /// never shows more than it is, with a suffix per thousand: 12.5, 999, 1.5K, 23.4M, 100B, 1.2T,
    /// 5aa … 9.99zz, then scientific "1.23e2046". Values below 1 keep two decimals.
    /// </summary>
    public string ToString(bool shortForm)
    {
      if (!shortForm || this.mNumerator == 0 || double.IsNaN(this.mNumerator) || double.IsInfinity(this.mNumerator))
      {
        return this.ToString();
      }
      var sign = this.mNumerator < 0 ? "-" : "";
      var magnitude = (long)Math.Floor(this.Log10());
      var thousands = Math.Max(0, magnitude / 3);
      var scaled = Math.Abs(Scale(this.mNumerator, this.mExponent - 3 * thousands));
      // Log10 can be one off next to a power of ten.
      if (scaled >= 1000) { thousands++; scaled /= 1000; }
      else if (scaled < 1 && thousands > 0) { thousands--; scaled *= 1000; }
      var suffix = SuffixOf(thousands);
      if (suffix == null)
      {
        scaled = Math.Pow(10, this.Log10() - magnitude);
        return sign + Cut(scaled, 2) + "e" + magnitude;
      }
      return sign + Cut(scaled, scaled >= 100 ? 0 : scaled >= 10 ? 1 : 2) + suffix;
    }

    protected static string Cut(double value, int decimals)
    {
      var factor = Math.Pow(10, decimals);
      return (Math.Floor(value * factor + 1e-6) / factor).ToString("0.##", CultureInfo.InvariantCulture);
    }

    public int CompareTo(Currency other)
    {
      var difference = (this - Of(other)).mNumerator;
      return difference > 0 ? 1 : difference < 0 ? -1 : 0;
    }

    public override bool Equals(object obj)
    {
      var other = obj as Currency;
      return !IsNull(other) && this.mNumerator == other.mNumerator && this.mExponent == other.mExponent;
    }

    public override int GetHashCode()
    {
      return HashCode.Combine(this.mNumerator, this.mExponent);
    }

    #endregion

    #region Operators

    public static implicit operator Currency(int value) { return new Currency(value); }
    public static implicit operator Currency(long value) { return new Currency(value); }
    public static implicit operator Currency(double value) { return new Currency(value); }

    /// <summary>
    /// Settings keep large amounts as text (e.g. HarvestDivisor). Note that with this conversion
    /// "text" + currency binds to Currency's + and parses the text, so format first with ToString.
    /// </summary>
    public static implicit operator Currency(string value) { return value == null ? null : Parse(value); }
    public static explicit operator string(Currency value) { return IsNull(value) ? null : value.ToString(); }

    public static Currency operator +(Currency a, Currency b)
    {
      a = Of(a);
      b = Of(b);
      if (a.mExponent < b.mExponent)
      {
        (a, b) = (b, a);
      }
      var gap = a.mExponent - b.mExponent;
      // An addend more than 20 powers of ten smaller no longer shows in 16 digits.
      return gap > 20 ? a : new Currency(a.mNumerator + Scale(b.mNumerator, -gap), a.mExponent);
    }

    public static Currency operator -(Currency a) { a = Of(a); return new Currency(-a.mNumerator, a.mExponent); }
    public static Currency operator -(Currency a, Currency b) { return a + -b; }
    public static Currency operator *(Currency a, Currency b) { a = Of(a); b = Of(b); return new Currency(a.mNumerator * b.mNumerator, (long)a.mExponent + b.mExponent); }
    public static Currency operator /(Currency a, Currency b) { a = Of(a); b = Of(b); return new Currency(a.mNumerator / b.mNumerator, (long)a.mExponent - b.mExponent); }

    public static bool operator ==(Currency a, Currency b) { return IsNull(a) ? IsNull(b) : a.Equals(b); }
    public static bool operator !=(Currency a, Currency b) { return !(a == b); }
    public static bool operator <(Currency a, Currency b) { return Of(a).CompareTo(b) < 0; }
    public static bool operator >(Currency a, Currency b) { return Of(a).CompareTo(b) > 0; }
    public static bool operator <=(Currency a, Currency b) { return Of(a).CompareTo(b) <= 0; }
    public static bool operator >=(Currency a, Currency b) { return Of(a).CompareTo(b) >= 0; }

    #endregion
  }
}
