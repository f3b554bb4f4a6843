/*
 * Wraps a RefazerColetaFinalizada view in a titled page with a logo toolbar item, forwarding every
 * constructor argument to it unchanged. The constructor schedules, on the main thread, the
 * clearing of the conteudosolicitado layout and the insertion of the new view. Appearing enables
 * the content for input and disappearing disables it. On appearing, a warning popup is pushed
 * unless a mensagem.ref file exists in the Paramsettings.cPastaAssess folder.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefazerColetaFinalizadaAux : ContentPage
    {
        public RefazerColetaFinalizadaAux(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListan, List<DadosColetaEntrega> cDadosEmTransito, int cInibi = 0, int cGrid = 0, bool suporte = false, string TipoColeta = "Coleta")
        {
            InitializeComponent();

            Title = "ALTERAR A ENTREGA/COLETA";

            var toolbarItem = new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(toolbarItem);

            try
            {
                // The view is built after the constructor returns, since the work is only queued
                // here; the surrounding try covers the scheduling, not exceptions thrown inside
                // the lambda.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (conteudosolicitado != null)
                    {
                        conteudosolicitado.Children.Clear();
                    }
                    conteudosolicitado.Children.Add(new RefazerColetaFinalizada(cDocumentoAtivo, IdPasta, cNomeDocumento, cListan, cDadosEmTransito, cInibi, cGrid, suporte, TipoColeta));
                });
            }
            catch (System.Exception)
            {
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                Content.IsEnabled = false;
            }
            catch
            {
                throw;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                Content.IsEnabled = true;
            }
            catch
            {
                throw;
            }
            // The popup is pushed without animation on the main thread each time the page appears;
            // only the file's presence suppresses it, and nothing on this page creates that file.
            if (!File.Exists(Path.Combine(Paramsettings.cPastaAssess, "mensagem.ref")))
            {
                var calerta = new AlertaCustom1("ref",
                        "Esta opção retorna a Entrega/Coleta FINALIZADA para EM TRÂNSITO!", "definalizadoparatransito.png");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PushAsync(calerta, false).ConfigureAwait(true);
                });
            }
        }



    }
}
