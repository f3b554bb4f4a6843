/*
 * Maps one row of the SQLite table DadosDocumentos through sqlite-net, with each public property
 * stored as a column of the same name.
 */
using SQLite;

namespace ixreNia
{
    /// <summary>
    /// The attribute sets the table name, so SQL written against this class must say
    /// DadosDocumentos rather than DadosColeta.
    /// </summary>
    [Table("DadosDocumentos")]
    public class DadosColeta
    {
        public string cNomeDocumento { get; set; }
        public int cIdDocumento { get; set; }
        public string cIdComposto { get; set; }
        public bool cComposite { get; set; }
        public string cfilerequired { get; set; }
        public int cIdPasta { get; set; }
        public int cOrdem { get; set; }
        public bool cLista { get; set; }
        public bool suporte { get; set; }
        public int scan { get; set; }
        public bool telaentrega { get; set; }
        public string quebracode { get; set; }
        public string filtro { get; set; }
        public bool whatsapp { get; set; }
        public string nrowhatsapp { get; set; }
        public int tipoendereco { get; set; }
        public string jsonAdicional { get; set; }
    }
}
