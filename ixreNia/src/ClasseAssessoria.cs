/*
 * Static helpers shared across the app's pages: a connectivity check, synchronous wrappers that
 * block on the async ChavesSeguranca getters, and bucket paths and a time-stamped identifier built
 * from those stored values. It also holds permission and location requests, string cutting and
 * accent stripping, and DataContract JSON conversion. The synchronous wrappers run the async
 * getter on a pool thread with Task.Run and wait for it, so callers get a plain string while their
 * own thread is held until the value is read. Of the static state declared here, the methods use
 * only cts, and only inside VerificaPosicaoAtual.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace ixreNia
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public static class ClasseAssessoria
    {

        #region Variaveis
        /// <summary>
        /// Token source for the current location request; replaced by each VerificaPosicaoAtual
        /// call and cancelled when that call finishes.
        /// </summary>
        static CancellationTokenSource cts;
        public static bool WorkFuncionando { get; set; } = false;
        public static bool inicioAplicacao { get; set; }
        public static bool minimizouBarcode { get; set; }
        public static bool CameraTirandoFoto { get; set; } = false;

        #endregion

        #region Função que retorna se celular está com internet ou não
        /// <summary>
        /// Answers 2 only for NetworkAccess.Internet and 0 for every other value, such as
        /// ConstrainedInternet, Local or None.
        /// </summary>
        public static int VerificaInternet(int cfullInternet = 1)
        {
            int verifica = 0;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) { verifica = 2; } else { verifica = 0; }
            return verifica;
        }

        /// <summary>
        /// Gives the same 2-or-0 answer as VerificaInternet.
        /// </summary>
        public static int VerificaInternetWork(int cfullInternet = 1)
        {
            int verifica = 0;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet) { return 2; } else { return verifica; }
        }
        #endregion

        #region Recuperando Chave de Encriptação
        /// <summary>
        /// Blocks until ChavesSeguranca.getchave finishes on a pool thread. The lambda writes the
        /// captured local before Wait returns, so the value read afterwards is complete. The result
        /// can be null when neither store holds the key.
        /// </summary>
        public static string getchave()
        {
            string cChave = "";
            Task.Run(async () =>
            {
                cChave = await ChavesSeguranca.getchave().ConfigureAwait(true); return;
            }
            ).Wait();
            return cChave;
        }
        #endregion

        #region Recuperando BUcket e CNPJ
        //chamada do bucket e cnpj do cliente na AWS S3
        public static string getbuckets3()
        {
            // The path is the fixed bucket name, a slash, then the stored client CNPJ; a null or
            // empty CNPJ concatenates as nothing, leaving a trailing slash.
            string cCnpj = string.Empty;
            Task.Run(async () =>
            {
                cCnpj = await ChavesSeguranca.getcnpjcliente().ConfigureAwait(true); return;
            }
            ).Wait();
            return "prd-jalroto-mobile/" + cCnpj;
        }
        //Chamada do bucket de bakup e cnpj
        public static string getbuckets3backup()
        {
            // Same as getbuckets3 but under the backup bucket name, so both paths share one CNPJ
            // folder name.
            string cCnpj = string.Empty;
            Task.Run(async () =>
            {
                cCnpj = await ChavesSeguranca.getcnpjcliente().ConfigureAwait(true); return;
            }
            ).Wait();
            return "prd-jalroto-mobile-backup/" + cCnpj;
        }
        //DateTime em UTC -3 para uso na AWS S3
        public static DateTime terDH()
        {
            // A fixed three-hour shift from UTC with no daylight-saving rule: 15:00 UTC gives
            // 12:00. The Kind stays Utc even though the clock value is shifted, so code that
            // converts it as UTC shifts it again.
            return DateTime.UtcNow.AddHours(-3);
        }
        //Complemento do Guid 
        public static string getComplementoGuid()
        {
            // Builds the stored phone number followed by the local time as 14 digits, year down to
            // second. A call at 09:05:07 ends in "090507", and two calls in the same second give
            // the same value.
            string cnrocel = string.Empty;
            Task.Run(async () =>
            {
                cnrocel = await ChavesSeguranca.getnrocelular().ConfigureAwait(true); return;
            }
            ).Wait();
            DateTime dhemissao = DateTime.Now;
            dhemissao = Convert.ToDateTime(dhemissao.ToString());
            return cnrocel + dhemissao.ToString("yyyyMMddHHmmss");
        }
        #endregion

        #region Chaves TransferUtility S3
        public static string getaccessKey()
        {
            //Recupera de configurações
            string cChave = "";
            // Blocks on the async getter as getchave does; the value comes from secure storage or,
            // failing that, the encrypted file.
            Task.Run(async () =>
            {
                cChave = await ChavesSeguranca.getaccessKey().ConfigureAwait(true); return;
            }
            ).Wait();
            return cChave;
        }
        public static string getsecretKey()
        {
            // Same blocking read for the secret key.
            string cChave = "";
            Task.Run(async () =>
            {
                cChave = await ChavesSeguranca.getsecretKey().ConfigureAwait(true); return;
            }
            ).Wait();
            return cChave;
        }
        #endregion

        #region Verifica Todas as Permissões 
        /// <summary>
        /// Verifica se a camera se a gravação e o GEOLOCALIZADOR tem as permissões concedidas 
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> Verificapermissao()
        {
            // Checks camera, storage-write and location-in-use first, then requests only those not
            // yet granted, one after another in that order. It answers true only when all three
            // end up Granted. Any exception shows an alert on the main thread and returns false at
            // once, without waiting for the user to dismiss it.
            try
            {
                PermissionStatus StatusCamera = await Permissions.CheckStatusAsync<Permissions.Camera>().ConfigureAwait(true);
                PermissionStatus StatusStorage = await Permissions.CheckStatusAsync<Permissions.StorageWrite>().ConfigureAwait(true);
                PermissionStatus StatusgeoPosicao = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().ConfigureAwait(true);

                if (StatusCamera != PermissionStatus.Granted || StatusStorage != PermissionStatus.Granted || StatusgeoPosicao != PermissionStatus.Granted)
                {
                    if (StatusCamera != PermissionStatus.Granted)
                    { StatusCamera = await Permissions.RequestAsync<Permissions.Camera>(); }
                    if (StatusStorage != PermissionStatus.Granted)
                    { StatusStorage = await Permissions.RequestAsync<Permissions.StorageWrite>(); }
                    if (StatusgeoPosicao != PermissionStatus.Granted)
                    { StatusgeoPosicao = await Permissions.RequestAsync<Permissions.LocationWhenInUse>(); }
                }
                // Re-tested after the requests: a denied or restricted answer to any one prompt
                // gives false.
                if (StatusCamera != PermissionStatus.Granted || StatusStorage != PermissionStatus.Granted || StatusgeoPosicao != PermissionStatus.Granted)
                { return false; } else { return true; }
            }
            catch
            {
                Device.BeginInvokeOnMainThread(async () => { await Application.Current.MainPage.DisplayAlert("IMPORTANTE", "Não foi possível identificar as permissões solicitadas.\nSaia do Aplicativo. Entre em Configurações->Apps->Jalroto Mobile \nConceda as permissões Câmera, Gravação e Localização.", "ENTENDI").ConfigureAwait(false); });
                return false;
            }
        }
        #endregion

        #region Listas
        public static List<string> dadosdolist { get; set; }
        #endregion

        public static string ctipoocorrencia { get; set; }
        public static string iddocumento { get; set; }

        /// <summary>
        /// Verificando GEO POSICIONAMENTO
        /// </summary>
        /// <returns></returns>

        public static List<GeoList> cGeoAtual;
        /// <summary>
        /// Always returns two entries, latitude then longitude. Denied permission, no fix, a
        /// mock-provider fix or any exception all yield "0" for both, so callers cannot tell those
        /// cases apart from the values. RequestAsync is used rather than a status check, so the
        /// user may be prompted here.
        /// </summary>
        public static async Task<List<GeoList>> VerificaPosicaoAtual()
        {
            List<GeoList> GeoLoc = new List<GeoList>();
            try
            {
                if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>().ConfigureAwait(true) != PermissionStatus.Granted)
                {
                    GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = "0" });
                    GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = "0" });
                    // Cancels a token source left from an earlier call before returning; the
                    // finally block below runs as well.
                    if (cts != null && !cts.IsCancellationRequested) cts.Cancel();
                    return GeoLoc;
                }

                // Best accuracy with a 10-second timeout; cts is stored so the finally block can
                // cancel the request once this call ends.
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token).ConfigureAwait(true);

                if (location != null)
                {
                    // Fixes reported as coming from a mock provider are replaced by zeros rather
                    // than passed on.
                    if (location.IsFromMockProvider)
                    {
                        GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = "0" });
                        GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = "0" });
                    }
                    else
                    {
                        // Formatted with the current culture, so under a culture with a decimal
                        // comma -23.55 becomes "-23,55"; a reader parsing with the invariant
                        // culture must allow for that.
                        GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = location.Latitude.ToString(CultureInfo.CurrentCulture) });
                        GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = location.Longitude.ToString(CultureInfo.CurrentCulture) });
                    }
                }
                else
                {
                    GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = "0" });
                    GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = "0" });
                }
            }
            catch (FeatureNotSupportedException)
            {
                GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = "0" });
                GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = "0" });
            }
            catch (FeatureNotEnabledException)
            {
                GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = "0" });
                GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = "0" });
            }
            catch (PermissionException)
            {
                GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = "0" });
                GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = "0" });
            }
            catch
            {
                GeoLoc.Add(new GeoList() { geolocalizacao = "latitude", valor = "0" });
                GeoLoc.Add(new GeoList() { geolocalizacao = "longitude", valor = "0" });
            }
            finally
            {
                // Runs on every path, including the early return for denied permission.
                if (cts != null && !cts.IsCancellationRequested)
                    cts.Cancel();
            }
            return GeoLoc;
        }
        #region Cache das páginas
        public static bool possuiInternet { get; set; }
        /// <summary>
        /// Constructs each listed page once with zero, null and false arguments and drops the
        /// instance. Every constructor has its own try, so a throw from one does not skip the ones
        /// after it.
        /// </summary>
        public static void cachepaginas()
        {
            #region ListaDocumentos
            try
            {
                ListaDocumentos caches = new ListaDocumentos(null);

            }
            catch { }
            #endregion

            #region Coletas e Entregas
            try
            {
                ColetaEntregaShell caches = new ColetaEntregaShell(0, 0, null, null, 0, 0, false, 0);

            }
            catch { }
            #endregion

            #region Coleta e Entregas - Inicio
            try
            {
                ColetaEntrega pagina = new ColetaEntrega(0, 0, null, null, null, null, 0, 0, false, "Coleta", 0);
            }
            catch { }
            #endregion

            #region Coletas e Entregas - Transito
            try
            {
                ColetaTransito pagina = new ColetaTransito(0, 0, null, null, null, null, null, 0, 0, false, "Coleta");

            }
            catch { }
            #endregion

            #region Coletas e Entregas - Finalizada
            try
            {
                ColetaFinalizada pagina = new ColetaFinalizada(0, 0, null, null, null, 0, 0, false, "Coleta");

            }
            catch { }
            #endregion

            #region Confirma Chegada de Coleta e entrega
            try
            {
                ConfirmaDeColetaEntregaParaTransitoAux pagina = new ConfirmaDeColetaEntregaParaTransitoAux(0, 0, null, null, 0, 0, false, "Coleta", 0);

            }
            catch { }
            #endregion
        }

        #endregion
        #region Foto Ativa
        public static string cfotoativa { get; set; }
        #endregion

        public static bool ehtablet { get; set; }

        #region Clicado Botão Click
        public static int cBotaoClick { get; set; }
        #endregion
        #region Metodos de Ajuste Para Problemas de Toque i,e,acentos etc
        /// <summary>
        /// Produces an upper-case string of letters, digits, spaces and hyphens. Each character of
        /// comacento is replaced by the one at the same index in semacento, then one pass turns
        /// double spaces into single ones. The text is then upper-cased and trimmed, and any
        /// remaining character that is neither letter, digit nor hyphen becomes a space. Example:
        /// "São Paulo/SP" turns into "SAO PAULO SP". Null gives an empty string.
        /// </summary>
        public static string RemoverAcentos(string texto)
        {
            if (texto == null) { return ""; }
            // Both tables must keep equal lengths, since a character is mapped by its index. '&'
            // sits in this first table and becomes 'E', so "A&B" ends up as "AEB".
            string comacento = "/.àáâãäéèëêíìïîóòõöôõúùüûçñÀÁÂÃÉÈËÊÍÌÏÎÓÒÕÖÔÚÙÜÛÇÑ–=ºª&`^~´'_\"";
            string semacento = "  aaaaaeeeeiiiioooooouuuucnAAAAEEEEIIIIOOOOOUUUUCN--oaE-------";
            comacento += @"!~*()%#;/?:@&+$,\""[]{}|";
            semacento += "                       ";
            for (int i = 0; i < comacento.Length; i++)
            { texto = texto.Replace(comacento[i].ToString(), semacento[i].ToString()); }
            // A single pass: four spaces become two, not one.
            texto = texto.Replace("  ", " ");
            texto = texto.ToUpper(CultureInfo.CurrentCulture).Trim();
            // Replacing one character with a space keeps the length, so the index t stays valid;
            // Replace also clears later copies of the same character.
            for (int t = 0; t < texto.Length; t++)
            {
                if (!Char.IsLetter(Convert.ToChar(Mid(texto, t, 1), CultureInfo.CurrentCulture)) && !Char.IsDigit(Convert.ToChar(Mid(texto, t, 1), CultureInfo.CurrentCulture)) && !Char.IsDigit(Convert.ToChar(Mid(texto, t, 1), CultureInfo.CurrentCulture)) && Mid(texto, t, 1) != "-")
                { texto = texto.Replace(Mid(texto, t, 1), " "); }
            }
            return texto;
        }

        /// <summary>
        /// Takes the first four characters as the year and the last two as the month, as in a
        /// yyyyMM value. A value ending in "03" gives "Mar/" followed by its first four characters.
        /// An unknown month gives just "/" and the year, and text shorter than four characters
        /// gives an empty year.
        /// </summary>
        public static string AjustaMesAno(string cData)
        {
            string ano = Left(cData, 4);
            string Mes = Right(cData, 2);
            string nomemes = "";
            switch (Mes)
            {
                case "01":
                    nomemes = "Jan";
                    break;
                case "02":
                    nomemes = "Fev";
                    break;
                case "03":
                    nomemes = "Mar";
                    break;
                case "04":
                    nomemes = "Abr";
                    break;
                case "05":
                    nomemes = "Mai";
                    break;
                case "06":
                    nomemes = "Jun";
                    break;
                case "07":
                    nomemes = "Jul";
                    break;
                case "08":
                    nomemes = "Ago";
                    break;
                case "09":
                    nomemes = "Set";
                    break;
                case "10":
                    nomemes = "Out";
                    break;
                case "11":
                    nomemes = "Nov";
                    break;
                case "12":
                    nomemes = "Dez";
                    break;
            }
            return nomemes + "/" + ano;
        }
        /// <summary>
        /// Unlike Substring, answers "" instead of throwing: for null, for text shorter than length
        /// (Left("ab", 3) gives "", not "ab"), and for a negative length.
        /// </summary>
        public static string Left(string param, int length)
        {
            if (param == null)
            {
                return "";
            }
            if (param.Length < length)
            {
                return "";
            };
            string result = "";
            try
            {
                result = param.Substring(0, length);
            }
            catch
            {
                return "";
            }
            return result;
        }
        /// <summary>
        /// Same rules as Left, taking the last length characters: Right("abcde", 2) gives "de".
        /// </summary>
        public static string Right(string param, int length)
        {
            if (param == null)
            {
                return "";
            };
            if (param.Length < length)
            {
                return "";
            };
            string result = "";
            try
            {
                result = param.Substring(param.Length - length, length);
            }
            catch
            {
                return "";
            }
            return result;
        }
        /// <summary>
        /// Returns "" when the range falls outside the text, so RemoverAcentos can call it per
        /// index without checks.
        /// </summary>
        public static string Mid(string param, int startIndex, int length)
        {
            string result = "";
            if (param == null) { return ""; }
            try
            {
                result = param.Substring(startIndex, length);
            }
            catch
            {
                return "";
            }
            return result;
        }
        #endregion

        #region Serializadores                
        /// <summary>
        /// Runs synchronously and wraps the text in a completed task; the type must be serializable
        /// by DataContractJsonSerializer, whose exceptions are not caught here.
        /// </summary>
        public static async Task<string> JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream();
            ser.WriteObject(stream, t);
            string jsonString = Encoding.UTF8.GetString(stream.ToArray());
            stream.Close();
            return await Task.FromResult(jsonString).ConfigureAwait(true);
        }
        /// <summary>
        /// Decodes the text as UTF-8 and reads one object of type T; malformed JSON or a null
        /// string throws to the caller.
        /// </summary>
        public static async Task<T> JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            T ret = (T)ser.ReadObject(stream);
            stream.Close();
            return await Task.FromResult(ret).ConfigureAwait(true);
        }
        /// <summary>
        /// Lower-cases each key and turns its spaces into underscores by splitting on commas, then
        /// on the first colon of each piece. For {"Nome Completo":"X","Idade":3} the pieces become
        /// {"nome_completo":"X" and "idade":3}, rejoined with commas. Only text before a piece's
        /// first colon changes, so keys of a nested object that follows another key's colon keep
        /// their case. Any exception returns the input unchanged; null gives "".
        /// </summary>
        public static string minusculajson(string cjsonstring)
        {
            if (cjsonstring == null) { return ""; }
            string cjsonstringretorno = cjsonstring;
            try
            {
                string[] cpar = cjsonstring.Split(',');
                for (int tag = 0; tag < cpar.Length; tag++)
                {
                    string[] taginterno = cpar[tag].Split(new[] { ':' }, 2);
                    if (taginterno.Length < 2) { continue; } // the rest of a value that holds a comma
                    taginterno[0] = taginterno[0].ToLower().Replace(" ", "_");
                    cpar[tag] = taginterno[0] + ":" + taginterno[1];
                }
                cjsonstring = "";
                for (int ctag = 0; ctag < cpar.Length; ctag++)
                {
                    if (cjsonstring.Length == 0)
                    {
                        cjsonstring = cpar[ctag];
                    }
                    else
                    {
                        cjsonstring = cjsonstring + "," + cpar[ctag];
                    }
                }
                return cjsonstring;
            }
            catch { return cjsonstringretorno; }
        }
        #endregion
    }

    #region Usando Para Retona Geolocalização Como Local
    /// <summary>
    /// A name/value pair; VerificaPosicaoAtual fills one with "latitude" and one with "longitude",
    /// each holding the coordinate as text.
    /// </summary>
    public class GeoList
    {
        public string geolocalizacao { get; set; }
        public string valor { get; set; }
    }
    #endregion
}
