/*
 * Hosts a ConfirmaDeColetaEntregaParaTransito view in "transito" mode inside this page. When the
 * page is left, it updates the collection statuses for the active document and sets the shared
 * ClasseAssessoria.cBotaoClick flag according to whether matching records remain.
 * DadosColetaDinamicConverter turns a JSON object string into display text: the first property for
 * "Value1", and the other properties on separate lines for "Value2".
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Syncfusion.SfListView.XForms;
using Syncfusion.XForms.Border;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmaDeColetaEntregaParaTransitoAux : ContentPage
    {
        /// <summary>
        /// Kept so OnDisappearing can act on the same document the constructor received.
        /// </summary>
        int cdocumentoativo = 0;
        public ConfirmaDeColetaEntregaParaTransitoAux(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListan, int cInibi = 0, int cGrid = 0, bool suporte = false, string TipoColeta = "Coleta", int TipoBarcode = 0)
        {
            cdocumentoativo = cDocumentoAtivo;
            InitializeComponent();
            Title = "Entrega/Coleta";
            ToolbarItem TbI = new ToolbarItem();
            TbI.IconImageSource = "logoico.png";
            TbI.Order = ToolbarItemOrder.Primary;
            this.ToolbarItems.Add(TbI);

            try
            {
                // The content swap is queued on the UI thread, so it runs after the constructor
                // returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (conteudosolicitado != null)
                    {
                        conteudosolicitado.Children.Clear();
                    }

                    // The hosted view gets this page's document, folder, name, metadata list and
                    // support flag, with fixed values for its remaining arguments.
                    conteudosolicitado.Children.Add(new ConfirmaDeColetaEntregaParaTransito(cDocumentoAtivo, IdPasta, cNomeDocumento, cListan, 0, 0,suporte,"transito",0));
                });
            }
            catch (Exception ex)
            {
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            //Desfaz alterações na coleta
            SqlLiteDadosColetaEntrega.AlteraStatusTodasColetas(cdocumentoativo, 9, 0);

            // If the query with 1 and 999 returns no records, the flag becomes 0; one or more
            // records set it to 1.
            if (SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoativo, 1, 999).Count == 0)
            {
                ClasseAssessoria.cBotaoClick = 0;
            }
            else
            {
                ClasseAssessoria.cBotaoClick = 1;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }

    public class DadosColetaDinamicConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return value;

            // Properties keep their JSON order, so {"Nome":"A","Qtd":2} gives "Nome: A" for Value1
            // and a newline plus "Qtd: 2" for Value2.
            List<KeyValuePair<string, object>> dados = JsonConvert.DeserializeObject<ExpandoObject>(value.ToString()).ToList();
           
            if (parameter.Equals("Value1"))
            {
                return dados[0].Key + ": " + dados[0].Value;
            }
            else if (parameter.Equals("Value2"))
            {
                string dado = "";
                for (int i = 1; i < dados.Count; i++)
                {
                    dado += Environment.NewLine + dados[i].Key + ": " + dados[i].Value;
                }
                return dado;
            }

            // Any other parameter returns the input string unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
