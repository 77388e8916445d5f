/*
 * Applies a repeating-key XOR to strings, using the Sugar value from the ServerManager
 * configuration as the key, and converts between text and bytes with UTF-8. The public XorEncrypt
 * XORs each character's low byte with the key and decodes the result as UTF-8. XorDecrypt
 * re-encodes its input to UTF-8 bytes and XORs them with the same key. ServerManager arrives
 * through the Zenject Construct method, so injection must run before either public call.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;

using MelleVel.Server;
using Zenject;

namespace MelleVel.Encryption
{
    public class EncryptionManager : MonoBehaviour
    {
        #region - Injected Fields

        private ServerManager ServerManager;

        #endregion
        #region - Xor

        /// <summary> Encrypts a string by xor-ing the characters to a key.
        /// Will convert the result to a string. </summary>
        public string XorEncrypt(string plaintext)
        {
            return GetString(XorEncrypt(plaintext, ServerManager.ServerConfiguration.Sugar));
        }

        /// <summary> Xor-encrypts a string to the key </summary>
        private byte[] XorEncrypt(string plaintext, string key)
        {
            // A null plaintext yields an empty array, which the public overload turns into an
            // empty string.
            if (plaintext == null)
            {
                return new byte[] { };
            }

            byte[] plainBytes = new byte[plaintext.Length];
            for (int i = 0; i < plaintext.Length; i++)
            {
                // The cast keeps only the low 8 bits of each UTF-16 character; the key wraps with
                // i % key.Length, e.g. with a 3-character key position 4 uses key[1].
                byte cTmp = (byte)plaintext[i];
                byte kTmp = (byte)key[i % key.Length];
                plainBytes[i] = (byte)(cTmp ^ kTmp);
            }

            return plainBytes;
        }

        /// <summary> Decrypts an xor-encrypted string </summary>
        public string XorDecrypt(string encryptedString)
        {
            return XorDecrypt(GetBytes(encryptedString), ServerManager.ServerConfiguration.Sugar);
        }

        /// <summary> Xor-decrypts some bytes to a key </summary>
        private string XorDecrypt(byte[] cipher, string key)
        {
            StringBuilder plaintext = new StringBuilder(cipher.Length);
            // keyIndex advances in step with i, so each byte meets the same key position it would
            // have met during encryption.
            int keyIndex = 0;
            for (int i = 0; i < cipher.Length; i++)
            {
                byte cTmp = cipher[i];
                byte kTmp = (byte)key[keyIndex % key.Length];
                byte tmp = (byte)(cTmp ^ kTmp);
                // Each XOR result becomes one char in the 0–255 range, giving one output character
                // per input byte.
                plaintext.Append((char)tmp);
                keyIndex++;
            }

            return plaintext.ToString();
        }

        #endregion - Xor


        #region - Helper 

        public byte[] GetBytes(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }

        public string GetString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        #endregion - Helper

        #region - Zenject Constructor

        [Inject]
        public void Construct(ServerManager serverManager)
        {
            ServerManager = serverManager;
        }

        #endregion
    }
}
