/*
 * Checks whether the installed app version matches the version shown on its store page and records
 * the outcome as marker files in the update folder. ChecaAtualizacao downloads the page through
 * GetHTMLAtualLoja. It passes the HTML to GetVersaoLoja, which cuts out the text after the
 * "Current Version" label and hands it to VersaoHtml to read the digits as one integer. Each
 * outcome tries to empty the update folder and leave a date-stamped .atu file, and only a version
 * mismatch also adds atualizar.sim. Failures are not thrown to the caller: the fetch returns
 * "ERRO" and the parsers return 0.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using ixreNia.Renderers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace ixreNia
{
    public static class ChecaAtualizacaoAndroid
    {
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. The outer
        /// catch keeps any failure inside the method.
        /// </summary>
        public static async void ChecaAtualizacao()
        {
            try
            {
                //se pasta nao existe criar
                if (!System.IO.Directory.Exists(Paramsettings.cPastaAtualizacao))
                {
                    // Created first because Directory.GetFiles in every branch below throws if the
                    // folder is missing.
                    System.IO.Directory.CreateDirectory(Paramsettings.cPastaAtualizacao);
                }
                // ConfigureAwait(false) lets the rest run on a thread-pool thread. Only file work
                // follows, with no UI calls.
                var cTexto = await GetHTMLAtualLoja().ConfigureAwait(false);
                // "ERRO" is the sentinel GetHTMLAtualLoja returns for a failed status or any
                // exception.
                if (cTexto == "ERRO")
                {
                    try
                    {
                        foreach (string cfile in System.IO.Directory.GetFiles(Paramsettings.cPastaAtualizacao))
                        {
                            System.IO.File.Delete(cfile);
                        }
                        // Clearing first leaves the new marker as the only file. The name is Right
                        // of the year, a literal "00", then month and day. Each part gets "00"
                        // prepended so a one-digit month or day still has enough characters for
                        // Right to take two. Dispose closes the FileStream that File.Create
                        // returns, so no handle stays open.
                        System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAtualizacao, ClasseAssessoria.Right("00" + DateTime.Now.Year.ToString(), 2) + "00" + ClasseAssessoria.Right("00" + DateTime.Now.Month.ToString(), 2) + ClasseAssessoria.Right("00" + DateTime.Now.Day.ToString(), 2) + ".atu")).Dispose();
                        return;
                    }
                    catch { return; }
                }
                var versaoLoja = GetVersaoLoja(cTexto);
                // 0 means the version could not be found or parsed in the page.
                if (versaoLoja == 0)
                {
                    try
                    {
                        foreach (string cfile in System.IO.Directory.GetFiles(Paramsettings.cPastaAtualizacao))
                        {
                            System.IO.File.Delete(cfile);
                        }
                        System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAtualizacao, ClasseAssessoria.Right("00" + DateTime.Now.Year.ToString(), 2) + "00" + ClasseAssessoria.Right("00" + DateTime.Now.Month.ToString(), 2) + ClasseAssessoria.Right("00" + DateTime.Now.Day.ToString(), 2) + ".atu")).Dispose();
                        return;
                    }
                    catch { return; }
                }
                // Dots are stripped from the installed version (1.2.3 becomes 123) to match the
                // dotless number GetVersaoLoja extracts. Any difference, higher or lower, counts
                // as an update. If non-digit text remains, Convert.ToInt32 throws and control
                // lands in the outer catch.
                if (Convert.ToInt32(AppInfo.VersionString.Replace(".", "")) != versaoLoja)
                {
                    try
                    {
                        foreach (string cfile in System.IO.Directory.GetFiles(Paramsettings.cPastaAtualizacao))
                        {
                            System.IO.File.Delete(cfile);
                        }
                        System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAtualizacao, ClasseAssessoria.Right("00" + DateTime.Now.Year.ToString(), 2) + "00" + ClasseAssessoria.Right("00" + DateTime.Now.Month.ToString(), 2) + ClasseAssessoria.Right("00" + DateTime.Now.Day.ToString(), 2) + ".atu")).Dispose();
                        // atualizar.sim is written only on this path, after the date marker.
                        System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAtualizacao, "atualizar.sim")).Dispose();
                        return;
                    }
                    catch
                    {
                        // If writing either marker failed, the folder is cleared and only the date
                        // marker is written, so a partial attempt does not leave atualizar.sim
                        // behind.
                        try
                        {
                            foreach (string cfile in System.IO.Directory.GetFiles(Paramsettings.cPastaAtualizacao))
                            {
                                System.IO.File.Delete(cfile);
                            }
                            System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAtualizacao, ClasseAssessoria.Right("00" + DateTime.Now.Year.ToString(), 2) + "00" + ClasseAssessoria.Right("00" + DateTime.Now.Month.ToString(), 2) + ClasseAssessoria.Right("00" + DateTime.Now.Day.ToString(), 2) + ".atu")).Dispose();
                            return;
                        }
                        catch { }
                        return;
                    }
                }
                // Reached when the versions are equal, so only the date marker is written.
                try
                {
                    foreach (string cfile in System.IO.Directory.GetFiles(Paramsettings.cPastaAtualizacao))
                    {
                        System.IO.File.Delete(cfile);
                    }
                    System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAtualizacao, ClasseAssessoria.Right("00" + DateTime.Now.Year.ToString(), 2) + "00" + ClasseAssessoria.Right("00" + DateTime.Now.Month.ToString(), 2) + ClasseAssessoria.Right("00" + DateTime.Now.Day.ToString(), 2) + ".atu")).Dispose();
                    return;
                }
                catch { return; }
            }
            catch
            {
                // Any earlier exception ends the same way as a failed fetch: the folder is cleared
                // and only the date marker is written.
                try
                {
                    foreach (string cfile in System.IO.Directory.GetFiles(Paramsettings.cPastaAtualizacao))
                    {
                        System.IO.File.Delete(cfile);
                    }
                    System.IO.File.Create(System.IO.Path.Combine(Paramsettings.cPastaAtualizacao, ClasseAssessoria.Right("00" + DateTime.Now.Year.ToString(), 2) + "00" + ClasseAssessoria.Right("00" + DateTime.Now.Month.ToString(), 2) + ClasseAssessoria.Right("00" + DateTime.Now.Day.ToString(), 2) + ".atu")).Dispose();
                    return;
                }
                catch { }
                return;
            }
        }

        /// <summary>
        /// Returns 0 in four cases: the label is missing, it sits at index 0 (cPosicao &lt; 1),
        /// nothing is left after trimming, or any exception occurs.
        /// </summary>
        public static Int32 GetVersaoLoja(string chtml)
        {
            try
            {
                var cPosicao = chtml.IndexOf("Current Version");
                if (cPosicao < 1)
                {
                    return 0;
                }
                // Takes a 120-character window starting at the label and strips dots, so a version
                // such as 2.5.1 appears as 251.
                var cAchou = ClasseAssessoria.Mid(chtml, cPosicao, 120).Replace(".", "");
                // Skipping past two "span class" markers and then the next '>' moves the window to
                // the text just after the tag that holds the version. The 10 added is the length
                // of "span class".
                cPosicao = cAchou.IndexOf("span class") + 10;
                cAchou = ClasseAssessoria.Mid(cAchou, cPosicao, cAchou.Length - cPosicao);
                cPosicao = cAchou.IndexOf("span class") + 10;
                cAchou = ClasseAssessoria.Mid(cAchou, cPosicao, cAchou.Length - cPosicao);
                cPosicao = cAchou.IndexOf('>') + 1;
                cAchou = ClasseAssessoria.Mid(cAchou, cPosicao, cAchou.Length - cPosicao);
                cAchou = cAchou.Replace(".", "");
                if (cAchou.Length == 0)
                {
                    return 0;
                }
                return VersaoHtml(cAchou);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the number formed by the text from the first digit to the last digit, or 0 if
        /// that span does not parse.
        /// </summary>
        public static int VersaoHtml(string cpesq)
        {
            Int32 cRet = 0;
            try
            {
                Int32 Inicio = 0;
                for (int i = 0; i < cpesq.Length; i++)
                {
                    try
                    {
                        // Convert.ToInt32 on a one-character string throws unless it is a digit,
                        // so the catch is how non-digits are skipped. Setting i to the length ends
                        // the loop at the first digit found.
                        Inicio = Convert.ToInt32(ClasseAssessoria.Mid(cpesq, i, 1));
                        Inicio = i;
                        i = cpesq.Length;
                    }
                    catch
                    { }
                }

                Int32 fim = 0;
                for (int i = 0; i < cpesq.Length; i++)
                {
                    try
                    {
                        fim = Convert.ToInt32(ClasseAssessoria.Mid(cpesq, i, 1));
                        // fim is overwritten on every digit, so it ends as the index just after
                        // the last digit.
                        fim = (i + 1);
                    }
                    catch
                    { }

                }

                // Example: for "251</span" Inicio is 0 and fim is 3, giving 251. For "2a5" the
                // span "2a5" fails to parse and the result is 0.
                cRet = Convert.ToInt32(ClasseAssessoria.Mid(cpesq, Inicio, fim - Inicio));
            }
            catch
            {
                return 0;
            }
            return cRet;
        }

        /// <summary>
        /// Returns the page HTML, or "ERRO" for a non-success status, a timeout or any other
        /// exception.
        /// </summary>
        public static async Task<string> GetHTMLAtualLoja()
        {
            try
            {
                using HttpClient _client = new HttpClient();
                // A request that runs over 10 seconds is cancelled, ends in the catch and returns
                // "ERRO".
                _client.Timeout = TimeSpan.FromSeconds(10);
                string url = "https://play.google.com/store/apps/details?id=br.com.easydocs.mobile";
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                // ResponseContentRead makes SendAsync wait until the whole body is buffered, so
                // ReadAsStringAsync below reads from memory.
                var response = await _client
                    .SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(true);
                _client.Dispose();
                request.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    return "ERRO";
                }

                string cHtml = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                response.Dispose();
                return cHtml;
            }
            catch
            {
                return "ERRO";
            }
        }
    }
}
