/*
 * Hosts a GridSelecaoEntrega as the page content for one document and occurrence, titles the page
 * by comparing the occurrence with the document's occurrence entries from lookups 1 and 3, and
 * keeps the content enabled only while the page is visible.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridSelecaoEntregaAux : ContentPage
    {
        string iddocumento;
        string cocorrencia;
        bool cocr, verdadeassinatura;
        public GridSelecaoEntregaAux(string IdDocumento,string cOcorrencia,bool cOcr,bool VerdadeAssinatura)
        {
            cocorrencia = cOcorrencia;
            iddocumento = IdDocumento;
            cocr = cOcr;
            verdadeassinatura = VerdadeAssinatura;
            ColetaEntregaShell.teladeentrega = true;
            InitializeComponent();
            ToolbarItem toolbarItem = new ToolbarItem()
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Secondary
            };
            ToolbarItems.Add(toolbarItem);

            // A match with the first entry of lookup 1 titles the page as having no occurrence, a
            // match with lookup 3 as returned, and anything else as having an occurrence.
            if (cocorrencia == SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 1)[0].item)
            {
                Title = "SEM Ocorrência";
            }
            else
            {
                if (cocorrencia == SqlLiteDadosOcorrencia.GetDadosOcorrencia(iddocumento, 3)[0].item)
                {
                    Title = "DEVOLVIDA";
                }
                else
                {
                    Title = "COM Ocorrência";
                }
            }
            // Existing children are removed so the page holds one selection grid; an exception
            // while building it is swallowed, leaving the page without the grid.
            try
            {
                if (conteudosolicitado != null)
                {
                    conteudosolicitado.Children.Clear();
                }
                conteudosolicitado.Children.Add(new GridSelecaoEntrega(iddocumento,cocorrencia, cocr, verdadeassinatura));
            }
            catch (Exception)
            {
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                // Disabling the content while the page is hidden blocks interaction with it;
                // OnAppearing enables it again.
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
        }
    }
}
