using System.Text;

namespace MelleVel.Crypto
{
    /// <summary>
    /// Hex digests of strings, as the server's "secure" field and the news item hashes use them.
    /// </summary>
    public static class HashCalculator
    {
        /// <summary>
        /// The lowercase hex MD5 of the UTF-8 bytes of Text.
        /// </summary>
        public static string MD5(string Text)
        {
            var Hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(Text));
            var Builder = new StringBuilder(Hash.Length * 2);
            foreach (var Byte in Hash)
            {
                Builder.Append(Byte.ToString("x2"));
            }
            return Builder.ToString();
        }
    }
}
