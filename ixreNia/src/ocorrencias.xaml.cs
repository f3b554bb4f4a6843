/*
 * Shows the occurrence entries for one document as a list and opens a follow-up page for the entry
 * the user taps. The constructor loads rows for the document id (with argument 2), copies each
 * row's item into an OcorrenciasCliente and binds that list. A tap reads a key asynchronously,
 * derives two flags by matching it against fixed key lists, and pushes GridSelecaoEntregaAux with
 * the document id, the trimmed code and both flags. The page content is disabled while hidden and
 * enabled again when shown.
 */
using Acr.UserDialogs;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class ocorrencias : ContentPage
    {
        /// <summary>
        /// Kept so the tap handler can pass the same document id on to the next page.
        /// </summary>
        string iddocumento = string.Empty;
        /// <summary>
        /// Stays null unless the constructor finds rows; the tap handler indexes into it.
        /// </summary>
        List<OcorrenciasCliente> cListaOcorrencias = null;
               
        public ocorrencias(string IdDocumento)
        {
            iddocumento = IdDocumento;

            InitializeComponent();

            ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            });

            var datasource = SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 2);
            // With a null or empty result, cListaOcorrencias stays null, the list shows no rows, and the
            // user is asked to restart the app.
            if((datasource != null) && (datasource.Count > 0))
            {
                cListaOcorrencias = new List<OcorrenciasCliente>();

                for(int lp = 0; lp < datasource.Count; lp++)
                {
                    // Only item is copied, one entry per row in source order, so position lp in
                    // the data is position lp in the list.
                    cListaOcorrencias.Add(new OcorrenciasCliente { cOcorrenciaCliente = datasource[lp].item });
                }

                lsOcorrrencias.ItemsSource = cListaOcorrencias;

            }else
            {
                UserDialogs.Instance.Alert("Infelizmente a Lista de ocorrências não foi carregada corretamente.", "FAVOR REINICIAR A APLICAÇÃO!", "ENTENDI");
            }

        }

        private async void lsOcorrrencias_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            string chave = await ChavesSeguranca.getchave().ConfigureAwait(true);

            bool cocrfim = false;
            bool verdadeassinatura = false;

            // Matching is exact and case-sensitive, and the two key lists share no value, so at
            // most one flag ends up true; any other key leaves both false.
            if ((chave == "UM76KB") || (chave == "A6NEP7") || (chave == "ZABEP7") || (chave == "ZYAEP7")) {
                cocrfim = true;
            }else {
                cocrfim = false;
            }

            if ((chave == "DU76KB") || (chave == "LUD461") || (chave == "Z387HG") || (chave == "Z387H1") || (chave == "Z387H2"))
            {
                verdadeassinatura = true;
            }
            else
            {
                verdadeassinatura = false;
            }


            if (MainThread.IsMainThread)
            {
                // The row index is used to look up the code in cListaOcorrencias, which matches because
                // cListaOcorrencias is the ItemsSource bound in the same order.
                await Application.Current.MainPage.Navigation.PushAsync(new GridSelecaoEntregaAux(iddocumento, cListaOcorrencias[e.ItemIndex].cOcorrenciaCliente.Trim(), cocrfim, verdadeassinatura), false).ConfigureAwait(true);
            }
            else
            {
                // Off the main thread the push is posted there, and the handler returns without
                // waiting for it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new GridSelecaoEntregaAux(iddocumento, cListaOcorrencias[e.ItemIndex].cOcorrenciaCliente.Trim(), cocrfim, verdadeassinatura), false).ConfigureAwait(true);
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Keeps the page from taking input while hidden; OnAppearing turns it back on.
            Content.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Content.IsEnabled = true;
        }

    }


    public class OcorrenciasCliente
    {
        public string cOcorrenciaCliente { get; set; }
    }


}
