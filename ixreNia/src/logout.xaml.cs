/*
 * Asks for the access key and checks it, trimmed and upper-cased, against the value kept in secure
 * storage under "chave". If the key matches and the user confirms, the app removes its security
 * keys, deletes the local database file and its working folders, and then opens the Login page
 * modally. The hardware back button is blocked on this page. The page's content is enabled only
 * while the page is visible.
 */
#pragma warning disable SA1515
#pragma warning disable SA1201
using System;
using System.IO;
using Acr.UserDialogs;
using Syncfusion.XForms.MaskedEdit;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ixreNia
{
    /// <summary>
    /// Pagina Logout.
    /// </summary>
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class logout : ContentPage
    {
        //Construtor da Classe.
        public logout()
        {
            // Must run before the handlers below use cChave and cChaveLayout, because those named
            // elements are created here.
            this.InitializeComponent();

            //Nome Titulo.
            Title = "EFETUAR LOGOUT (SAIR)";

            // Adds an icon-only toolbar item with no command attached.
            ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary,
            });

            //Background Color.
            BackgroundColor = Color.White;
        }

        ///<summary>
        ///Método Disparado por Click no Botão Prosseguir do cChave.
        ///</summary>
        private async void Bprosseguir_Pressed(object sender, EventArgs e)
        {
            //Inicia formato.
            this.cChaveLayout.ErrorColor = Xamarin.Forms.Color.Black;
            // Clears any error left from an earlier press before checking again.
            this.cChaveLayout.HasError = false;

            // A text of only spaces passes this check and is then compared as an empty string
            // after trimming.
            if ((this.cChave.Text == null) || (this.cChave.Text.Length == 0))
            {
                //Mensagem de Erro.
                this.cChaveLayout.ErrorText = "Chave de Acesso Inválida";
                this.cChaveLayout.ErrorColor = Color.Red;
                this.cChaveLayout.HasError = true;

                return;
            }
            else
            {
                this.cChaveLayout.ErrorColor = Xamarin.Forms.Color.Gray;
                this.cChaveLayout.HasError = false;
                this.cChaveLayout.ErrorText = string.Empty;
            }

            // The input is trimmed and upper-cased but the stored value is not, so " abc" matches
            // only a stored "ABC". If nothing is stored under "chave", GetAsync returns null,
            // which never equals a string, so every entry is rejected. ConfigureAwait(true)
            // resumes on the UI context, so the controls can still be updated.
            if (await SecureStorage.GetAsync("chave").ConfigureAwait(true) != this.cChave.Text.Trim().ToUpper())
            {
                //Coloca Erro.
                this.cChaveLayout.ErrorColor = Color.Red;
                this.cChaveLayout.HasError = true;
                this.cChaveLayout.ErrorText = "Chave de Acesso Inválida";

                return;
            }

            // The wipe runs only when the user picks "SIM".
            if (await UserDialogs.Instance.ConfirmAsync("DESEJA REALMENTE REINICIAR A APLICAÇÃO?", "EASY DOC MOBILE", "SIM", "NÃO").ConfigureAwait(true))
            {
                //Fechar Tudo.
                try
                {
                    //Remove todas as chaves de segurança
                    ChavesSeguranca.removeTodasChaves();

                    // Each path is checked before deletion because File.Delete and
                    // Directory.Delete fail on paths that do not exist.
                    if (File.Exists(Path.Combine(Paramsettings.cPastaBanco, "easydoc.db")))
                    {
                        File.Delete(Path.Combine(Paramsettings.cPastaBanco, "easydoc.db"));
                    }

                    if (Directory.Exists(Paramsettings.cPastaEnviarWork))
                    {
                        // Passing true deletes the folder recursively, with all its files and
                        // subfolders. The same applies to each of the folders below.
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

                    if (Directory.Exists(Paramsettings.cPastaAtualizacao))
                    {
                        Directory.Delete(Paramsettings.cPastaAtualizacao, true);
                    }

                    if (Directory.Exists(Paramsettings.cPastaOCRPendente))
                    {
                        Directory.Delete(Paramsettings.cPastaOCRPendente, true);
                    }

                    if (Directory.Exists(Paramsettings.cPastaOCRTemp))
                    {
                        Directory.Delete(Paramsettings.cPastaOCRTemp, true);
                    }

                    if (Directory.Exists(Paramsettings.cPastaVerificarTemp))
                    {
                        Directory.Delete(Paramsettings.cPastaVerificarTemp, true);
                    }
                }
                catch
                {
                }

                //Volta Para o Login.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // This runs even when the empty catch has swallowed a failure partway through,
                    // so the success message does not show that every item was removed.
                    await UserDialogs.Instance.AlertAsync("APLICAÇÃO REINICIADA COM SUCESSO", "EASY DOC MOBILE", "FECHAR").ConfigureAwait(true);

                    // The Login page is pushed modally on top of this page.
                    await this.Navigation.PushModalAsync(new Login()).ConfigureAwait(true);
                });
            }
        }

        //Disparado no evento de "Back" em página (Android).
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the user cannot leave the page this way.
            return true;
        }

        //Disparado na Ação de Desaparecimento da Página.
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Disables input while the page is hidden. OnAppearing turns it back on.
            this.Content.IsEnabled = false;
        }

        //Disparado na Ação de aparecimento da Página.
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-enables the controls each time the page becomes visible again.
            this.Content.IsEnabled = true;
        }
    }
}
