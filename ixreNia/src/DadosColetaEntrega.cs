/*
 * Stores and queries collection records in the DadosColetaEntrega table of easydoc.db, kept in the
 * folder Paramsettings.cPastaBanco. Each helper opens its own SQLiteConnection, runs one statement
 * or query and closes it, so no connection is shared between calls. CriaTabelaDadosColetaEntrega
 * has to have run first; otherwise the other helpers' statements throw, and they return their
 * failure value. Because jsonColeta carries a unique index, its full JSON text serves as the row
 * key for single-row delete and update. Rows move between statusColeta codes and between
 * coletatrasmitida values, and ExcluiRegistrosAntigos purges them by the inclusion date that
 * InserirDadosColeta writes into jsonAdicional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.IO;
using Newtonsoft.Json;

namespace ixreNia
{

    [Table("DadosColetaEntrega")]
    public class DadosColetaEntrega
    {
        /// <summary>
        /// Unique across the table, so the same JSON text cannot be stored twice, and several
        /// helpers find a single row by matching this text exactly.
        /// </summary>
        public string jsonColeta { get; set; }
        public int cIdDocumento { get; set; }
        public int cIdPasta { get; set; }
        public int statusColeta { get; set; } // 0= Nova 1= Recebida 2= Em Re-entrega 3= Entregue 4=Re-entrega solicitada 5=Solicitação de reconsulta 6=Solicitação de Ressincronização 7=OCR Inválido
        /// <summary>
        /// InserirDadosColeta sets 0 on insert, and AlterarColetaTransmitida changes it for a whole
        /// document; GetColetaSemTransmissao selects rows still at 0.
        /// </summary>
        public int coletatrasmitida { get; set; }
        public string jsonEndereco { get; set; }
        /// <summary>
        /// Written as {"datainclusao":"yyyyMMdd"}; ExcluiRegistrosAntigos reads the eight digits at
        /// a fixed offset, so the layout must not change.
        /// </summary>
        public string jsonAdicional { get; set; }
    }

    [Preserve(AllMembers = true)]
    public static class SqlLiteDadosColetaEntrega
    {

        /// <summary>
        /// Has no try block, so a failure throws to the caller; when it returns, the result is
        /// always true. sqlite-net's CreateTable adds missing columns to an existing table instead
        /// of recreating it.
        /// </summary>
        public static bool CriaTabelaDadosColetaEntrega()
        {
            string dbpath = Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
            SQLiteConnection conn = new SQLiteConnection(dbpath);
            conn.CreateTable<DadosColetaEntrega>();
            conn.CreateIndex("DadosColetaEntrega", "jsonColeta", unique: true);
            conn.CreateIndex("DadosColetaEntrega", "coletatrasmitida", unique: false);
            conn.CreateIndex("DadosColetaEntrega", "statusColeta", unique: false);
            conn.CreateIndex("DadosColetaEntrega", "cIdDocumento", unique: false);
            conn.Close();
            conn.Dispose();
            return true;
        }

        /// <summary>
        /// Returns false on any exception, including a duplicate jsonColeta that breaks the unique
        /// index.
        /// </summary>
        public static bool InserirDadosColeta(string cDadosColetados, int cIdDocumento, int cIdPasta, int statusColeta, string cEnderecoColetado = "")
        {
            try
            {
                DadosColetaEntrega fDados = new DadosColetaEntrega();
                var dbpath = Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                // The using declaration disposes the connection at the end of the block as well,
                // so the explicit Close and Dispose below only release it earlier.
                using var conn = new SQLiteConnection(dbpath);
                fDados.coletatrasmitida = 0;
                fDados.jsonColeta = cDadosColetados;
                fDados.cIdDocumento = cIdDocumento;
                fDados.cIdPasta = cIdPasta;
                fDados.statusColeta = statusColeta;
                fDados.jsonEndereco = cEnderecoColetado;

                string dttoday = DateTime.Now.ToString("yyyyMMdd"); // Inserção da data em que foi concluida a coleta da imagem
                fDados.jsonAdicional = "{\"datainclusao\":\"" + dttoday + "\"}";

                conn.Insert(fDados);
                conn.Close();
                conn.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The value 999 for transmitido means no coletatrasmitida filter. For example, (5, 1)
        /// selects statusColeta=1 and cIdDocumento=5, while (5, 1, 0) also requires
        /// coletatrasmitida=0. An empty list means no match, and null means the query failed.
        /// </summary>
        public static List<DadosColetaEntrega> GetDadosColetaEntrega(int cIdDocumento, int statuscoleta, int transmitido = 999)
        {
            try
            {
                string stsql = "";
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                // With -1 the document filter is dropped, so rows from every document with the
                // given status match.
                if (cIdDocumento == -1) // consulta da ficha zerada no subcomposto
                {
                    stsql = "select * from DadosColetaEntrega where statusColeta=" + statuscoleta.ToString();
                    if (transmitido != 999)
                    {
                        stsql = "select * from DadosColetaEntrega where statusColeta=" + statuscoleta.ToString() + " and coletatrasmitida=" + transmitido.ToString();
                    }
                }
                else
                {
                    stsql = "select * from DadosColetaEntrega where statusColeta=" + statuscoleta.ToString() + " and cIdDocumento=" + cIdDocumento.ToString();

                    if (transmitido != 999)
                    {
                        stsql = "select * from DadosColetaEntrega where statusColeta=" + statuscoleta.ToString() + " and coletatrasmitida=" + transmitido.ToString() + " and cIdDocumento=" + cIdDocumento.ToString();
                    }
                }
                var selectedValues = conn.Query<DadosColetaEntrega>(stsql).ToList();
                conn.Close();
                conn.Dispose();
                return selectedValues;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Selects only the cIdDocumento column and counts the rows in memory. It returns the count
        /// as text, "0" when nothing matches, or null on error.
        /// </summary>
        public static string GetContagemColetaEntrega(int cIdDocumento, int statuscoleta)
        {
            try
            {
                string stsql = "";
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                stsql = "select cIdDocumento from DadosColetaEntrega where statusColeta=" + statuscoleta.ToString() + " and cIdDocumento=" + cIdDocumento.ToString();

                var contagem = conn.Query<DadosColetaEntrega>(stsql).ToList().Count;
                string cretorno = contagem.ToString();
                conn.Close();
                conn.Dispose();
                return cretorno;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the rows of one document that still have coletatrasmitida at 0, the value every
        /// insert starts with.
        /// </summary>
        public static List<DadosColetaEntrega> GetColetaSemTransmissao(int cIdDocumento)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                var selectedValues = conn.Query<DadosColetaEntrega>("select * from DadosColetaEntrega where coletatrasmitida=0 and cIdDocumento=" + cIdDocumento.ToString()).ToList();
                conn.Close();
                conn.Dispose();
                return selectedValues;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stamps undated rows, deletes rows older than two months and empties the folder
        /// Paramsettings.cPastaAssess. The database work is finished before the folder cleanup, so
        /// a failure while deleting files still returns false after the purge.
        /// </summary>
        public static bool ExcluiRegistrosAntigos()
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                // Inclusao de registros que não tem jsonADICIONAL preenchida com a data atual
                string dttoday = DateTime.Now.ToString("yyyyMMdd"); // Inserção da data em que foi concluida a coleta da imagem
                string cjsonadicional = "{\"datainclusao\":\"" + dttoday + "\"}";
                // Without this backfill, rows with an empty jsonAdicional would give 0 in the cast
                // below and be deleted at once; stamped with today, they only age out two months
                // from now.
                conn.Query<DadosColetaEntrega>("UPDATE DadosColetaEntrega set jsonAdicional ='" + cjsonadicional + "' where jsonAdicional is null or trim(jsonAdicional) = ''");
                DateTime dataLimite = DateTime.Today.AddMonths(-2);
                int finDATA = Convert.ToInt32(dataLimite.ToString("yyyyMMdd"));
                // In {"datainclusao":"yyyyMMdd"} the opening brace, the quoted 12-letter key, the
                // colon and the next quote fill positions 1 to 17, so substr(…,18,8) returns
                // exactly the date digits. Cast to an integer, they compare in date order with
                // finDATA. A value in another layout casts to 0 in SQLite, falls below the limit
                // and is deleted.
                conn.Execute("delete from DadosColetaEntrega where cast(substr(jsonAdicional, 18, 8) as integer) <" + (finDATA).ToString());
                // VACUUM rebuilds the database file, so space freed by the delete is returned to
                // the device.
                conn.Execute("vacuum");
                conn.Close();
                conn.Dispose();

                // Limpeza da pasta de assessoria, para não ocupar memoria no aparelho
                string[] filesenha = Directory.GetFiles(Paramsettings.cPastaAssess);
                foreach (string fileSP in filesenha)
                {
                    File.Delete(fileSP);
                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the address of the first row with statusColeta 1 for the document. When no row
        /// matches, indexing the empty result throws, and the method returns "INDISPONIVEL"
        /// instead.
        /// </summary>
        public static string GetEnderecoemTransito(int cdoc)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                var selectedValues = conn.Query<DadosColetaEntrega>("select jsonEndereco from DadosColetaEntrega where statusColeta = 1  and cIdDocumento=" + cdoc.ToString() + " limit 1");
                conn.Close();
                return selectedValues[0].jsonEndereco;
            }
            catch (Exception)
            {
                return "INDISPONIVEL";
            }
        }

        /// <summary>
        /// The match is on the exact jsonColeta text, so at most one row is removed; a null
        /// argument is matched as an empty string.
        /// </summary>
        public static bool ExcluiRegistroColeta(string jsonregistro)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                conn.Execute("delete from DadosColetaEntrega where jsonColeta= ?", jsonregistro ?? "");
                conn.Execute("vacuum");
                conn.Close();
                conn.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces a row's jsonColeta text in place. If the new text already belongs to another
        /// row, the unique index rejects the update, and the method returns false.
        /// </summary>
        public static bool AlterarRegistroColeta(string jsonregistro, string jsonregistroanterior)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                using var conn = new SQLiteConnection(dbpath);
                conn.Query<DadosColetaEntrega>("UPDATE DadosColetaEntrega set jsonColeta = ? where jsonColeta = ?", jsonregistro ?? "", jsonregistroanterior ?? ""); // Alteracao do registro
                conn.Close();
                conn.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the single row by its exact jsonColeta text, as ExcluiRegistroColeta does, and
        /// changes only its status.
        /// </summary>
        public static bool AlterarStatusColeta(string jsonregistro, int statuscoleta)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                conn.Query<DadosColetaEntrega>("UPDATE DadosColetaEntrega set statusColeta =" + statuscoleta.ToString() + " where jsonColeta = ?", jsonregistro ?? ""); // Alteracao do registro
                conn.Close();
                conn.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Because of limit 1 the list holds at most one row, so callers can treat a non-empty
        /// result as "this document still has a row whose status is not 3".
        /// </summary>
        public static List<DadosColetaEntrega> GetColetasNaoEntregues(int cIdDocumento)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                string stsql = "select * from DadosColetaEntrega where statusColeta!=3 and cIdDocumento=" + cIdDocumento.ToString() + " limit 1";
                var selectedValues = conn.Query<DadosColetaEntrega>(stsql).ToList();
                conn.Close();
                conn.Dispose();
                return selectedValues;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Covers every document, unlike the other status queries, which are limited to one
        /// cIdDocumento.
        /// </summary>
        public static List<DadosColetaEntrega> GetRevalidarOCR()
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                string stsql = "select * from DadosColetaEntrega where statusColeta=7";
                var selectedValues = conn.Query<DadosColetaEntrega>(stsql).ToList();
                conn.Close();
                conn.Dispose();
                return selectedValues;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Moves all rows of one document from one status to another in a single UPDATE; rows with
        /// any other status are left untouched.
        /// </summary>
        public static bool AlteraStatusTodasColetas(int cIdDocumento, int statuscoletaAtual, int statuscoletaNovo)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                conn.Query<DadosColetaEntrega>("UPDATE DadosColetaEntrega set statusColeta =" + statuscoletaNovo.ToString() + " where statusColeta =" + statuscoletaAtual.ToString() + " and cIdDocumento = " + cIdDocumento.ToString()); // Alteracao do registro
                conn.Close();
                conn.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool AlterarEnderecoEntrega(int cIdDocumento, string jsonEnderecof)
        {
            try
            {
                // If the normalization throws, for example on a null argument, the original value
                // is kept, and the update below stores null as an empty string.
                jsonEnderecof = ClasseAssessoria.RemoverAcentos(jsonEnderecof).ToUpper().Trim();
            }
            catch
            {

            }
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                // Only rows with statusColeta 1 are changed, the same rows GetEnderecoemTransito
                // reads from.
                conn.Query<DadosColetaEntrega>("UPDATE DadosColetaEntrega set jsonEndereco = ? where statusColeta = 1  and cIdDocumento=" + cIdDocumento.ToString(), jsonEnderecof ?? ""); // Alteracao do registro
                conn.Close();
                conn.Dispose();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The default of 1 marks every row of the document with the new value; passing 0 puts them
        /// back in the GetColetaSemTransmissao result. The != filter skips rows that already hold
        /// the value.
        /// </summary>
        public static bool AlterarColetaTransmitida(int cIdDocumento, int ctransm = 1)
        {
            try
            {
                string dbpath = System.IO.Path.Combine(Paramsettings.cPastaBanco, "easydoc.db");
                var conn = new SQLiteConnection(dbpath);
                conn.Query<DadosColetaEntrega>("UPDATE DadosColetaEntrega set coletatrasmitida =" + ctransm.ToString() + " where coletatrasmitida!=" + ctransm.ToString() + " and cIdDocumento=" + cIdDocumento.ToString()); // Alteracao do registro
                conn.Close();
                conn.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
