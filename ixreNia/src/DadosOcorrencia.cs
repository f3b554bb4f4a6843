/*
 * Row shape of the DadosOcorrencia SQLite table: document id, item text and numeric type.
 */
using SQLite;

namespace ixreNia
{
    [Table("DadosOcorrencia")]
    public class DadosOcorrencia
    {
        public string iddocumento { get; set; }
        public string item { get; set; }  
        public int tipo { get; set; }
    }
}
