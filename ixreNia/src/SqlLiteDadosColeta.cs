/*
 * Keeps a local SQLite copy of the document list sent by the server, all through the same database
 * file in the Paramsettings.cPastaBanco folder. CriaTabelaDadosDocumentos creates the table.
 * InserirDadosDocumentos parses a JSON reply and replaces every stored row with its Resultado
 * items. GetDadosDocumentos and GetDadosDocumentoSelecionado read the rows back, and each returns
 * null on failure.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ixreNia
{
    [Preserve(AllMembers = true)]
    public static class SqlLiteDadosColeta
    {
        public static bool CriaTabelaDadosDocumentos()
        {
            SQLiteConnection localConnection = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), true);
            localConnection.CreateTable<DadosColeta>();
            localConnection.Close();
            localConnection.Dispose();
            return true;
        }

        /// <summary>
        /// Returns false when the reply's Status.Retorno is "false" or when any parsing or database
        /// step throws, and true once every item has been inserted.
        /// </summary>
        public static bool InserirDadosDocumentos(string cResultado)
        {
            try
            {
                // One object is reused for every row, and each pass overwrites its fields before
                // the insert.
                DadosColeta localDadosColeta = new DadosColeta();
                var Jsonresult = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(cResultado);
                try
                {
                    // If the reply has no Status.Retorno, the access throws, the empty catch
                    // swallows it and the load goes ahead.
                    if (Jsonresult.Status.Retorno == "false")
                    {
                        return false;
                    }
                }
                catch
                {

                }

                using SQLiteConnection localConnection = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), true);
                // The table is emptied before loading, so it holds only the latest reply. If an
                // insert fails partway, the rows already written stay.
                localConnection.Execute("delete from DadosDocumentos");
                localConnection.Execute("vacuum");
                var nSeq = 0;
                while (nSeq < Jsonresult.Resultado.Count)
                {
                    var item = Jsonresult.Resultado[nSeq];
                    localDadosColeta.cIdDocumento = item.id;
                    // Marks composite entries by the last digit of idcomposto. For example, 121
                    // gives "► name" and 120 gives the plain name.
                    if (ClasseAssessoria.Right(item.idcomposto.ToString(), 1) != "0")
                    {
                        localDadosColeta.cNomeDocumento = "► " + item.name;
                    }
                    else
                    {
                        localDadosColeta.cNomeDocumento = item.name;
                    }
                    localDadosColeta.cComposite = item.composite;
                    localDadosColeta.cLista = item.listamobile;
                    localDadosColeta.cIdComposto = item.idcomposto;
                    localDadosColeta.cIdPasta = item.subid;
                    localDadosColeta.suporte = item.suporte;
                    localDadosColeta.scan = item.scan;
                    localDadosColeta.telaentrega = item.telaentrega;
                    localDadosColeta.quebracode = item.quebracode;
                    localDadosColeta.filtro = item.filtro;
                    localDadosColeta.whatsapp = item.whatsapp;
                    localDadosColeta.nrowhatsapp = item.nrowhatsapp;
                    localDadosColeta.tipoendereco = item.tipoendereco;
                    localDadosColeta.cfilerequired = item.file_required;
                    // Stores the item's position in the reply so that GetDadosDocumentos can
                    // return rows in server order.
                    localDadosColeta.cOrdem = nSeq;
                    localConnection.Insert(localDadosColeta);
                    nSeq++;
                }
                localConnection.Close();
                localConnection.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static List<DadosColeta> GetDadosDocumentos()
        {
            try
            {

                    SQLiteConnection localConnection = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), true);

                // Sorting by cOrdem gives back the order in which InserirDadosDocumentos saw the
                // items.
                var localDados = localConnection.Query<DadosColeta>("select * from DadosDocumentos order by cOrdem").ToList();
                localConnection.Close();
                localConnection.Dispose();

                return localDados;                
            }
            catch (Exception Ex)
            {
                // Callers get null, not an empty list, when the read fails.
                return null;
            }

        }
        public static List<DadosColeta> GetDadosDocumentoSelecionado(int cDoc)
        {
            try
            {
                SQLiteConnection localConnection = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), true);
                // The id is bound through the ? placeholder, and limit 1 makes the list hold zero
                // or one row.
                var localDados = localConnection.Query<DadosColeta>("select * from DadosDocumentos where cIdDocumento=? limit 1", cDoc).ToList();
                localConnection.Close();
                localConnection.Dispose();

                return localDados;
            }
            catch
            {

            }
            // Reached only when the query or the connection throws.
            return null;
        }
    }
}
