/*
 * Sets up the app at start. The constructor creates the folders and SQLite tables before any page
 * exists. OnStart checks the connection and loads the eight stored keys into ChavesSeguranca's
 * static fields one after another. It then opens the first page according to whether the access
 * key is empty, and last runs the daily update check and the battery checks.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace ixreNia
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            #region pastas e tabelas
            Ambiente.CriaPastas();
            // Tables are created in the constructor, before OnStart builds pages that read them.
            SqlLiteDadosColeta.CriaTabelaDadosDocumentos();
            SqlLiteDadosMetadados.CriaTabelaDadosMetadados();
            SqlLiteDadosColetaEntrega.CriaTabelaDadosColetaEntrega();
            SqlLiteDadosOcorrencia.CriaTabelaDadosOcorrencia();
            #endregion
        }

        /// <summary>
        /// Loads the stored keys, then opens Login when no access key is stored, else the document
        /// types. The store update check runs once a day (today's .atu marker).
        /// </summary>
        protected override async void OnStart()
        {
            ClasseAssessoria.possuiInternet = ClasseAssessoria.VerificaInternet(1) > 0;

            #region chaves
            ChavesSeguranca.Chchave = await ChavesSeguranca.getchave().ConfigureAwait(true);
            ChavesSeguranca.Chnrocelular = await ChavesSeguranca.getnrocelular().ConfigureAwait(true);
            ChavesSeguranca.Chnomecompleto = await ChavesSeguranca.getnomecompleto().ConfigureAwait(true);
            ChavesSeguranca.Chcpf = await ChavesSeguranca.getcpf().ConfigureAwait(true);
            ChavesSeguranca.Chcliente = await ChavesSeguranca.getcliente().ConfigureAwait(true);
            ChavesSeguranca.ChaccessKey = await ChavesSeguranca.getaccessKey().ConfigureAwait(true);
            ChavesSeguranca.ChsecretKey = await ChavesSeguranca.getsecretKey().ConfigureAwait(true);
            ChavesSeguranca.Chcnpjcliente = await ChavesSeguranca.getcnpjcliente().ConfigureAwait(true);
            #endregion

            // Null or empty Chchave sends the user to Login; otherwise the document list is built
            // from the local table with no server call.
            if (string.IsNullOrEmpty(ChavesSeguranca.Chchave))
            {
                MainPage = new Login();
            }
            else
            {
                MainPage = new NavigationPage(new ListaDocumentos(SqlLiteDadosColeta.GetDadosDocumentos()));
            }

            #region atualizacao e bateria
            // The marker name is the last two digits of the year, a literal "00", two-digit month
            // and day, then ".atu". Right keeps the last two characters, so month 3 gives "003"
            // and then "03", and a four-digit year keeps its last two digits.
            string cMarcador = Path.Combine(Paramsettings.cPastaAtualizacao, ClasseAssessoria.Right("00" + DateTime.Now.Year.ToString(), 2) + "00" + ClasseAssessoria.Right("00" + DateTime.Now.Month.ToString(), 2) + ClasseAssessoria.Right("00" + DateTime.Now.Day.ToString(), 2) + ".atu");
            // Only a missing marker triggers the check; nothing in this method writes the marker.
            if (!File.Exists(cMarcador))
            {
                ChecaAtualizacaoAndroid.ChecaAtualizacao();
            }
            Bateria.EnergySaverTest();
            Bateria.BateriaAbaixode20PorCento();
            #endregion
        }
    }
}
