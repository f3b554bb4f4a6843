/*
 * Lets a user confirm or correct a delivery address for one document number, then sends it to the
 * server and saves it locally. When the CEP field changes, pesquisarcep clears the address fields,
 * looks up the CEP and either fills the fields from the returned JSON or switches to manual entry.
 * bconfirma checks the required fields, builds one address line and passes it to enviaendereco.
 * enviaendereco posts it with the document's stored collection records, and only after that
 * succeeds is the local record updated and the page popped.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.MaskedEdit;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Threading.Tasks;


namespace ixreNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class ConfirmaEndereco : ContentPage
	{
		/// <summary>
		/// Static, so all instances share it: constructing another ConfirmaEndereco replaces the
		/// number that every open instance sends and saves.
		/// </summary>
		static string nrodocumento;

		public ConfirmaEndereco(string NroDocumento)
		{
			nrodocumento = NroDocumento;
			InitializeComponent();
			ToolbarItem imgRight = new ToolbarItem() { IconImageSource = "logoico.png", Order = ToolbarItemOrder.Secondary };
			this.ToolbarItems.Add(imgRight);
		}

		void estadochanged(object sender, EventArgs e)
		{
			// Puts back the title and colour that bconfirma turns red when no state is selected.
			estado.Title = "Estado";
			estado.TitleColor = Color.Black;
		}

		private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// When checked, the number entry gets a fixed text, so bconfirma's required-number
			// check passes without typing.
			if (e.Value)
			{
				enumero.IsEnabled = false;
				enumero.Text = "SEM NUMERO";
			} else
			{
				enumero.IsEnabled = true;
				enumero.Text = string.Empty;
			}
		}

		private async void pesquisarcep(object sender, EventArgs args)
		{
			if (cepEdit.Value == null)
				return;
			// Only an eight-character value starts a lookup, so partial input while typing makes
			// no request.
			if (cepEdit.Value.ToString().Trim().Length != 8)
				return;
			// The fields are cleared before the lookup, so data from an earlier CEP can't mix with
			// the new result.
			eendereco.Text = string.Empty;
			ebairro.Text = string.Empty;
			ecidade.Text = string.Empty;
			estado.SelectedItem = null;
			enumero.Text = string.Empty;
			ecomplemento.Text = string.Empty;
			checknumero.IsChecked = false;

			string cEndereco = "";

			using (UserDialogs.Instance.Loading("Buscando o Endereço", null, null, true))
			{
				await Task.Delay(500).ConfigureAwait(true);
				cEndereco  = await GetDados.GetEnderecoCompleto(cepEdit.Value.ToString()).ConfigureAwait(true);
			}
			// The lookup result is compared with MensagensAPI's sentinel strings; anything that
			// matches neither is treated as address JSON.
			if (cEndereco == await MensagensAPI.RegistroNaoExiste().ConfigureAwait(true))
			{
				// ConfirmAsync returns true for the OK text ("type manually"), so choosing
				// "correct CEP" lands in the first branch and locks the fields.
				if (!await UserDialogs.Instance.ConfirmAsync("", "CEP não disponível em nosso Sistema", "Digitar manualmente o Endereço", "Corrigir CEP digitado").ConfigureAwait(true))
				{
					endereco.IsEnabled = false;
					bairro.IsEnabled = false;
					cidade.IsEnabled = false;
					estado.IsEnabled = false;
					numero.IsEnabled = false;
					complemento.IsEnabled=false;
					checknumero.IsEnabled=false;
					complemento.IsEnabled=false;
				} else
				{
					endereco.IsEnabled = true;
					bairro.IsEnabled = true;
					cidade.IsEnabled = true;
					estado.IsEnabled = true;
					numero.IsEnabled = true;
					complemento.IsEnabled = true;
					checknumero.IsEnabled = true;
					complemento.IsEnabled = true;
				}
			} else if (cEndereco == await MensagensAPI.ErroConexaoBanco().ConfigureAwait(true))
			{
				await UserDialogs.Instance.AlertAsync("", "CEP NÃO DISPONÍVEL EM NOSSO SISTEMA", "DIGITAR MANUALMENTE O ENDEREÇO").ConfigureAwait(true);
				endereco.IsEnabled = true;
				bairro.IsEnabled = true;
				cidade.IsEnabled = true;
				estado.IsEnabled = true;
				numero.IsEnabled = true;
				complemento.IsEnabled = true;
				checknumero.IsEnabled = true;
				complemento.IsEnabled = true;
			}
			else
			{
				var result = JsonConvert.DeserializeObject<dynamic>(cEndereco);
				// The lookup's complemento is added to the street, and Trim drops the trailing
				// space when it is empty: "Rua A" + " " + "" gives "Rua A".
				eendereco.Text = (result.logradouro.ToString() + " " + result.complemento.ToString()).Trim();
				ebairro.Text = result.bairro.ToString();
				ecidade.Text = result.localidade.ToString();
				// The state picker is selected by the uf string, so it must match one of the
				// picker's items.
				estado.SelectedItem = result.uf.ToString();
				endereco.IsEnabled = true;
				bairro.IsEnabled = true;
				cidade.IsEnabled = true;
				estado.IsEnabled = true;
				numero.IsEnabled = true;
				complemento.IsEnabled = true;
				checknumero.IsEnabled = true;
				ecomplemento.IsEnabled = true;

				cep.HasError = false;
				endereco.HasError = false;
				numero.HasError = true;
				bairro.HasError = false;
				cidade.HasError = false;

			}

		}

		
		async void bconfirma(object sender, EventArgs args)
		{
			// Each check runs even after an earlier one fails, so every missing field is marked in
			// a single tap.
			bool invalido = false;
			if (eendereco.Text == null || eendereco.Text.Length == 0) {
				endereco.HasError = true;
				endereco.ErrorText = "Informação obrigatória";
				invalido = true;
			}
			if (cepEdit.Value == null || cepEdit.Value.ToString().Trim().Length!= 8)
			{
				cep.HasError = true;
				cep.ErrorText = "Informação obrigatória";
				invalido = true;
			}
			if (enumero.Text == null || enumero.Text.Length == 0)
			{
				numero.HasError = true;
				numero.ErrorText = "Informação obrigatória";
				invalido = true;
			}
			if (ebairro.Text == null || ebairro.Text.Length == 0)
			{
				bairro.HasError = true;
				bairro.ErrorText = "Informação obrigatória";
				invalido = true;
			}
			if (ecidade.Text == null || ecidade.Text.Length == 0)
			{
				cidade.HasError = true;
				cidade.ErrorText = "Informação obrigatória";
				invalido = true;
			}
			if (estado.SelectedItem == null)
			{
				estado.Title = "Estado inválido";
				estado.TitleColor = Color.Red;
				invalido = true;
			}
			if (invalido)
				return;
			endereco.HasError = false;
			bairro.HasError = false;
			cidade.HasError = false;
			estado.TitleColor = Color.Black;
			numero.HasError = false;
			cep.HasError = false;
			using (UserDialogs.Instance.Loading("Transmitindo as informações"))
			{
				// For example, street "Rua Á", number "10", empty complement, district "Centro",
				// city "Sé", state "SP" and CEP "01001-000" give "Rua A, 10-Centro-Se-SP- CEP
				// 01001000". Trim removes the space left by the empty complement.
				string rendereco = ClasseAssessoria.RemoverAcentos(eendereco.Text) + ", " +
						(enumero.Text+" "+ ClasseAssessoria.RemoverAcentos(ecomplemento.Text.ToString())).Trim() + "-" +
						ClasseAssessoria.RemoverAcentos(ebairro.Text) + "-"+
						ClasseAssessoria.RemoverAcentos(ecidade.Text) + "-"+
						estado.SelectedItem.ToString() + "- CEP "+
						cepEdit.Value.ToString().Replace("-","");
				// JsonConvert.ToString quotes and escapes the upper-cased line, which yields a
				// JSON property fragment such as "endereco":"RUA A, 10-...".
				string dadosendereco = "\"endereco\":" + JsonConvert.ToString(rendereco.ToUpper());
				await Task.Delay(500).ConfigureAwait(true);
				// The server send comes before the local save; when it fails the page stays open
				// so the driver can confirm again.
				if (!await enviaendereco(dadosendereco).ConfigureAwait(true))
				{
					UserDialogs.Instance.Alert("FAVOR TENTAR NOVAMENTE", "INTERNET INSTÁVEL", "FECHAR");
					return;
				}
				// The local record gets the accent-stripped line without upper-casing.
				// Convert.ToInt32 throws if the document number is not numeric.
				SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(Convert.ToInt32(nrodocumento), rendereco);
				rendereco = null;
				dadosendereco = null;
			}
			// PopAsync runs on the UI thread, either directly or by posting to it.
			if (MainThread.IsMainThread)
				await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
			else
				Device.BeginInvokeOnMainThread(async () => {
					await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
				});
		}

		private async Task<bool> enviaendereco(string dadosendereco)
		{
			await Task.Delay(500).ConfigureAwait(true);
			// Reads the document's stored records, passing the bounds 1 and 999, and sends their
			// jsonColeta values with the address.
			var lcoletaentrega = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(Convert.ToInt32(nrodocumento), 1, 999);
			string rindexacao = "[";
			// Joins the records with commas after an opening bracket: records A and B give "[A,B"
			// before the closing bracket is added. With no records, only "[" stays.
			for (int i = 0; i < lcoletaentrega.Count; i++)
			{
				if (rindexacao == "[")
				{
					rindexacao = "[" + lcoletaentrega[i].jsonColeta;
				}
				else
				{
					rindexacao = rindexacao + "," + lcoletaentrega[i].jsonColeta;
				}
			}
			rindexacao = ClasseAssessoria.minusculajson(rindexacao) + "]";
			rindexacao = "\"dadosindexacao\":" + rindexacao;
			try
			{
				// Any exception from Transmitir becomes false, which bconfirma shows as a retry
				// alert.
				await PostDados.Transmitir("", "", "", rindexacao, null, null, null, nrodocumento, dadosendereco, true, "APROVADO MANUAL").ConfigureAwait(true);
			}
			catch
			{
				return false;
			}
			// The map prompt is posted and not awaited, so true returns at once and bconfirma can
			// pop the page while the dialog is still open.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (await UserDialogs.Instance.ConfirmAsync("Deseja abrir o Navegador para facilitar sua viagem?", "Navegação", "Sim", "Não").ConfigureAwait(true))
				{
					try
					{
						// Geocoding gets the raw field texts, with accents and without
						// upper-casing, unlike the line that was sent.
						var locations = await Geocoding.GetLocationsAsync(eendereco.Text.ToString() + ", " + (enumero.Text.ToString()+" "+ ecomplemento.Text.ToString()).Trim() + "-" + ebairro.Text.ToString() + "-" + ecidade.Text.ToString() + "-" + estado.SelectedItem.ToString() + "-"+cepEdit.Value.ToString().Replace("-","")).ConfigureAwait(true);
						// When geocoding finds nothing or can't be reached, the catch swallows the
						// failure, so no map opens.
						var location = locations?.FirstOrDefault();
						await Map.OpenAsync(location.Latitude, location.Longitude, new MapLaunchOptions() { NavigationMode = NavigationMode.Driving }).ConfigureAwait(true);
					}
					catch {; }
				}

			});
			return true;
		}

		/// <summary>
		/// Static variant that takes the document number and address fragment as arguments. It
		/// returns true on every path: without sending for null or empty input, and also when
		/// Transmitir throws.
		/// </summary>
		public static async Task<bool> enviaenderecoaux(string dadosendereco, int nrodoc)
		{
			if (dadosendereco == null)
				return true;
			if (dadosendereco.Length == 0)
				return true;
			var lcoletaentrega = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(nrodoc, 1, 999);
			string rindexacao = "[";
			for (int i = 0; i < lcoletaentrega.Count; i++)
			{
				if (rindexacao == "[")
				{
					rindexacao = "[" + lcoletaentrega[i].jsonColeta;
				}
				else
				{
					rindexacao = rindexacao + "," + lcoletaentrega[i].jsonColeta;
				}
			}
			rindexacao = ClasseAssessoria.minusculajson(rindexacao) + "]";
			rindexacao = "\"dadosindexacao\":" + rindexacao;
			try
			{
				await PostDados.Transmitir("", "", "", rindexacao, null, null, null, nrodoc.ToString(), dadosendereco, true, "APROVADO MANUAL").ConfigureAwait(true);
			}
			catch
			{
			}
			return true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Unsubscribed here and attached again in OnAppearing.
			cepEdit.ValueChanged -= pesquisarcep;
			// The page content is disabled while hidden, and OnAppearing enables it again.
			Content.IsEnabled = false;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			cepEdit.ValueChanged += pesquisarcep;
			Content.IsEnabled = true;
		}

	}
}
