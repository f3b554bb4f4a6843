/*
 * Holds two fixed server base addresses and a set of working-folder paths, each built by appending
 * a subfolder name to the user's Documents folder. The paths are computed once, when the class is
 * first used.
 */
using System;
namespace ixreNia
{
    public static class Paramsettings
    {
        public const string DominioMobile = "https://mobile.capture-service.example";
        public const string DominioOCR = "https://chatbot.capture-service.example/public/canhoto";

        /// <summary>
        /// Base for every folder path below, so all of them move together if this changes.
        /// </summary>
        public static readonly string cPastaBanco = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Appends with a literal forward slash rather than Path.Combine.
        /// </summary>
        public static readonly string cPastaEnviarWork = cPastaBanco + "/enviarWork";

        public static readonly string cPastaEnviar = cPastaBanco + "/enviar";

        public static readonly string cPastaEnviados = cPastaBanco + "/enviados";

        public static readonly string cPastaErroOCR = cPastaBanco + "/erroOCR";

        public static readonly string cPastaAssess = cPastaBanco + "/assess";

        public static readonly string cPastaTemp = cPastaBanco + "/tmp";

        public static readonly string cPastaLog = cPastaBanco + "/log";

        public static readonly string cPastaAtualizacao = cPastaBanco + "/atualizacao";

        public static readonly string cPastaOCRPendente = cPastaBanco + "/ocrpendente";

        public static readonly string cPastaOCRTemp = cPastaBanco + "/ocrtemp";

        public static readonly string cPastaVerificarTemp = cPastaBanco + "/vertemp"; 
    }
}
