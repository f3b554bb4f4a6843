/*
 * Feeds SqlLiteDadosMetadados and SqlLiteDadosOcorrencia reply strings in the server's shape and
 * reads back what they store. Metadata for document 901 comes back ordered and upper-cased, with
 * masks filled in from the field type, and a second load for the same document replaces the first.
 * Occurrences are filtered by document and type. A reply whose Retorno is false reports failure
 * and stores nothing.
 */
using System.Linq;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The SQLite loaders fed the server's replies ({"Status":{"Retorno":...},"Resultado":[...]}).</summary>
    public class CarregadoresTests
    {
        /// <summary>
        /// repetir_valor and valor_padrao are spliced in as raw JSON, so a string default must be
        /// passed already quoted, as the first test does with "1".
        /// </summary>
        static string Metadado(int cOrdem, string cNome, string cTipo, string cMascara, string cRepetir = "false", string cPadrao = "null") =>
            $"{{\"document_type_id\":901,\"config_order\":{cOrdem},\"name\":\"{cNome}\",\"type\":\"{cTipo}\",\"consistencia\":\"\",\"mask\":\"{cMascara}\"," +
            $"\"required\":\"true\",\"editavel\":true,\"repetir_valor\":{cRepetir},\"valor_padrao\":{cPadrao},\"combo\":null}}";

        [Fact]
        public void MetadadosDoDocumentoSubstituemOsAnteriores()
        {
            SqlLiteDadosMetadados.CriaTabelaDadosMetadados();
            // This reply has no Status object, and the insert still succeeds.
            Assert.True(SqlLiteDadosMetadados.InserirDadosMetadados("{\"Resultado\":[" + Metadado(3, "numero_nota", "Numérico", "999999999", "true", "\"1\"") + ","
                + Metadado(2, "data_emissao", "data", "") + "," + Metadado(1, "cnpj_emitente", "cnpj", "") + "]}", "901"));

            var cCampos = SqlLiteDadosMetadados.GetDadosMetadados(901);
            // Inserted in config_order 3, 2, 1, the fields come back in the order 1, 2, 3.
            Assert.Equal(new[] { "CNPJ_EMITENTE", "DATA_EMISSAO", "NUMERO_NOTA" }, cCampos.Select(c => c.cNomeCampo));
            // The cnpj and data fields get their masks from their type, while the numeric field
            // keeps the mask it was given.
            Assert.Equal(new[] { "00.000.000/0000-00", "00/00/0000", "999999999" }, cCampos.Select(c => c.cMascara));
            Assert.Equal(new[] { "CNPJ", "DATA", "NUMÉRICO" }, cCampos.Select(c => c.cTipo));
            Assert.True(cCampos[2].crepetirvalor);
            Assert.Equal("1", cCampos[2].cvalorpadrao);

            // Loading the same document id again removes the three earlier fields and leaves only
            // CODIGO.
            Assert.True(SqlLiteDadosMetadados.InserirDadosMetadados("{\"Resultado\":[" + Metadado(1, "codigo", "texto", "") + "]}", "901"));
            Assert.Equal("CODIGO", Assert.Single(SqlLiteDadosMetadados.GetDadosMetadados(901)).cNomeCampo);
        }

        [Fact]
        public void OcorrenciasSaoLidasPorDocumentoETipo()
        {
            SqlLiteDadosOcorrencia.CriaTabelaDadosOcorrencia();
            Assert.True(SqlLiteDadosOcorrencia.InserirDadosOcorrencia("{\"Status\":{\"Retorno\":\"true\"},\"Resultado\":["
                + "{\"iddocumento\":\"902\",\"item\":\"05 - AVARIA\",\"tipo\":2},{\"iddocumento\":\"902\",\"item\":\"02 - RECUSADO\",\"tipo\":2},"
                + "{\"iddocumento\":\"902\",\"item\":\"01 - ENTREGA REALIZADA NORMALMENTE\",\"tipo\":1},{\"iddocumento\":\"903\",\"item\":\"04 - FECHADO\",\"tipo\":2}]}"));

            // Document 902's type-2 items, inserted as 05 and then 02, come back sorted by text,
            // and document 903's item is left out.
            Assert.Equal(new[] { "02 - RECUSADO", "05 - AVARIA" }, SqlLiteDadosOcorrencia.GetDadosOcorrencia("902", 2).Select(o => o.item));
            Assert.Equal("01 - ENTREGA REALIZADA NORMALMENTE", Assert.Single(SqlLiteDadosOcorrencia.GetDadosOcorrencia("902", 1)).item);

            Assert.False(SqlLiteDadosOcorrencia.InserirDadosOcorrencia("{\"Status\":{\"Retorno\":\"false\"},\"Resultado\":[{\"iddocumento\":\"902\",\"item\":\"80 - DEVOLVIDA\",\"tipo\":3}]}"));
            // Nothing of type 3 was stored from the refused reply.
            Assert.Empty(SqlLiteDadosOcorrencia.GetDadosOcorrencia("902", 3));
        }
    }
}
