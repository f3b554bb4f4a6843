/*
 * Wraps the mobile app's HTTP calls to its back-end API and OCR service, plus helpers that pass
 * downloaded text to local SQLite storage. Each API method retries itself recursively through the
 * ctentativasget counter, for at most five attempts. Attempts 1 and 3 use a handler-based client
 * with an Accept: application/json header and the https address; other attempts use a bare client
 * with the scheme rewritten to http. Text responses, except OCR, pass through
 * FixApiResponseString. After the last failure each method returns a fixed fallback string instead
 * of throwing. A connectivity check tries a health endpoint and falls back to a second host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ixreNia
{
    /// <summary>
    /// Preserve(AllMembers = true) tells the Xamarin linker to keep every member, including ones
    /// only reached by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class GetDados
    {
        /// <summary>
        /// Base address of the main API. Attempts other than 1 and 3 replace "https" with "http" in
        /// it.
        /// </summary>
        private const string cLinkAPI = "https://mobile.capture-host.example";
        private const string cLinkOCR = "https://ocr.capture-host.example/public/canhoto";

        #region IMPORTANDO E GRAVANDO DADOS DA API
        /// <summary>
        /// Whatever InserirDadosDocumentos returns is discarded, so this reports true regardless of
        /// the insert's outcome.
        /// </summary>
        public static bool InsertListaDocumentos(string dadosdocumentos)
        {
            _ = SqlLiteDadosColeta.InserirDadosDocumentos(dadosdocumentos);
            return true;

        }
        /// <summary>
        /// Unlike the other two insert helpers, this one returns the storage call's own result.
        /// </summary>
        public static bool InsertOcorrencias(string dadosocorrencia)
        {
            return SqlLiteDadosOcorrencia.InserirDadosOcorrencia(dadosocorrencia);

        }
        /// <summary>
        /// As with InsertListaDocumentos, the storage result is discarded and true is always
        /// returned.
        /// </summary>
        public static bool GetAllDadosMetadados(string Dados, string cId)
        {
            _ = SqlLiteDadosMetadados.InserirDadosMetadados(Dados, cId);
            return true;
        }
        #endregion

        #region APIS
        /// <summary>
        /// Sends the login form and returns the cleaned response body. The attempt number picks the
        /// transport: attempts 1 and 3 use GetClient over https, while 2, 4 and 5 use a bare client
        /// over http. Both a non-success status and any exception call the method again with the
        /// counter raised. Attempt 5 is the last, after which "ERRO" is returned, so callers must
        /// compare the result against that string.
        /// </summary>
        public static async Task<string> LoginInformacoes(string cChave, string nrocelular, string idcelular, string nomeusuario, string cpfusuario, string cnpj, int ctentativasget = 1)
        {
            try
            {
                HttpClient _client = new HttpClient();
                HttpClientHandler handler = new HttpClientHandler();
                string uri = cLinkAPI.Replace("https", "http") + "/api/values/lgn";
                if (ctentativasget == 1 || ctentativasget == 3)
                {
                    _client = GetClient(handler);
                    uri = cLinkAPI + "/api/values/lgn";
                }

                _client.Timeout = TimeSpan.FromSeconds(10);
                // The key travels as a custom request header, while the device and user fields go
                // in the form body.
                _client.DefaultRequestHeaders.Add("key", cChave);

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                List<KeyValuePair<string, string>> webRequestContent = new List<KeyValuePair<string, string>>();
                webRequestContent.Add(new KeyValuePair<string, string>("nrocelular", nrocelular));
                webRequestContent.Add(new KeyValuePair<string, string>("idcelular", idcelular));
                webRequestContent.Add(new KeyValuePair<string, string>("nomeusuario", nomeusuario));
                webRequestContent.Add(new KeyValuePair<string, string>("cpfusuario", cpfusuario));
                webRequestContent.Add(new KeyValuePair<string, string>("cnpj", cnpj));
                request.Content = new FormUrlEncodedContent(webRequestContent);
                HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(true);
                // The client, request and handler are disposed as soon as the response arrives,
                // because a retry builds all three again.
                _client.Dispose();
                request.Dispose();
                handler.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    if (ctentativasget < 5)
                    {
                        ctentativasget++;
                        return await LoginInformacoes(cChave, nrocelular, idcelular, nomeusuario, cpfusuario, cnpj, ctentativasget).ConfigureAwait(true);
                    }
                    // Reached only when attempt 5 also gets a non-success status.
                    return "ERRO";
                }
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                content = FixApiResponseString(content);
                response.Dispose();
                return content;
            }
            catch
            {
                if (ctentativasget < 5)
                {
                    ctentativasget++;
                    return await LoginInformacoes(cChave, nrocelular, idcelular, nomeusuario, cpfusuario, cnpj, ctentativasget).ConfigureAwait(true);
                }
                return "ERRO";
            }
        }

        /// <summary>
        /// Metodo que carrega os documentos para o localbase
        /// </summary>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public static async Task<string> GetDocumentos(string orderid, int ctentativasget = 1)
        {
            // Fetches the document list for orderid, which is sent as a header with an empty POST
            // body. It uses the same five-attempt, alternating-scheme retry as LoginInformacoes.
            // After the last failure it returns the text from MensagensAPI.ErroConexaoBanco
            // instead of "ERRO".
            try
            {
                HttpClient _client = new HttpClient();
                HttpClientHandler handler = new HttpClientHandler();
                string uri = cLinkAPI.Replace("https", "http") + "/api/values/documentos";
                if (ctentativasget == 1 || ctentativasget == 3)
                {
                    _client = GetClient(handler);
                    uri = cLinkAPI + "/api/values/documentos";
                }

                _client.Timeout = TimeSpan.FromSeconds(10);
                _client.DefaultRequestHeaders.Add("orderid", orderid);

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(true);
                _client.Dispose();
                request.Dispose();
                handler.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    if (ctentativasget < 5)
                    {
                        ctentativasget++;
                        return await GetDocumentos(orderid, ctentativasget).ConfigureAwait(true);
                    }
                    // Callers detect failure by comparing against this message text, because no
                    // exception escapes.
                    return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
                }

                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                content = FixApiResponseString(content);
                response.Dispose();
                return content;
            }
            catch
            {
                if (ctentativasget < 5)
                {
                    ctentativasget++;
                    return await GetDocumentos(orderid, ctentativasget).ConfigureAwait(true);
                }
                return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Metodo que envia o Documento para a API do webocr
        /// </summary>
        /// <param name="cfile"></param>
        /// <returns></returns>
        public static async Task<string> GetOCRDocumentos(string cfile, int ctentativasget = 1)
        {
            // Uploads an image to the OCR service with the same five-attempt retry, returning
            // "ERRO" once every attempt fails.
            try
            {
                HttpClient _client = new HttpClient();
                HttpClientHandler handler = new HttpClientHandler();
                string uri = cLinkOCR.Replace("https", "http");
                if (ctentativasget == 1 || ctentativasget == 3)
                {
                    _client = GetClient(handler);
                    uri = cLinkOCR;
                }

                // OCR requests get 40 seconds, against 10 for the other API calls.
                _client.Timeout = TimeSpan.FromSeconds(40);

                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    // The upload sends the bytes returned by Imagem.CompressImagetobyte, not the
                    // file on disk.
                    var filebytes = Imagem.CompressImagetobyte(cfile);
                    using (ByteArrayContent byteconteudo = new ByteArrayContent(filebytes, 0, filebytes.Length))
                    {
                        // The multipart field is named "file", and the upload name keeps the
                        // source file's stem but always ends in .webp.
                        formData.Add(byteconteudo, "file", Path.GetFileNameWithoutExtension(cfile) + ".webp");
                        HttpResponseMessage response = await _client.PostAsync(uri, formData).ConfigureAwait(true);
                        _client.Dispose();
                        handler.Dispose();
                        if (!response.IsSuccessStatusCode)
                        {
                            response.Dispose();
                            if (ctentativasget < 5)
                            {
                                ctentativasget++;
                                return await GetOCRDocumentos(cfile, ctentativasget).ConfigureAwait(true);
                            }
                            return "ERRO";
                        }

                        // The OCR body is returned as received, without FixApiResponseString, so
                        // escapes and whitespace stay intact.
                        string cresult = response.Content.ReadAsStringAsync().Result;
                        response.Dispose();
                        return cresult;

                    }
                }
            }
            catch
            {
                if (ctentativasget < 5)
                {
                    ctentativasget++;
                    return await GetOCRDocumentos(cfile, ctentativasget).ConfigureAwait(true);
                }
                return "ERRO";
            }
        }

        /// <summary>
        /// Reads the whole file into a new byte array. ToArray copies the entire buffer whatever
        /// Position is set to.
        /// </summary>
        public static byte[] obtemBytes(string cfile)
        {
            using (FileStream inStream = new FileStream(cfile, FileMode.Open, FileAccess.Read))
            {
                using (MemoryStream rs = new MemoryStream())
                {
                    inStream.CopyTo(rs);
                    rs.Position = 0;
                    return rs.ToArray();
                }
            }
        }

        /// <summary>
        /// Metodo que carrega as ocorrencias das entregas para o localbase
        /// </summary>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public static async Task<string> GetOcorrencias(string orderid, string ciddocumento, int ctentativasget = 1)
        {
            // Fetches the occurrences for one document. orderid goes as a header and the document
            // id as form field "id", with the same retry and fallback message as GetDocumentos.
            try
            {
                HttpClient _client = new HttpClient();
                HttpClientHandler handler = new HttpClientHandler();
                string uri = cLinkAPI.Replace("https", "http") + "/api/values/listaocorrencias";
                if (ctentativasget == 1 || ctentativasget == 3)
                {
                    _client = GetClient(handler);
                    uri = cLinkAPI + "/api/values/listaocorrencias";
                }

                _client.Timeout = TimeSpan.FromSeconds(10);
                _client.DefaultRequestHeaders.Add("orderid", orderid);
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                List<KeyValuePair<string, string>> webRequestContent = new List<KeyValuePair<string, string>>();
                webRequestContent.Add(new KeyValuePair<string, string>("id", ciddocumento));
                request.Content = new FormUrlEncodedContent(webRequestContent);
                HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(true);
                _client.Dispose();
                request.Dispose();
                handler.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    if (ctentativasget < 5)
                    {
                        ctentativasget++;
                        return await GetOcorrencias(orderid, ciddocumento, ctentativasget).ConfigureAwait(true);
                    }
                    return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
                }

                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                content = FixApiResponseString(content);
                response.Dispose();
                return content;
            }
            catch
            {
                if (ctentativasget < 5)
                {
                    ctentativasget++;
                    return await GetOcorrencias(orderid, ciddocumento, ctentativasget).ConfigureAwait(true);
                }
                return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Metodo que obtem dados adicionais do documento selecionado
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="cDocumentoAtivo"></param>
        /// <returns></returns>
        public static async Task<string> GetDadosDocumentosAPI(string orderid, string cDocumentoAtivo, int ctentativasget = 1)
        {
            // Fetches metadata for one document with the same retry and fallback message as
            // GetDocumentos.
            try
            {
                HttpClient _client = new HttpClient();
                HttpClientHandler handler = new HttpClientHandler();
                string uri = cLinkAPI.Replace("https", "http") + "/api/values/metadados";
                if (ctentativasget == 1 || ctentativasget == 3)
                {
                    _client = GetClient(handler);
                    uri = cLinkAPI + "/api/values/metadados";
                }

                _client.Timeout = TimeSpan.FromSeconds(10);
                _client.DefaultRequestHeaders.Add("orderid", orderid);
                // The document id is sent twice, once as an "id" header and once as an "id" form
                // field.
                _client.DefaultRequestHeaders.Add("id", cDocumentoAtivo);
                List<KeyValuePair<string, string>> webRequestContent1 = new List<KeyValuePair<string, string>>();
                webRequestContent1.Add(new KeyValuePair<string, string>("id", cDocumentoAtivo));
                HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Post, uri);
                request1.Content = new FormUrlEncodedContent(webRequestContent1);
                HttpResponseMessage response = await _client.SendAsync(request1).ConfigureAwait(true);
                _client.Dispose();
                request1.Dispose();
                handler.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    if (ctentativasget < 5)
                    {
                        ctentativasget++;
                        return await GetDadosDocumentosAPI(orderid, cDocumentoAtivo, ctentativasget).ConfigureAwait(true);
                    }
                    return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
                }
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                content = FixApiResponseString(content);
                response.Dispose();
                return content;
            }
            catch
            {
                if (ctentativasget < 5)
                {
                    ctentativasget++;
                    return await GetDadosDocumentosAPI(orderid, cDocumentoAtivo, ctentativasget).ConfigureAwait(true);
                }
                return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
            }
        }

        public static async Task<string> GetEnderecoCompleto(string cCEP, int ctentativasget = 1)
        {
            // Looks up an address by CEP, sent as form field "cep", using the same retry and
            // fallback message as GetDocumentos.
            try
            {
                HttpClient _client = new HttpClient();
                HttpClientHandler handler = new HttpClientHandler();
                string uri = cLinkAPI.Replace("https", "http") + "/api/values/getendereco";
                if (ctentativasget == 1 || ctentativasget == 3)
                {
                    _client = GetClient(handler);
                    uri = cLinkAPI + "/api/values/getendereco";
                }

                _client.Timeout = TimeSpan.FromSeconds(10);
                // Here the orderid header is filled from the stored cliente value rather than from
                // a parameter.
                _client.DefaultRequestHeaders.Add("orderid", await ChavesSeguranca.getcliente().ConfigureAwait(true));
                List<KeyValuePair<string, string>> webRequestContent1 = new List<KeyValuePair<string, string>>();
                webRequestContent1.Add(new KeyValuePair<string, string>("cep", cCEP));
                HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Post, uri);
                request1.Content = new FormUrlEncodedContent(webRequestContent1);
                HttpResponseMessage response = await _client.SendAsync(request1).ConfigureAwait(true);
                _client.Dispose();
                request1.Dispose();
                handler.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    if (ctentativasget < 5)
                    {
                        ctentativasget++;
                        return await GetEnderecoCompleto(cCEP, ctentativasget).ConfigureAwait(true);
                    }
                    return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
                }
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                content = FixApiResponseString(content);
                response.Dispose();
                return content;
            }
            catch
            {
                if (ctentativasget < 5)
                {
                    ctentativasget++;
                    return await GetEnderecoCompleto(cCEP, ctentativasget).ConfigureAwait(true);
                }
                return await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true);
            }
        }


        public static async Task<bool> pingUrlJalroTo()
        {
            // Reports connectivity. A successful GET on the health endpoint returns true at once.
            // A non-success status or any exception defers to pingUrlGgl, and false comes back
            // only when that check also fails.
            try
            {
                string url = "http://mobile.capture-host.example/health";
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                using (var _client = new HttpClient())
                {
                    _client.Timeout = TimeSpan.FromSeconds(10);
                    _client.BaseAddress = new Uri(url);
                    using (var responseMsg = await _client.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(true))
                    {
                        if (!responseMsg.IsSuccessStatusCode)
                        {
                            // A reachable host with an error status still counts as offline unless
                            // the second host answers.
                            return await pingUrlGgl().ConfigureAwait(true);
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                try
                {
                    return await pingUrlGgl().ConfigureAwait(true);
                }
                catch
                {
                    return false;
                }
            }
        }
        private static async Task<bool> pingUrlGgl()
        {
            // Sends a HEAD request, so only the status code is judged. Any failure, a 10-second
            // timeout included, yields false rather than an exception.
            try
            {
                string url = "http://capture-host.example";
                using (var request = new HttpRequestMessage(HttpMethod.Head, url))
                using (var _client = new HttpClient())
                {
                    _client.BaseAddress = new Uri(url);
                    _client.Timeout = TimeSpan.FromSeconds(10);
                    using (var responseMsg = await _client.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(true))
                    {
                        if (!responseMsg.IsSuccessStatusCode)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region Fix e Handler
        /// <summary>
        /// Turns a JSON payload that was serialized as a quoted string back into plain JSON text
        /// and tightens its whitespace; null becomes "". For example, "{\"a\": 1}", with its outer
        /// quotes, becomes {"a":1}.
        /// </summary>
        public static string FixApiResponseString(string input)
        {
            if (input == null)
            {
                return "";
            }
            // Literal backslash-n pairs must go before backslashes are stripped below, otherwise
            // each would leave a stray "n" behind.
            input = input.Replace("\\n", string.Empty);
            input = input.Replace("\n", string.Empty);
            // Every remaining backslash is removed, including the ones that escaped inner quotes.
            input = input.Replace("\\", string.Empty);
            input = input.Replace("{  ", "{");
            input = input.Replace(",  ", ",");
            // Replace does not rescan its own output, so each repeated call collapses two more
            // spaces. For example, "{    " becomes "{  " and then "{".
            input = input.Replace("{  ", "{");
            input = input.Replace(",  ", ",");
            input = input.Replace(": ", ":");
            input = input.Replace(": ", ":");
            input = input.Replace("  }", "}");
            // This catches a brace that still has spaces on both sides after the previous line.
            // For example, "    }  " becomes "  }  " there and "}" here.
            input = input.Replace("  }  ", "}");
            // Trim removes every leading and trailing double quote, so a bare quoted value such as
            // "OK" comes back as OK.
            input = input.Trim('"');
            return input;
        }
        public static HttpClient GetClient(HttpClientHandler handler)
        {
            // The caller passes in the handler and disposes it after the client. Every client made
            // here sends an Accept: application/json header by default.
            return new HttpClient(handler) { DefaultRequestHeaders = { { "Accept", "application/json" } } };
        }

        #endregion
    }
}
