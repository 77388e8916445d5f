using System;
using System.Text;

namespace MelleVel.Crypto
{
    /// <summary>
    /// Base64 over the UTF-8 bytes of a string, as the server configuration assets and the
    /// newsletter link carry their text.
    /// </summary>
    public static class Base64
    {
        public static string ConvertToBase64(string Text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Text));
        }

        public static string ConvertFromBase64(string Text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Text.Trim()));
        }
    }
}
