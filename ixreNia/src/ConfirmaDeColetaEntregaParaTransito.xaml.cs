/*
 * Shows a confirmation view that moves the coleta/entrega items of one document into transit. The
 * constructor keeps the document id and related values, sets ClasseAssessoria.cBotaoClick to 9 and
 * titles the grid with the count of items stored locally for that document. Both buttons first
 * gather every item in listViewcoleta. bNao then gives the first item local status 0 and closes
 * the page. bSim posts all items as "88 - EM TRANSITO", marks each one 1 locally, sends the
 * transit address and closes the page with cBotaoClick set to 1. The static ctapped flag lets only
 * one button press run per view.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    [Preserve(AllMembers = true)]
    public partial class ConfirmaDeColetaEntregaParaTransito : ContentView
    {
        /// <summary>
        /// Static, so the value is shared with every instance and outlives the view; each new view
        /// overwrites it.
        /// </summary>
        private static int cdocumentoAtivo { get; set; }
        private static int idpasta { get; set; }
        private string cnomedocumento { get; set; }
        private List<DadosMetadados> clistan;
        private bool suporte { get; set; }
        public static bool retornanomenuentrega { get; set; }
        /// <summary>
        /// Double-tap guard shared by both buttons; the constructor clears it, and only a failed
        /// transmission in bSim clears it again.
        /// </summary>
        public static bool ctapped { get; set; }

        public ConfirmaDeColetaEntregaParaTransito(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListan, int cInibi = 0, int cGrid = 0, bool Suporte = false, string TipoColeta = "Coleta", int TipoBarcode = 0)
        {
            cdocumentoAtivo = cDocumentoAtivo;
            idpasta = IdPasta;
            cnomedocumento = cNomeDocumento;
            clistan = cListan;
            suporte = Suporte;
            ClasseAssessoria.cBotaoClick = 9;
            ctapped = false;
            InitializeComponent();

            // The arguments 9 and 999 are passed as they stand; for example, three stored rows
            // give "3 ENTREGAS/COLETAS SELECIONADAS".
            titulogrid.Text = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cDocumentoAtivo, 9, 999).Count + " ENTREGAS/COLETAS SELECIONADAS";
        }

        private async void bNao_click(object sender, EventArgs e)
        {
            #region [Botão clicado]
            // A second tap, on either button, returns here until ctapped is cleared.
            if (ctapped == true)
            {
                return;
            }
            ctapped = true;
            #endregion

            List<string> clistaselecionados = new List<string>();
            listViewcoleta.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.SingleDeselect;
            // SelectAll makes SelectedItems hold every row of the list, so the loop collects all
            // items, not just the ones the user picked; the mode is set back to Multiple
            // afterwards.
            listViewcoleta.SelectAll();
            for (int i = 0; i < listViewcoleta.SelectedItems.Count; i++)
            {
                clistaselecionados.Add(GetDados.FixApiResponseString(listViewcoleta.SelectedItems[i].ToString()));
            }
            listViewcoleta.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
            #region [Mudança de status dos volumes]
            // Only the element at index 0 of the collected list is given status 0.
            SqlLiteDadosColetaEntrega.AlterarStatusColeta(clistaselecionados[0], 0);
            #endregion
            // PopAsync runs at once on the UI thread; from any other thread it is queued with
            // BeginInvokeOnMainThread.
            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
            }
        }

        private async void bSim_click(object sender, EventArgs e)
        {
            #region [Botão clicado]
            if (ctapped == true)
            {
                return;
            }
            ctapped = true;
            #endregion

            List<string> clistaselecionados = new List<string>();
            listViewcoleta.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.SingleDeselect;
            listViewcoleta.SelectAll();
            for (int i = 0; i < listViewcoleta.SelectedItems.Count; i++)
            {
                clistaselecionados.Add(GetDados.FixApiResponseString(listViewcoleta.SelectedItems[i].ToString()));
            }
            listViewcoleta.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
            #region [Configura http que será enviada]
            string idindexacao = "";
            // Joins the items with commas, so items A and B give "A,B" before minusculajson and
            // the wrapping below.
            for (int i = 0; i < clistaselecionados.Count; i++)
            {
                if (idindexacao.Length == 0)
                {
                    idindexacao = clistaselecionados[i];
                }
                else
                {
                    idindexacao = idindexacao + "," + clistaselecionados[i];
                }
            }

            idindexacao = ClasseAssessoria.minusculajson(idindexacao);

            // Produces a JSON property fragment without surrounding braces, e.g.
            // "dadosindexacao":[A,B].
            idindexacao = "\"dadosindexacao\":[" + idindexacao + "]";
            #endregion
            #region [Envia a http]
            // When the transmission fails the items stay as they are and the screen stays open,
            // so the driver can confirm again.
            try
            {
                await PostDados.Transmitir("88 - EM TRANSITO", "EM TRANSITO", "INDISPONIVEL", idindexacao,
                    null, null, null, cdocumentoAtivo.ToString(), "", true, "APROVADO MANUAL").ConfigureAwait(true);
            }
            catch
            {
                // Clearing the guard here is what lets the driver tap again after the alert.
                ctapped = false;
                UserDialogs.Instance.Alert("FAVOR TENTAR NOVAMENTE", "INTERNET INSTÁVEL", "FECHAR");
                return;
            }
            #endregion
            #region [Mudança de status dos volumes]
            // Local statuses change to 1 only after Transmitir returned without throwing.
            for (int k = 0; k < clistaselecionados.Count; k++)
            {
                SqlLiteDadosColetaEntrega.AlterarStatusColeta(clistaselecionados[k], 1);
            }

            var jdadosendereco = SqlLiteDadosColetaEntrega.GetEnderecoemTransito(cdocumentoAtivo);

            // The check passes for null, empty or any text other than "INDISPONIVEL", so only
            // exactly "INDISPONIVEL" skips enviaenderecoaux.
            if (jdadosendereco == null || jdadosendereco != "INDISPONIVEL" || jdadosendereco.Length == 0)
            {
                await ConfirmaEndereco.enviaenderecoaux(jdadosendereco, cdocumentoAtivo).ConfigureAwait(true);
            }

            // Runs whether or not the address was sent, storing the same value read above.
            SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(
                cdocumentoAtivo, jdadosendereco
            );
            #endregion

            // Replaces the 9 set by the constructor before the page is popped.
            ClasseAssessoria.cBotaoClick = 1;

            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PopAsync(true).ConfigureAwait(false);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(true).ConfigureAwait(false));
            }
        }
    }
}
