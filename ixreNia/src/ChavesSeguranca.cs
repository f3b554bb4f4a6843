/*
 * Persists eight named string values, each under its own key, using the platform secure storage
 * first and one encrypted file per key as the fallback. Each async setter tries
 * SecureStorage.SetAsync and writes the value through gravachave only when that call throws. Each
 * getter reads SecureStorage first and asks lerchave for the file only when that read throws or
 * yields nothing. The files sit in Paramsettings.cPastaAssess, named after the key plus ".kys",
 * and hold Criptografia output under one fixed password, so gravachave and lerchave must keep
 * using the same one. removeTodasChaves clears both stores.
 */
using Xamarin.Essentials;

namespace ixreNia
{
    public static class ChavesSeguranca
    {
        /// <summary>
        /// These static properties are separate from the stored values: none of the setters or
        /// getters here assigns or reads them, so a caller that wants them filled copies the getter
        /// results in itself.
        /// </summary>
        public static string Chnrocelular { get; set; }
        public static string Chnomecompleto { get; set; }
        public static string Chcpf { get; set; }
        public static string Chcliente { get; set; }
        public static string ChaccessKey { get; set; }
        public static string ChsecretKey { get; set; }
        public static string Chcnpjcliente { get; set; }
        public static string Chchave { get; set; }
        /// <summary>
        /// Returns true when either store took the value. A SecureStorage failure is swallowed and
        /// the file write is tried; the result is false only when that also throws. A successful
        /// SecureStorage write leaves any earlier .kys file for this key in place, and the getters
        /// look at that file only when SecureStorage has nothing.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> nrocelular(string cnrocelular)
        {
            try
            {
                await SecureStorage.SetAsync("nrocelular", cnrocelular).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    // Reached only when SetAsync threw; the file is named after the same key,
                    // "nrocelular.kys", which is what getnrocelular falls back to reading.
                    gravachave("nrocelular", cnrocelular);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same two-step write as nrocelular, under the key "nomecompleto"; getnomecompleto reads
        /// it back.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> nomecompleto(string cnomecompleto)
        {
            try
            {
                await SecureStorage.SetAsync("nomecompleto", cnomecompleto).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    gravachave("nomecompleto", cnomecompleto);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same two-step write under the key "cpf"; true means one of the two stores accepted it.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> cpf(string ccpf)
        {
            try
            {
                await SecureStorage.SetAsync("cpf", ccpf).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    gravachave("cpf", ccpf);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same two-step write under the key "cliente", read back by getcliente.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> cliente(string ccliente)
        {
            try
            {
                await SecureStorage.SetAsync("cliente", ccliente).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    gravachave("cliente", ccliente);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same two-step write under "accessKey"; ClasseAssessoria.getaccessKey later reads it
        /// through getaccessKey.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> accessKey(string cacessKey)
        {
            try
            {
                await SecureStorage.SetAsync("accessKey", cacessKey).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    gravachave("accessKey", cacessKey);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same two-step write under "secretKey", read back by getsecretKey.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> secretKey(string csecretKey)
        {
            try
            {
                await SecureStorage.SetAsync("secretKey", csecretKey).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    gravachave("secretKey", csecretKey);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same two-step write under "cnpjcliente"; the stored value becomes the folder part of the
        /// bucket paths built in ClasseAssessoria.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> cnpjcliente(string ccnpjcliente)
        {
            try
            {
                await SecureStorage.SetAsync("cnpjcliente", ccnpjcliente).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    gravachave("cnpjcliente", ccnpjcliente);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same two-step write under "chave", the value ClasseAssessoria.getchave hands out
        /// synchronously.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> chave(string cchave)
        {
            try
            {
                await SecureStorage.SetAsync("chave", cchave).ConfigureAwait(true);
            }
            catch
            {
                try
                {
                    gravachave("chave", cchave);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads "chave" in two steps. SecureStorage.GetAsync yields null for a missing key, and
        /// any exception from it is swallowed, so both cases move on to the file. lerchave catches
        /// its own read and decryption errors and answers null. When neither store holds the key,
        /// the method therefore returns null, not empty; the empty string comes back only when
        /// building the file path itself throws.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getchave()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("chave").ConfigureAwait(true);
            }
            catch { }
            // An empty string from secure storage is treated like a missing one, so a value saved
            // as "" is always looked up in the file as well.
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("chave");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Same lookup order as getchave for "nrocelular": secure storage, then the file, with null
        /// possible when both are empty.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getnrocelular()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("nrocelular").ConfigureAwait(true);
            }
            catch { }
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("nrocelular");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Same two-store lookup for "nomecompleto".
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getnomecompleto()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("nomecompleto").ConfigureAwait(true);
            }
            catch { }
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("nomecompleto");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Same two-store lookup for "cpf"; the result may be null when neither store holds it.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getcpf()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("cpf").ConfigureAwait(true);
            }
            catch { }
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("cpf");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Same two-store lookup for "cliente".
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getcliente()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("cliente").ConfigureAwait(true);
            }
            catch { }
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("cliente");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Same two-store lookup for "accessKey", called from ClasseAssessoria.getaccessKey.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getaccessKey()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("accessKey").ConfigureAwait(true);
            }
            catch { }
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("accessKey");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Same two-store lookup for "secretKey".
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getsecretKey()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("secretKey").ConfigureAwait(true);
            }
            catch { }
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("secretKey");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Same two-store lookup for "cnpjcliente"; a null or empty result makes the bucket paths
        /// in ClasseAssessoria end in a bare slash.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> getcnpjcliente()
        {
            string cchave = "";
            try
            {
                cchave = await SecureStorage.GetAsync("cnpjcliente").ConfigureAwait(true);
            }
            catch { }
            if (cchave == null || cchave.Length == 0)
            {
                try
                {
                    cchave = lerchave("cnpjcliente");
                }
                catch
                {
                    return "";
                }
            }
            return cchave;
        }
        /// <summary>
        /// Clears both stores. SecureStorage.RemoveAll drops every entry this app keeps there, not
        /// only the eight keys above. Its failure is ignored so the file deletions still run, and
        /// each excluichave call swallows its own delete error, so one failed delete does not stop
        /// the rest.
        /// </summary>
        public static void removeTodasChaves()
        {
            try
            {
                SecureStorage.RemoveAll();
            }
            catch { }
            try
            {
                excluichave("nrocelular");
                excluichave("nomecompleto");
                excluichave("cpf");
                excluichave("cliente");
                excluichave("accessKey");
                excluichave("secretKey");
                excluichave("cnpjcliente");
                excluichave("chave");
            }
            catch { }
        }
        #region metodo alternativo em arquivo
        /// <summary>
        /// Writes the encrypted value to the key's .kys file, replacing any earlier one, and
        /// returns the key name passed in. Path.Combine runs before the try, so a null folder value
        /// throws straight to the setter, which then answers false.
        /// </summary>
        private static string gravachave(string chave, string conteudo)
        {
            string _caminho = System.IO.Path.Combine(Paramsettings.cPastaAssess, chave + ".kys");
            System.IO.FileInfo oFile = new System.IO.FileInfo(_caminho);
            try
            {
                if (oFile.Exists)
                {
                    oFile.Delete();
                }
                System.IO.File.WriteAllText(_caminho, Criptografia.Criptografar(conteudo, "<FILE-ENCRYPTION-PASSWORD>"));
                return chave;
            }
            catch
            {
                throw; // the setters answer false when the file can't be written either
            }
        }
        /// <summary>
        /// Returns the decrypted text of the key's .kys file, or null when the file is missing,
        /// unreadable or fails to decrypt, since every exception inside the try is caught.
        /// </summary>
        private static string lerchave(string chave)
        {
            string _caminho = System.IO.Path.Combine(Paramsettings.cPastaAssess, chave + ".kys");
            try
            {
                return Criptografia.Descriptografar(System.IO.File.ReadAllText(_caminho), "<FILE-ENCRYPTION-PASSWORD>");
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// File.Delete does not throw for a file that is absent, and any other delete error is
        /// swallowed here.
        /// </summary>
        private static void excluichave(string chave)
        {
            string _caminho = System.IO.Path.Combine(Paramsettings.cPastaAssess, chave + ".kys");
            try
            {
                System.IO.File.Delete(_caminho);
            }
            catch { }
        }
        #endregion
    }
}
