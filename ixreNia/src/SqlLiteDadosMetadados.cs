/*
 * Keeps field metadata for document types in the local SQLite file jalroto.db under
 * Paramsettings.cPastaBanco. CriaTabelaDadosMetadados creates the table the other two methods
 * need. InserirDadosMetadados replaces a document's rows from a JSON response, and
 * GetDadosMetadados reads them back sorted by cOrdem. Each method opens its own connection to the
 * file and closes it before returning.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixreNia
{
    [Preserve(AllMembers = true)]
    public static class SqlLiteDadosMetadados
    {
        public static bool CriaTabelaDadosMetadados()
        {

            SQLiteConnection db = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), true);

            // Creates the table from the DadosMetadados mapping only if it does not exist yet, so
            // calling this again keeps the stored rows.
            db.CreateTable<DadosMetadados>();
            db.Close();
            db.Dispose();
            return true;
        }

        public static bool InserirDadosMetadados(string cDados, string cId)
        {
            try
            {
                // One object is reused for every row; each pass overwrites the fields assigned
                // below before Insert writes it.
                DadosMetadados linha = new DadosMetadados();

                // Converte o JSON para variavel JsonObject
                dynamic dynJson = JsonConvert.DeserializeObject(cDados);

                using SQLiteConnection db = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), true);

                // Deleto os dados dos campos do tipo do documento antes de incluir os novos
                db.Execute("DELETE FROM DadosMetadados where cIdDocumento= ?", cId);

                // Aplico comando para diminuir o banco de dados
                db.Execute("vacuum");

                // Expects a Resultado array in the JSON; if it or a member used below is missing,
                // the exception is caught and false is returned, while the earlier delete stays
                // done.
                for (int x = 0; x < dynJson.Resultado.Count; x++)
                {
                    var item = dynJson.Resultado[x];

                    linha.cIdDocumento = item.document_type_id;

                    linha.cObrigatorio = item.required;
                    linha.cMascara = item.mask;
                    linha.cNomeCampo = item.name.ToString().ToUpper();
                    linha.cTipo = item.type.ToString().ToUpper();
                    linha.cOrdem = item.config_order;
                    linha.cConsistencia = item.consistencia;
                    linha.ceditavel = item.editavel;
                    linha.crepetirvalor = item.repetir_valor;
                    linha.cvalorpadrao = item.valor_padrao;
                    linha.ccombo = item.combo;

                    // Types are upper-cased above, so a JSON type of "data" becomes DATA here and
                    // its mask is forced, ignoring any mask sent.
                    if (linha.cTipo == "DATA")
                    {
                        linha.cMascara = "00/00/0000";
                    }

                    if (linha.cTipo == "CNPJ")
                    {
                        linha.cMascara = "00.000.000/0000-00";
                    }



                    db.Insert(linha);
                }

                db.Close();
                db.Dispose();
                return true;
            }
            catch
            {
                // Any failure, from parsing to inserting, ends here; rows already deleted or
                // inserted are not restored.
                return false;
            }

        }

        public static List<DadosMetadados> GetDadosMetadados(int iddoc)
        {

            SQLiteConnection db = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), true);

            // Returns an empty list when the id has no rows.
            List<DadosMetadados> linhas = db.Query<DadosMetadados>("select * from DadosMetadados where cIdDocumento =" + iddoc.ToString() + " order by cOrdem").ToList();

            db.Close();
            db.Dispose();

            return linhas;

        }

        
    }
}
