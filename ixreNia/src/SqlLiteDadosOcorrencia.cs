/*
 * Stores and reads occurrence entries in the SQLite file jalroto.db under
 * Paramsettings.cPastaBanco. Each method opens its own connection to that file, and no connection
 * is shared between calls. Entries come either from a JSON result parsed by InserirDadosOcorrencia
 * or from the fixed default list in CriaDadosOcorrenciaPadrao, which creates the table first when
 * it is absent. Reads return all rows or filter by document id and tipo. Most failures are
 * swallowed and reported as false or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;

namespace ixreNia
{
    [Preserve(AllMembers = true)]
    public static class SqlLiteDadosOcorrencia
    {
        /// <summary>
        /// Creates the table and a non-unique index on iddocumento, the column that the delete and
        /// the per-document lookup filter on. Returns true whenever no exception is thrown.
        /// </summary>
        public static bool CriaTabelaDadosOcorrencia()
        {
            var _conn = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), storeDateTimeAsTicks: true);
            _conn.CreateTable<DadosOcorrencia>();
            _conn.CreateIndex("DadosOcorrencia", "iddocumento", false);
            _conn.Close();
            _conn.Dispose();
            return true;
        }
        public static bool LimpaDadosOcorrencia(string idDocumento)
        {
            var _conn = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), storeDateTimeAsTicks: true);
            try
            {
                // Deletes every entry for one document. A null id becomes "", so only rows with an
                // empty iddocumento are removed. Errors from the delete are swallowed, and the
                // method returns true either way.
                _conn.Execute("delete from DadosOcorrencia where iddocumento = ?", idDocumento ?? "");
            }
            catch (Exception e)
            {

            }   
            _conn.Close();
            _conn.Dispose();
            return true;
        }

        /// <summary>
        /// Expects JSON with an optional Status.Retorno and a Resultado array whose elements carry
        /// iddocumento, item and tipo. Each element becomes one row.
        /// </summary>
        public static bool InserirDadosOcorrencia(string cResultado)
        {
            try
            {
                DadosOcorrencia _DadosOcorrencia = new DadosOcorrencia();

                dynamic _Resultado = JsonConvert.DeserializeObject<dynamic>(cResultado);
                try
                {
                    // A missing Status or Retorno throws on dynamic access, and the empty catch
                    // ignores it, so the insert goes ahead. Only the literal string "false" stops
                    // it here.
                    if (_Resultado.Status.Retorno == "false")
                        return false;
                }
                catch { }
                using var _conn = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), storeDateTimeAsTicks: true);
                // One DadosOcorrencia instance is refilled and inserted for each element. There is
                // no transaction, so rows inserted before a failing element stay in the table, and
                // the method then returns false.
                for (int i = 0; i < _Resultado.Resultado.Count; i++)
                {
                    _DadosOcorrencia.iddocumento= (string)_Resultado.Resultado[i].iddocumento;
                    _DadosOcorrencia.item= (string)_Resultado.Resultado[i].item;
                    _DadosOcorrencia.tipo = (int)_Resultado.Resultado[i].tipo;
                    _conn.Insert(_DadosOcorrencia);
                }
                _conn.Close();
                _conn.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns every row regardless of document or tipo, or null if the query fails. An empty
        /// table yields an empty list.
        /// </summary>
        public static List<DadosOcorrencia> GetAllOcorrencia()
        {
            try
            {
                using var _conn = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), storeDateTimeAsTicks: true);
                List<DadosOcorrencia> Lista = _conn.Query<DadosOcorrencia>("select * from DadosOcorrencia").ToList(); 
                _conn.Close();
                _conn.Dispose();
                return Lista;
            }
            catch (Exception e)
            {
                return null;
            }

        }

        public static List<DadosOcorrencia> GetDadosOcorrencia(string idDocumento,int ctipo)
        {
            try
            {
                using var _conn = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), storeDateTimeAsTicks: true);
                // Sorting by item text follows code order because each default item starts with a
                // two-digit code; for example, "02 - ..." sorts before "19 - ...". A null id is
                // matched as "". An empty list means no match, and null means the query failed.
                List<DadosOcorrencia> Lista = _conn.Query<DadosOcorrencia>("select * from DadosOcorrencia where iddocumento = ? and tipo = ? order by item ", idDocumento ?? "", ctipo).ToList();
                _conn.Close();
                _conn.Dispose();
                return Lista;
            }
            catch (Exception e)
            {
                return null;
            }

        }
        /// <summary>
        /// Seeds defaults only when the DadosOcorrencia table is missing. If the table exists, it
        /// returns true without inserting, so seeding happens once per database and uses the
        /// iddocumento from that first call. A fresh seed writes 14 rows: 12 of tipo 2, one of tipo
        /// 1 and one of tipo 3.
        /// </summary>
        public static bool CriaDadosOcorrenciaPadrao(string iddocumento)
        {
            if (IsDbExists() == true)
                return true;
            CriaTabelaDadosOcorrencia();
            try
            {
                List<string> lDevolucao = new List<string>()
                //Tipo 2
                {
                    "02 - RECUSADO POR ESTAR FORA DA DATA PROGRAMADA",
                    "03 - RECUSA POR FALTA DE PEDIDO DE COMPRA",
                    "04 - RECUSA POR PEDIDO DE COMPRA CANCELADO",
                    "05 - FALTA DE ESPACO FISICO DEPOSITO DESTINATARIO",
                    "08 - PRECO MERCADORIA EM DESACORDO COM O PEDIDO COMPRA",
                    "09 - MERCADORIA EM DESACORDO COM O PEDIDO COMPRA",
                    "19 - REENTREGA SOLICITADA PELO CLIENTE",
                    "21 - ESTABELECIMENTO FECHADO",
                    "25 - MERCADORIA DEVOLVIDA AO CLIENTE DE ORIGEM",
                    "57 - ENTREGA PARCIAL DE MERCADORIA",
                    "74 - FUNCIONARIO NAO AUTORIZADO A RECEBER MERCADORIA",
                    "90 - MERCADORIA RECEBIDA PELA TRANSPORTADORA 1 TRECHO"
                };


                DadosOcorrencia _DadosOcorrencia = new DadosOcorrencia();
                var _conn = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), storeDateTimeAsTicks: true);

                for (int i = 0; i < lDevolucao.Count; i++)
                {
                    _DadosOcorrencia.iddocumento = iddocumento;
                    _DadosOcorrencia.item = lDevolucao[i];
                    _DadosOcorrencia.tipo = 2;
                    _conn.Insert(_DadosOcorrencia);
                }

                _DadosOcorrencia.iddocumento = iddocumento;
                _DadosOcorrencia.item = "01 - ENTREGA REALIZADA NORMALMENTE";
                _DadosOcorrencia.tipo = 1;
                _conn.Insert(_DadosOcorrencia);

                _DadosOcorrencia.iddocumento = iddocumento;
                _DadosOcorrencia.item = "80 - COLETA ENTREGA DEVOLVIDA";
                _DadosOcorrencia.tipo = 3;
                _conn.Insert(_DadosOcorrencia);

                _conn.Close();
                _conn.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// GetTableInfo lists the table's columns, so zero columns means the table does not exist.
        /// Any exception also counts as absent, which lets CriaDadosOcorrenciaPadrao go on to
        /// create the table.
        /// </summary>
        private static bool IsDbExists()
        {
            try
            {
                var _conn = new SQLiteConnection(System.IO.Path.Combine(Paramsettings.cPastaBanco, "jalroto.db"), storeDateTimeAsTicks: true);
                var tableInfos = _conn.GetTableInfo("DadosOcorrencia");
                if (tableInfos.Count == 0)
                {
                    _conn.Dispose();
                    _conn.Close();
                    return false;
                }

                _conn.Dispose();
                _conn.Close();
                return true;
            }
            catch { return false; }
            

        }


    }
}
