/*
 * Plain row class that sqlite-net maps to the DadosMetadados table, storing each public property
 * as a column of the same name.
 */
using System;
using SQLite;

namespace ixreNia
{
    [TableAttribute ("DadosMetadados")]
    public class DadosMetadados
    {
        public int cIdDocumento { get; set; }

        public string cNomeCampo { get; set; }

        public int tipoCampo { get; set; }

        public string cMascara { get; set; }

        public string cObrigatorio { get; set; }

        public string cConsistencia { get; set; }

        public string cTipo { get; set; }

        public int cOrdem { get; set; }

        public Boolean ceditavel { get; set; }

        public Boolean crepetirvalor { get; set; }

        public string cvalorpadrao { get; set; }

        public string ccombo { get; set; }

        public string jsonAdicional { get; set; }

        /// <summary>
        /// sqlite-net creates instances through this parameterless constructor when it reads rows
        /// back, so removing it would break queries.
        /// </summary>
        public DadosMetadados() { }
    }
}
