/*
 * Registration page. Bprosseguir_Pressed checks the five fields, then disables the button and
 * shows a loading dialog while it awaits Registra. Registra sends the key, phone, device id, name,
 * CPF and CNPJ to the server and stores the returned keys both in ChavesSeguranca's fields and
 * through its setter methods. It then downloads the documents and, for each one, its metadata and
 * occurrences. A null result makes the document list the main page; any other string is shown as
 * an alert.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace ixreNia
{
    /// <summary>
    /// Pagina Login: registra o celular com a chave de acesso e carrega os documentos do cliente.
    /// </summary>
    [Xamarin.Forms.Internals.PreserveAttribute(AllMembers = true)]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        //Construtor da Classe.
        public Login()
        {
            this.InitializeComponent();

            //Nome Titulo.
            Title = "REGISTRO DO EASY DOC MOBILE";

            ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary,
            });

            //Background Color.
            BackgroundColor = Color.White;
        }

        ///<summary>
        ///Método Disparado por Click no Botão Prosseguir.
        ///</summary>
        private async void Bprosseguir_Pressed(object sender, EventArgs e)
        {
            // A missing value becomes "", which the CPF/CNPJ checks reject instead of throwing.
            string cCpf = this.cCPF.Value?.ToString() ?? "";
            string cCnpj = this.cCNPJ.Value?.ToString() ?? "";
            // Every field is checked, so each wrong one shows its error at once.
            bool cErro = MarcaErro(this.cChaveLayout, string.IsNullOrWhiteSpace(this.cChave.Text), "Chave de Acesso Inválida")
                | MarcaErro(this.cCelularLayout, string.IsNullOrWhiteSpace(this.cCelular.Text), "Informe o número do celular")
                | MarcaErro(this.cNomeLayout, string.IsNullOrWhiteSpace(this.cNome.Text), "Informe o nome completo")
                | MarcaErro(this.cCPFLayout, !ConsistenciaValidacao.ValidarCPF(cCpf), "CPF Inválido")
                | MarcaErro(this.cCNPJLayout, !ConsistenciaValidacao.ValidarCNPJ(cCnpj), "CNPJ Inválido");
            // Nothing is sent while any field is marked.
            if (cErro)
            {
                return;
            }

            // Disabled during the await so repeated taps cannot start a second registration;
            // Registra turns its own exceptions into a message, so the button is re-enabled either
            // way.
            this.bprosseguir.IsEnabled = false;
            string cMensagem;
            // The loading line is disposed when the using ends, before any alert is shown.
            using (UserDialogs.Instance.Loading("Registrando o Easy Doc Mobile"))
            {
                // The key is trimmed and upper-cased; CPF and CNPJ go as validated.
                cMensagem = await Registra(this.cChave.Text.Trim().ToUpper(), cCpf, cCnpj).ConfigureAwait(true);
            }
            this.bprosseguir.IsEnabled = true;
            if (cMensagem != null)
            {
                await UserDialogs.Instance.AlertAsync(cMensagem, "EASY DOC MOBILE", "FECHAR").ConfigureAwait(true);
                return;
            }

            // Replacing MainPage drops Login entirely, so there is no page to return to.
            Application.Current.MainPage = new NavigationPage(new ListaDocumentos(SqlLiteDadosColeta.GetDadosDocumentos()));
        }

        private static bool MarcaErro(SfTextInputLayout cLayout, bool cErro, string cTexto)
        {
            cLayout.ErrorText = cErro ? cTexto : string.Empty;
            cLayout.ErrorColor = cErro ? Color.Red : Color.Gray;
            cLayout.HasError = cErro;
            return cErro;
        }

        /// <summary>
        /// Zera o aplicativo, valida a chave no servidor, grava as chaves e carrega documentos, metadados e ocorrências.
        /// Devolve o motivo da falha, ou null quando registrou.
        /// </summary>
        private async Task<string> Registra(string cChaveAcesso, string cCpf, string cCnpj)
        {
            try
            {
                Ambiente.CriaBancoePastas();
                string cRetorno = await GetDados.LoginInformacoes(cChaveAcesso, this.cCelular.Text.Trim(), IdCelular(), this.cNome.Text.Trim(), cCpf, cCnpj).ConfigureAwait(true);
                // A reply of exactly "ERRO" is reported as a connection failure; any other reply
                // is parsed as JSON.
                if (cRetorno == "ERRO")
                {
                    return "NÃO FOI POSSÍVEL CONECTAR AO SERVIDOR. VERIFIQUE A QUALIDADE DO SEU SINAL E TENTE NOVAMENTE.";
                }
                dynamic cLogin = JsonConvert.DeserializeObject<dynamic>(cRetorno);
                // Retorno is compared as the string "true"; any other value returns the server's
                // Mensagem as the alert text.
                if ((string)cLogin.Status.Retorno != "true")
                {
                    return (string)cLogin.Status.Mensagem;
                }

                // The client and keys come from the first element of Resultado; an empty array
                // throws and lands in the catch.
                string cCliente = (string)cLogin.Resultado[0].cliente;
                ChavesSeguranca.Chchave = cChaveAcesso;
                ChavesSeguranca.Chnrocelular = this.cCelular.Text.Trim();
                ChavesSeguranca.Chnomecompleto = this.cNome.Text.Trim();
                ChavesSeguranca.Chcpf = cCpf;
                ChavesSeguranca.Chcliente = cCliente;
                ChavesSeguranca.Chcnpjcliente = (string)cLogin.Resultado[0].cnpjcliente;
                ChavesSeguranca.ChaccessKey = (string)cLogin.Resultado[0].accessKey;
                ChavesSeguranca.ChsecretKey = (string)cLogin.Resultado[0].secretKey;
                // The fields are set first, then each is persisted through its setter, the values
                // OnStart later reads back with the get methods.
                await ChavesSeguranca.chave(ChavesSeguranca.Chchave).ConfigureAwait(true);
                await ChavesSeguranca.nrocelular(ChavesSeguranca.Chnrocelular).ConfigureAwait(true);
                await ChavesSeguranca.nomecompleto(ChavesSeguranca.Chnomecompleto).ConfigureAwait(true);
                await ChavesSeguranca.cpf(ChavesSeguranca.Chcpf).ConfigureAwait(true);
                await ChavesSeguranca.cliente(ChavesSeguranca.Chcliente).ConfigureAwait(true);
                await ChavesSeguranca.cnpjcliente(ChavesSeguranca.Chcnpjcliente).ConfigureAwait(true);
                await ChavesSeguranca.accessKey(ChavesSeguranca.ChaccessKey).ConfigureAwait(true);
                await ChavesSeguranca.secretKey(ChavesSeguranca.ChsecretKey).ConfigureAwait(true);

                // Documents are inserted before the loop reads them back from SQLite, so the loop
                // walks the list just downloaded.
                GetDados.InsertListaDocumentos(await GetDados.GetDocumentos(cCliente).ConfigureAwait(true));
                foreach (DadosColeta cDocumento in SqlLiteDadosColeta.GetDadosDocumentos())
                {
                    string cId = cDocumento.cIdDocumento.ToString();
                    GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI(cCliente, cId).ConfigureAwait(true), cId);
                    // Each document's occurrences are cleared before insertion, so registering
                    // again does not duplicate them.
                    SqlLiteDadosOcorrencia.LimpaDadosOcorrencia(cId);
                    GetDados.InsertOcorrencias(await GetDados.GetOcorrencias(cCliente, cId).ConfigureAwait(true));
                }
                return null;
            }
            catch
            {
                // Any failure, including bad JSON or storage errors, gives this message; keys
                // already assigned to ChavesSeguranca's fields stay set.
                return "NÃO FOI POSSÍVEL REGISTRAR O APLICATIVO. TENTE NOVAMENTE.";
            }
        }

        //Identificador do celular, criado uma vez e mantido na pasta de dados.
        private static string IdCelular()
        {
            string cArquivo = Path.Combine(Paramsettings.cPastaBanco, "idcelular");
            // The first call writes a new GUID and later calls read it back, so the id stays the
            // same while the file exists.
            if (!File.Exists(cArquivo))
            {
                File.WriteAllText(cArquivo, Guid.NewGuid().ToString());
            }
            return File.ReadAllText(cArquivo);
        }

        //Disparado no evento de "Back" em página (Android).
        protected override bool OnBackButtonPressed()
        {
            // After a reset there is nothing to go back to.
            return true;
        }
    }
}
