/*
 * Encrypts stored credentials with Windows DPAPI under the current user's scope and decrypts them.
 * When DPAPI rejects the bytes, decryption falls back to Rijndael with a fixed key and IV.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MisKuentas.Session
{
    class Cypher
    {
        private const string Key = "REPLACE_WITH_32_CHAR_SECRET_KEY!";
        private const string IV = "REPLACE_16CH_IV!";
        private readonly RijndaelManaged rijAlg;

        public Cypher()
        {
            rijAlg = new RijndaelManaged();
            // Encoding.Default turns the constants into bytes; the byte counts must be ones
            // Rijndael accepts, 16, 24 or 32 for the key and 16 for the IV at the default block
            // size, or the setter throws.
            rijAlg.Key = Encoding.Default.GetBytes(Key);
            rijAlg.IV = Encoding.Default.GetBytes(IV);
        }

        public byte[] Encrypt(string text)
        {
            // The output can be unprotected only under the same Windows user profile; no extra
            // entropy is used.
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
        }

        public string Decrypt(byte[] encript)
        {
            try
            {
                byte[] plain = ProtectedData.Unprotect(encript, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch (CryptographicException)
            {
                return DecryptLegacy(encript);
            }
        }

        private string DecryptLegacy(byte[] encript)
        {
            string json = null;
            ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

            using (MemoryStream ms = new MemoryStream(encript))
            {
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(cs))
                    {
                        json = reader.ReadToEnd();
                    }
                }
            }

            return json;
        }

        ~Cypher()
        {
            rijAlg.Dispose();
        }

    }
}
