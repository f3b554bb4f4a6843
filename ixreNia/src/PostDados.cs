/*
 * Queues each delivery step for upload and sends queued files to S3. Transmitir builds one JSON
 * record from the receiver pairs, values read from ChavesSeguranca, the step's date, time and
 * position and the converted photo names, and writes it with the photos into the send folder, or
 * into the OCR-error folder when OCR was not confirmed. MoveTodosArquivosEnviarParaWork shifts the
 * send folder into the work folder. s3trasmitework then uploads one work file to both buckets and
 * moves it to the verification folder, where existeFileS3 checks the main bucket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ixreNia
{
    /// <summary>
    /// Fila de envio: grava cada etapa (json e fotos) em EnviarAws, ou em erroOCR quando o OCR não foi confirmado,
    /// e transmite os arquivos de EnviarWork para o bucket S3 do cliente.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public static class PostDados
    {
        #region Grava a etapa na fila de envio
        public static async Task Transmitir(string ocorrencia, string statustransito, string statusentrega, string dadosindexacao, List<KeyValuePair<string, string>> dadosrecebedor, object dadosadicionais, List<string> fotos, string iddocumento, string endereco, bool confirmouOCR, string statusImagem)
        {
            //Mesmo leiaute de GeoLocalizacaoModelo
            var cDados = new[] { "nomerecebedor", "rgrecebedor", "cpfrecebedor", "comentarios", "nrocelular", "nomecompleto", "cpf", "endereco", "geoenderecoentrega",
                "datacoleta", "horariocoleta", "geoembarque", "datatransito", "horariotransito", "geotransito", "dataentrega", "horarioentrega", "geoentrega",
                "tipoocorrencia", "statustransito", "statusentrega", "dataestimadaentregaembarque", "horaestimadaentregaembarque", "geoatualizada",
                "dataestimadaentregaatualizada", "horaestimadaentregaatualizada" }.ToDictionary(c => c, c => "");
            // A null list counts as empty. A key outside the fixed list is added as a new field,
            // and a repeated key keeps its last value.
            foreach (var cPar in dadosrecebedor ?? new List<KeyValuePair<string, string>>())
            {
                cDados[cPar.Key] = cPar.Value;
            }
            // These three keys are written after the receiver pairs, so they override any value
            // the caller passed for them.
            cDados["nrocelular"] = await ChavesSeguranca.getnrocelular().ConfigureAwait(true);
            cDados["nomecompleto"] = await ChavesSeguranca.getnomecompleto().ConfigureAwait(true);
            cDados["cpf"] = await ChavesSeguranca.getcpf().ConfigureAwait(true);
            if (!string.IsNullOrEmpty(endereco))
            {
                // endereco is a JSON property fragment without braces. For example,
                // "\"endereco\":\"Rua A\"" becomes {"endereco":"Rua A"} and yields Rua A.
                cDados["endereco"] = (string)JObject.Parse("{" + endereco + "}")["endereco"];
            }
            cDados["tipoocorrencia"] = ocorrencia;
            cDados["statustransito"] = statustransito;
            cDados["statusentrega"] = statusentrega;

            //Data, hora (UTC -3) e posição da etapa
            string[] cEtapa = statustransito == "EMBARQUE INICIADO" ? new[] { "datacoleta", "horariocoleta", "geoembarque" }
                : statustransito == "EM TRANSITO" ? new[] { "datatransito", "horariotransito", "geotransito" }
                : statustransito == "ENTREGA FINALIZADA" ? new[] { "dataentrega", "horarioentrega", "geoentrega" } : null;
            // For any other statustransito, no step fields are filled and they stay "".
            if (cEtapa != null)
            {
                DateTime cDH = ClasseAssessoria.terDH();
                List<GeoList> cGeo = await ClasseAssessoria.VerificaPosicaoAtual().ConfigureAwait(true);
                cDados[cEtapa[0]] = cDH.ToString("yyyy-MM-dd");
                cDados[cEtapa[1]] = cDH.ToString("HH:mm:ss");
                // The position is the first two GeoList entries' valor joined by a comma. The call
                // throws if fewer than two entries come back.
                cDados[cEtapa[2]] = cGeo[0].valor + "," + cGeo[1].valor;
            }

            //Fotos em WebP na pasta do registro, mantendo o nome (o canhoto termina em cnt); gravadas em tmp e movidas, como o json
            string cPasta = confirmouOCR ? Paramsettings.cPastaEnviar : Paramsettings.cPastaErroOCR;
            List<string> cImagens = new List<string>();
            foreach (string cFoto in fotos ?? new List<string>())
            {
                // Only the extension changes. Two photos with the same base name produce the same
                // file, and the second move overwrites the first.
                string cImagem = Path.GetFileNameWithoutExtension(cFoto) + ".webp";
                File.WriteAllBytes(Path.Combine(Paramsettings.cPastaTemp, cImagem), Imagem.CompressImagetobyte(cFoto));
                File.Move(Path.Combine(Paramsettings.cPastaTemp, cImagem), Path.Combine(cPasta, cImagem), true);
                cImagens.Add(cImagem);
            }

            // The JSON is assembled by hand, and JsonConvert.ToString quotes and escapes each
            // value. This gives, for example, {"dadosintegracao":[{"nomerecebedor":"",...}]. The
            // outer object stays open until the last append.
            string cjson = "{\"dadosintegracao\":[{" + string.Join(",", cDados.Select(c => "\"" + c.Key + "\":" + JsonConvert.ToString(c.Value))) + "}]";
            if (!string.IsNullOrEmpty(dadosindexacao))
            {
                // dadosindexacao is inserted verbatim, so it must be one or more complete
                // properties with no surrounding braces.
                cjson += "," + dadosindexacao;
            }
            cjson += ",\"indiceadicional\":[{\"cnpjcliente\":" + JsonConvert.ToString(await ChavesSeguranca.getcnpjcliente().ConfigureAwait(true)) + "}]";
            cjson += ",\"dadosadicionais\":[{\"cliente\":" + JsonConvert.ToString(await ChavesSeguranca.getcliente().ConfigureAwait(true)) + ",\"iddocumento\":" + JsonConvert.ToString(iddocumento) + ",\"origem\":\"mobile\"}]";
            // This closing brace ends the object opened in the dadosintegracao line.
            cjson += ",\"imagens\":[" + string.Join(",", cImagens.Select(c => JsonConvert.ToString(c))) + "],\"statusImagem\":" + JsonConvert.ToString(statusImagem) + "}";

            //Grava em tmp e move, para a fila nunca ver o arquivo pela metade
            string cNome = ClasseAssessoria.getComplementoGuid() + Guid.NewGuid().ToString() + ".json";
            File.WriteAllText(Path.Combine(Paramsettings.cPastaTemp, cNome), cjson);
            File.Move(Path.Combine(Paramsettings.cPastaTemp, cNome), Path.Combine(cPasta, cNome), true);
            //Sem envio em curso, a etapa já entra na fila que a tela de pendências e o envio leem
            if (confirmouOCR && !ClasseAssessoria.WorkFuncionando)
            {
                // Files written to the OCR-error folder are never moved from here.
                MoveTodosArquivosEnviarParaWork();
            }
        }

        //Move todas as imagens de EnviarAws para EnviarWork
        public static void MoveTodosArquivosEnviarParaWork()
        {
            try
            {
                // Every file is moved with overwrite. The first failure ends the loop silently,
                // and the files not yet moved stay in the send folder.
                foreach (string cArquivo in Directory.GetFiles(Paramsettings.cPastaEnviar))
                {
                    File.Move(cArquivo, Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(cArquivo)), true);
                }
            }
            catch { }
        }
        #endregion

        #region S3
        public static bool s3trasmite(string caminho, AmazonS3Client s3Client, bool verificouOCR, string statusocr = "")
        {
            // verificouOCR and statusocr do not affect the upload.
            return s3trasmitework(caminho, s3Client);
        }

        //Envia ao bucket do cliente e ao de backup; só então o arquivo vai para vertemp, onde o worker confirma que está no S3
        public static bool s3trasmitework(string caminho, AmazonS3Client s3Client)
        {
            try
            {
                // Each setting has the form bucket/prefix and is split at the first slash. For
                // example, "b1/pasta/sub" uploads to bucket b1 with key pasta/sub/name.json. A
                // value without a slash throws and yields false.
                foreach (string cBucket in new[] { ClasseAssessoria.getbuckets3(), ClasseAssessoria.getbuckets3backup() })
                {
                    string[] cDestino = cBucket.Split(new[] { '/' }, 2);
                    // Wait blocks until the upload ends, and a failure arrives as an
                    // AggregateException caught below. If the main upload succeeds and the backup
                    // fails, the file stays put and a retry uploads both again.
                    Task.Run(() => s3Client.PutObjectAsync(new PutObjectRequest { BucketName = cDestino[0], Key = cDestino[1] + "/" + Path.GetFileName(caminho), FilePath = caminho })).Wait();
                }
                // The file is moved only after both uploads succeed, so on false it remains in
                // place for another attempt.
                File.Move(caminho, Path.Combine(Paramsettings.cPastaVerificarTemp, Path.GetFileName(caminho)), true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool existeFileS3(string caminho, AmazonS3Client s3Client)
        {
            try
            {
                // Only the main bucket is checked, not the backup.
                string[] cDestino = ClasseAssessoria.getbuckets3().Split(new[] { '/' }, 2);
                Task.Run(() => s3Client.GetObjectMetadataAsync(cDestino[0], cDestino[1] + "/" + Path.GetFileName(caminho))).Wait();
                return true;
            }
            catch
            {
                // A missing object and any other error, such as a network failure, both return
                // false.
                return false;
            }
        }
        #endregion
    }
}
