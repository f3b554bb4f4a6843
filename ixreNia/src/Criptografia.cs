/*
 * Turns a string into password-protected text and back: Criptografar always writes the prefixed
 * AES form, while Descriptografar reads that form and also the unprefixed Triple DES form. The
 * salt and IV travel inside the output, so the same text encrypted twice gives different results.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ixreNia
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public static class Criptografia
    {
        // AES-CBC with a random IV and a key from PBKDF2 over a random salt: "AES:" + base64(salt, IV, cipher text).
        // Text without the prefix was written with Triple DES in ECB mode and is still read by Descriptografar.
        private const string cPrefixoAES = "AES:";
        /// <summary>
        /// The iteration count is not stored in the output, so changing it makes every prefixed
        /// value written before unreadable.
        /// </summary>
        private const int cIteracoes = 100000;
        public static string Criptografar(string Message, string senha)
        {
            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();

            byte[] Salt = RandomNumberGenerator.GetBytes(16);
            byte[] IV = RandomNumberGenerator.GetBytes(16);
            Aes AESProvider = Aes.Create();
            // 32 bytes of derived key select AES-256.
            AESProvider.Key = Rfc2898DeriveBytes.Pbkdf2(UTF8.GetBytes(senha), Salt, cIteracoes, HashAlgorithmName.SHA256, 32);
            byte[] Buffer = UTF8.GetBytes(Message);
            try
            {
                Results = AESProvider.EncryptCbc(Buffer, IV, PaddingMode.PKCS7);
            }
            finally
            {
                AESProvider.Clear();
                AESProvider.Dispose();
            }

            // Salt fills bytes 0-15, IV 16-31, cipher text from 32 on: a 3-byte message pads to
            // one 16-byte block, giving 48 bytes and 64 base64 characters after the prefix.
            return cPrefixoAES + System.Convert.ToBase64String(Salt.Concat(IV).Concat(Results).ToArray());
        }
        public static string Descriptografar(string Message, string senha)
        {
            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();

            // Ordinal comparison keeps the prefix check independent of culture; a null Message
            // throws here.
            if (Message.StartsWith(cPrefixoAES, System.StringComparison.Ordinal))
            {
                byte[] Dados = System.Convert.FromBase64String(Message.Substring(cPrefixoAES.Length));
                Aes AESProvider = Aes.Create();
                AESProvider.Key = Rfc2898DeriveBytes.Pbkdf2(UTF8.GetBytes(senha), Dados.Take(16).ToArray(), cIteracoes, HashAlgorithmName.SHA256, 32);
                try
                {
                    // Offsets mirror Criptografar's layout; a wrong password can surface as a
                    // padding CryptographicException.
                    Results = AESProvider.DecryptCbc(Dados.Skip(32).ToArray(), Dados.Skip(16).Take(16).ToArray(), PaddingMode.PKCS7);
                }
                finally
                {
                    AESProvider.Clear();
                    AESProvider.Dispose();
                }
                return UTF8.GetString(Results);
            }

            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            // The Triple DES key is the 16-byte MD5 hash of the password.
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(senha));

            TripleDESCryptoServiceProvider TDESProvider = new TripleDESCryptoServiceProvider
            {
                Key = TDESKey,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            byte[] Buffer = System.Convert.FromBase64String(Message);
            try
            {
                Results = TDESProvider.CreateDecryptor().TransformFinalBlock(Buffer, 0, Buffer.Length);
            }
            finally
            {
                TDESProvider.Clear();
                TDESProvider.Dispose();
                HashProvider.Clear();
                HashProvider.Dispose();

            }
            return UTF8.GetString(Results);
        }
    }
}
