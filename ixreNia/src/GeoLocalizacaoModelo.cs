/*
 * Builds a JSON document that combines delivery geolocation, the device user's stored identity and
 * document routing data, and saves it as a uniquely named .geo file. Values come from the caller,
 * fixed strings and ChavesSeguranca getters. They are joined by string concatenation into four
 * sections: dadosintegracao, any extra members supplied by the caller, indiceadicional and
 * dadosadicionais. The file is written in Paramsettings.cPastaTemp and only then moved into
 * Paramsettings.cPastaAssess. The method returns true whenever it finishes; I/O exceptions from
 * the write or move reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;

namespace ixreNia
{
    public static class GeoLocalizacaoModelo
    {
        //cria o json com as informações de geolocalizacao e envio de mail, para o sistema de retorno após a assinatura do cliente
        public static async System.Threading.Tasks.Task<bool> CriaArquivoModGeo(string cGeoEnderecoEntrega, string cdadosjson, string idDocumento)
        {
            string cGeoatualizada = "GEO_UPDATE_TOKEN_PLACEHOLDER";
            // The 26 keys are written in this exact order. Most are empty strings; only the device
            // identity, the delivery geolocation and geoatualizada carry values.
            var cDados = new List<KeyValuePair<string, string>>();
            cDados.Add(new KeyValuePair<string, string>("nomerecebedor", ""));
            cDados.Add(new KeyValuePair<string, string>("rgrecebedor", ""));
            cDados.Add(new KeyValuePair<string, string>("cpfrecebedor", ""));
            cDados.Add(new KeyValuePair<string, string>("comentarios", ""));
            cDados.Add(new KeyValuePair<string, string>("nrocelular", await ChavesSeguranca.getnrocelular().ConfigureAwait(true)));
            cDados.Add(new KeyValuePair<string, string>("nomecompleto", await ChavesSeguranca.getnomecompleto().ConfigureAwait(true)));
            cDados.Add(new KeyValuePair<string, string>("cpf", await ChavesSeguranca.getcpf().ConfigureAwait(true)));
            cDados.Add(new KeyValuePair<string, string>("endereco", ""));
            cDados.Add(new KeyValuePair<string, string>("geoenderecoentrega", cGeoEnderecoEntrega));
            cDados.Add(new KeyValuePair<string, string>("datacoleta", ""));
            cDados.Add(new KeyValuePair<string, string>("horariocoleta", ""));
            cDados.Add(new KeyValuePair<string, string>("geoembarque", ""));
            cDados.Add(new KeyValuePair<string, string>("datatransito", ""));
            cDados.Add(new KeyValuePair<string, string>("horariotransito", ""));
            cDados.Add(new KeyValuePair<string, string>("geotransito", ""));
            cDados.Add(new KeyValuePair<string, string>("dataentrega", ""));
            cDados.Add(new KeyValuePair<string, string>("horarioentrega", ""));
            cDados.Add(new KeyValuePair<string, string>("geoentrega", ""));
            cDados.Add(new KeyValuePair<string, string>("tipoocorrencia", ""));
            cDados.Add(new KeyValuePair<string, string>("statustransito", ""));
            cDados.Add(new KeyValuePair<string, string>("statusentrega", ""));
            cDados.Add(new KeyValuePair<string, string>("dataestimadaentregaembarque", ""));
            cDados.Add(new KeyValuePair<string, string>("horaestimadaentregaembarque", ""));
            // geoatualizada always receives this fixed constant rather than any caller input.
            cDados.Add(new KeyValuePair<string, string>("geoatualizada", cGeoatualizada));
            cDados.Add(new KeyValuePair<string, string>("dataestimadaentregaatualizada", ""));
            cDados.Add(new KeyValuePair<string, string>("horaestimadaentregaatualizada", ""));

            //gera objeto json
            string jsonexportacao = string.Empty;
            // The first pair is written without a leading comma and each later pair with one.
            // JsonConvert.ToString quotes and escapes each value, and a null becomes "". For
            // example, cpf = 123 gives "cpf":"123".
            for (int nd = 0; nd < cDados.Count; nd++)
            {
                if (jsonexportacao.Length == 0)
                {
                    jsonexportacao = "\"" + cDados[nd].Key + "\":" + JsonConvert.ToString(cDados[nd].Value ?? "");
                }
                else
                {
                    jsonexportacao = jsonexportacao + ",\"" + cDados[nd].Key + "\":" + JsonConvert.ToString(cDados[nd].Value ?? "");
                }
            }
            // The fragment has no structural brackets of its own yet, so only bracket or brace
            // characters inside values are removed, and only when extra data is supplied.
            if (cdadosjson != null && cdadosjson.Length > 0)
            {
                jsonexportacao = jsonexportacao.Replace("]", "");
                jsonexportacao = jsonexportacao.Replace("[", "");
                jsonexportacao = jsonexportacao.Replace("{", "");
                jsonexportacao = jsonexportacao.Replace("}", "");
            }
            jsonexportacao = "\"dadosintegracao\":[{" + jsonexportacao + "}]";
            if (cdadosjson != null && cdadosjson.Length > 0)
            {
                // cdadosjson is spliced in raw. It must be one or more complete "key":value
                // members with no outer braces, or the final document will not parse.
                jsonexportacao = jsonexportacao + "," + cdadosjson;
            }

            string ccnpjcliente = await ChavesSeguranca.getcnpjcliente().ConfigureAwait(true);
            // The CNPJ is concatenated without JsonConvert escaping, so the value must not contain
            // quotes or backslashes.
            string cdadosexport = "\"cnpjcliente\":\"" + ccnpjcliente + "\"";
            jsonexportacao = jsonexportacao + ",\"indiceadicional\":[{" + cdadosexport + "}]";

            //inclui no arquivo json a tag dos dados de envio de email do sistema
            var cDadosAdicionais = new List<KeyValuePair<string, string>>();
            cDadosAdicionais.Add(new KeyValuePair<string, string>("cliente", await ChavesSeguranca.getcliente().ConfigureAwait(true)));
            cDadosAdicionais.Add(new KeyValuePair<string, string>("iddocumento", idDocumento));
            cDadosAdicionais.Add(new KeyValuePair<string, string>("origem", "mobile"));
            string cjsonadicional = string.Empty;
            for (int nd = 0; nd < cDadosAdicionais.Count; nd++)
            {
                if (cjsonadicional.Length == 0)
                {
                    cjsonadicional = "\"" + cDadosAdicionais[nd].Key + "\":" + JsonConvert.ToString(cDadosAdicionais[nd].Value ?? "");
                }
                else
                {
                    cjsonadicional = cjsonadicional + ",\"" + cDadosAdicionais[nd].Key + "\":" + JsonConvert.ToString(cDadosAdicionais[nd].Value ?? "");
                }
            }
            jsonexportacao = jsonexportacao + ",\"dadosadicionais\":[{" + cjsonadicional + "}]";
            // The result has the shape
            // {"dadosintegracao":[{...}],<cdadosjson>,"indiceadicional":[{"cnpjcliente":"..."}],"dadosadicionais":[{"cliente":...,"iddocumento":...,"origem":"mobile"}]}.
            jsonexportacao = "{" + jsonexportacao + "}";

            //cria o arquivo .geo
            string cfileName = idDocumento + "_" + ClasseAssessoria.getComplementoGuid() + System.Guid.NewGuid().ToString() + ".geo";
            string cnewFile1 = Path.Combine(Paramsettings.cPastaTemp, cfileName);
            // Any delete failure is swallowed. WriteAllText overwrites anyway, so this call only
            // clears a leftover file.
            try { System.IO.File.Delete(cnewFile1); } catch { }
            // The file is written completely in the temp folder, so it is never written piecemeal
            // inside cPastaAssess.
            System.IO.File.WriteAllText(cnewFile1, jsonexportacao);
            string cnewFile = Path.Combine(Paramsettings.cPastaAssess, cfileName);
            // File.Move throws when the destination exists, so an existing file is deleted first;
            // failures of that delete are ignored.
            try { System.IO.File.Delete(cnewFile); } catch { }
            System.IO.File.Move(cnewFile1, cnewFile);

            return true;
        }
    }
}
