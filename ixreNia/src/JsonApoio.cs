/*
 * Converts between API JSON text, Xamarin.Forms views and hand-built JSON strings.
 * convertJsontoList and GetEndereco both pass the response through GetDados.FixApiResponseString
 * and strip square brackets before reading it. The other two methods build a flat object of string
 * pairs, either from labels or from metadata fields and their masked editors.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using SkiaSharp;
using Syncfusion.XForms.Badge;
using Syncfusion.XForms.DataGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Converters;

using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.MaskedEdit;
using System.Security.Cryptography;

namespace ixreNia
{
    public static class JsonApoio
    {
        /// <summary>
        /// Returns each top-level property value of the cleaned object as a string, in order,
        /// followed by the cleaned JSON itself as the last item. Two properties therefore give
        /// three items.
        /// </summary>
        public static List<string> convertJsontoList(string cjson)
        {
            //remove caracteres especiais
            string cconvertjson = GetDados.FixApiResponseString(cjson).Replace("[", "").Replace("]", "").Trim();

            // When the raw text mentions "ENDEREÇO DE ENTREGA", the object text is rebuilt from
            // what follows its first '{', with the last comma-separated field dropped and a '{'
            // put back in front.
            if (cjson.Contains("ENDEREÇO DE ENTREGA"))
            {
                //remove a func da lista
                var list = cconvertjson.Split('{');
                list = list[1].Split(',');

                for (int i = 0; i < list.Length - 1; i++)
                {
                    if (i == 0)
                    {
                        cconvertjson = list[i];
                    }
                    else
                    {
                        cconvertjson = cconvertjson + "," + list[i];
                    }
                }
                cconvertjson = "{" + cconvertjson;
            }
            var converter = new ExpandoObjectConverter();

            //converte em uma lista para exibir as colunas
            List<string> lresultJson = new List<string>();
            dynamic jsondynamic = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(cconvertjson, converter);

            //adiciona as colunas
            int itens = ((IDictionary<string, object>)jsondynamic).Count;
            for (int i = 0; i < itens; i++)
            {
                var element = ((IDictionary<string, object>)jsondynamic).ElementAt(i);
                lresultJson.Add(Convert.ToString(element.Value));
            }
            lresultJson.Add(cconvertjson);
            return lresultJson;
        }
        /// <summary>
        /// Builds a flat JSON object from the labels in the layout. The first label's "key: value"
        /// text gives the first pair. For every later label, its first line is skipped and each
        /// following line with a colon adds a pair. A child that is not a Label, or whose text
        /// cannot be split, is skipped by the catch.
        /// </summary>
        public static string DocumentoConvertButtonClicktoJson(StackLayout listViewItem)
        {
            string resultado = "";
            for (int i = 0; i < listViewItem.Children.Count; i++)
            {
                try
                {
                    //adiciona propriedades
                    Label lb1 = (Label)listViewItem.Children[i];

                    if (i == 0)
                    {
                        resultado = lb1.Text;
                        var cChaveValor = resultado.Split(new[] { ':' }, 2);
                        resultado = "\"" + cChaveValor[0].Trim() + "\":\"" + cChaveValor[1].Trim() + "\"";
                    }
                    else
                    {
                        // For "Dados\nCor: azul\nSem valor", only "Cor":"azul" is added: the first
                        // line is skipped, and a line without a colon splits into a single part.
                        var col = lb1.Text.Split('\n');

                        for (int y = 1; y < col.Length; y++)
                        {
                            var cChaveValor = col[y].Split(new[] { ':' }, 2);
                            // The value runs from the first colon to the end of the line, so
                            // "a:b:c" adds "a":"b:c".
                            for (int z = 1; z < cChaveValor.Length; z++)
                            {
                                resultado = resultado + ",\"" + cChaveValor[0].Trim() + "\":\"" + cChaveValor[1].Trim() + "\"";
                            }
                        }

                    }
                }
                catch
                {

                }

            }
            resultado = "{" + resultado + "}";
            return resultado;
        }
        public static string ConvertListtoJsonDadosMetadados(List<DadosMetadados> ListacRetorno, SfMaskedEdit[] maskededit)
        {
            List<KeyValuePair<string, string>> lresultJson = new List<KeyValuePair<string, string>>();

            //coloca em uma lista keyvalue para poder converter para Json
            for (int i = 0; i < ListacRetorno.Count; i++)
            {
                // maskededit must have at least as many entries as the list, matched by index; a
                // list field has no editor and is stored empty. Keys and values are not escaped,
                // so a quote in a value breaks the JSON.
                lresultJson.Add(new KeyValuePair<string, string>(ListacRetorno[i].cNomeCampo.Trim(), Convert.ToString(maskededit[i]?.Value).Trim()));
            }

            // The first pair is detected by the string still being just "{", so an empty list
            // yields "{}".
            string jsonString = "{";

            for (int i = 0; i < lresultJson.Count; i++)
            {
                if (jsonString == "{")
                {
                    jsonString = "{\"" + lresultJson[i].Key + "\":\"" + lresultJson[i].Value + "\"";
                }
                else
                {
                    jsonString = jsonString + ",\"" + lresultJson[i].Key + "\":\"" + lresultJson[i].Value + "\"";
                }

            }


            jsonString = jsonString + "}";

            return jsonString;
        }
        /// <summary>
        /// Returns the text after the first '{' with quotes, braces, commas, colons and the
        /// "ENDEREÇO DE ENTREGA" label removed. For example, {"ENDEREÇO DE ENTREGA":"Rua A, 10"}
        /// gives "Rua A 10". Text without a '{' throws.
        /// </summary>
        public static string GetEndereco(string cjson)
        {
            return GetDados.FixApiResponseString(cjson).Replace("[", "").Replace("]", "").Trim().Split('{')[1].Replace("\"", "").Replace("}", "").Replace(",", "").Replace("ENDEREÇO DE ENTREGA", "").Replace(":", "").Trim();
        }
    }
}
