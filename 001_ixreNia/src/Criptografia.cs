using System.Security.Cryptography;
using System.Text;

namespace ixreNia
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public static class Criptografia
    {
        public static string Criptografar(string Message, string senha)
        {
            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();

            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(senha));

            TripleDESCryptoServiceProvider TDESProvider = new TripleDESCryptoServiceProvider
            {
                Key = TDESKey,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            byte[] Buffer = UTF8.GetBytes(Message);
            try
            {
                Results = TDESProvider.CreateEncryptor().TransformFinalBlock(Buffer, 0, Buffer.Length);
            }
            finally
            {
                TDESProvider.Clear();
                TDESProvider.Dispose();
                HashProvider.Clear();
                HashProvider.Dispose();
            }

            return System.Convert.ToBase64String(Results);
        }
        public static string Descriptografar(string Message, string senha)
        {
            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();

            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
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
