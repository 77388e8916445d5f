// Stand-in for UnityEngine (engine runtime): 128-bit hash used as an asset bundle version.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong hi, lo;
        public Hash128(ulong hi, ulong lo) { this.hi = hi; this.lo = lo; }
        public bool isValid => hi != 0 || lo != 0;
        // Reads up to 32 hex digits; anything that is not hex ends the number (like the engine, no exception).
        public static Hash128 Parse(string hex)
        {
            hex = (hex ?? "").Trim();
            int n = 0;
            while (n < hex.Length && n < 32 && Uri.IsHexDigit(hex[n])) n++;
            hex = hex.Substring(0, n).PadRight(32, '0');
            return new Hash128(ulong.Parse(hex.Substring(0, 16), NumberStyles.HexNumber), ulong.Parse(hex.Substring(16), NumberStyles.HexNumber));
        }
        public override string ToString() => hi.ToString("x16") + lo.ToString("x16");
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
        public bool Equals(Hash128 o) => hi == o.hi && lo == o.lo;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(hi, lo);
    }
}
