/*
 * Resets the app's local storage and creates the folder layout the rest of the code writes into.
 * CriaBancoePastas does the full reset. It calls ChavesSeguranca.removeTodasChaves, deletes the
 * database file and several working folders, then calls CriaPastas and the four table creators in
 * that order, and reports success as a bool. CriaPastas only creates folders that are missing, so
 * it can also be called on its own to make sure the layout exists without losing any data.
 */
using static Xamarin.Essentials.Permissions;
using Xamarin.Essentials;
using SQLite;
using System.IO;
namespace ixreNia
{
    public static class Ambiente
    {
        /// <summary>
        /// Returns false if any step throws. Nothing is rolled back, so a failure partway through
        /// leaves some folders deleted and the tables possibly not created.
        /// </summary>
        public static bool CriaBancoePastas()
        {
            //Criar banco de dados e pastas coletaescaneless e enviados para OCR
            try
            {
                ChavesSeguranca.removeTodasChaves();
                // Only the database file is removed, not its folder. CriaPastas creates that
                // folder again only if it is absent.
                if (File.Exists(Path.Combine(Paramsettings.cPastaBanco, "easydoc.db")))
                {
                    File.Delete(Path.Combine(Paramsettings.cPastaBanco, "easydoc.db"));
                }
                // Each delete is recursive (true), so every file and subfolder goes with it. The
                // Exists check avoids a DirectoryNotFoundException on a first run.
                if (Directory.Exists(Paramsettings.cPastaEnviarWork))
                {
                    Directory.Delete(Paramsettings.cPastaEnviarWork, true);
                }
                if (Directory.Exists(Paramsettings.cPastaEnviar))
                {
                    Directory.Delete(Paramsettings.cPastaEnviar, true);
                }
                if (Directory.Exists(Paramsettings.cPastaEnviados))
                {
                    Directory.Delete(Paramsettings.cPastaEnviados, true);
                }
                if (Directory.Exists(Paramsettings.cPastaErroOCR))
                {
                    Directory.Delete(Paramsettings.cPastaErroOCR, true);
                }
                if (Directory.Exists(Paramsettings.cPastaAssess))
                {
                    Directory.Delete(Paramsettings.cPastaAssess, true);
                }
                if (Directory.Exists(Paramsettings.cPastaTemp))
                {
                    Directory.Delete(Paramsettings.cPastaTemp, true);
                }
                if (Directory.Exists(Paramsettings.cPastaLog))
                {
                    Directory.Delete(Paramsettings.cPastaLog, true);
                }

                // The folders, including the database folder, are recreated before the table
                // creators run, which happens after the old database file was deleted above.
                CriaPastas();
                SqlLiteDadosColeta.CriaTabelaDadosDocumentos();
                SqlLiteDadosMetadados.CriaTabelaDadosMetadados();
                SqlLiteDadosColetaEntrega.CriaTabelaDadosColetaEntrega();
                SqlLiteDadosOcorrencia.CriaTabelaDadosOcorrencia();
            }
            catch
            {
                return false;
            }
            return true;
        }
        #region metodos de coleta
        /// <summary>
        /// The OCRPendente, Atualizacao, OCRTemp and VerificarTemp folders are created here but are
        /// not deleted by CriaBancoePastas, so their contents survive a reset.
        /// </summary>
        public static void CriaPastas()
        {
            if (!Directory.Exists(Paramsettings.cPastaBanco))
            {
                // Directory.CreateDirectory also creates any missing parent folders, so the order
                // of these checks does not matter for nested paths.
                Directory.CreateDirectory(Paramsettings.cPastaBanco);
            }
            if (!Directory.Exists(Paramsettings.cPastaEnviarWork))
            {
                Directory.CreateDirectory(Paramsettings.cPastaEnviarWork);
            }
            if (!Directory.Exists(Paramsettings.cPastaEnviar))
            {
                Directory.CreateDirectory(Paramsettings.cPastaEnviar);
            }
            if (!Directory.Exists(Paramsettings.cPastaEnviados))
            {
                Directory.CreateDirectory(Paramsettings.cPastaEnviados);
            }
            if (!Directory.Exists(Paramsettings.cPastaErroOCR))
            {
                Directory.CreateDirectory(Paramsettings.cPastaErroOCR);
            }
            if (!Directory.Exists(Paramsettings.cPastaOCRPendente))
            {
                Directory.CreateDirectory(Paramsettings.cPastaOCRPendente);
            }
            if (!Directory.Exists(Paramsettings.cPastaAssess))
            {
                Directory.CreateDirectory(Paramsettings.cPastaAssess);
            }
            if (!Directory.Exists(Paramsettings.cPastaTemp))
            {
                Directory.CreateDirectory(Paramsettings.cPastaTemp);
            }
            if (!Directory.Exists(Paramsettings.cPastaLog))
            {
                Directory.CreateDirectory(Paramsettings.cPastaLog);
            }
            if (!Directory.Exists(Paramsettings.cPastaAtualizacao))
            {
                Directory.CreateDirectory(Paramsettings.cPastaAtualizacao);
            }
            if (!Directory.Exists(Paramsettings.cPastaOCRTemp))
            {
                Directory.CreateDirectory(Paramsettings.cPastaOCRTemp);
            }
            if (!Directory.Exists(Paramsettings.cPastaVerificarTemp))
            {
                Directory.CreateDirectory(Paramsettings.cPastaVerificarTemp);
            }
        }
        #endregion
    }
}
