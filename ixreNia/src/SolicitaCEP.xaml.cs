/*
 * Collects a delivery address for one document number, checks it, sends it and closes the page.
 * The postal code, house number and complement are entered here, or a "no number" box is checked
 * instead of a number. The click handler builds the address text and passes it to enviaendereco.
 * enviaendereco posts it together with the stored collection records. The address is saved locally
 * and the page is popped only when that send succeeds; otherwise the page stays open for another
 * try.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;



namespace ixreNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SocilitaCEP : ContentPage
	{
		/// <summary>
		/// Kept as text and converted with Convert.ToInt32 for each local store call.
		/// </summary>
		string nrodocumento;
		public SocilitaCEP(string NroDocumento)
		{
			InitializeComponent();
			ToolbarItem toolbarimagem = new ToolbarItem { IconImageSource = ImageSource.FromFile("logoico.png"), Order = ToolbarItemOrder.Primary };

			ToolbarItems.Add(toolbarimagem);

			nrodocumento = NroDocumento;
		}
		private void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
		{

			

			// Checking the box clears and disables the number field, so no typed number is kept
			// alongside "SEM NUMERO".
			if (e.Value)
			{
				numeroEdit.IsEnabled = false;
				numeroEdit.Value = string.Empty;
				numeroEdit.Watermark = "-";
			}
			else
			{
				numeroEdit.IsEnabled = true;
				numeroEdit.Value = string.Empty;
				numeroEdit.Watermark = "Número";
			}
		}
		private async void bprosseguir_click(object sender, EventArgs args)
		{

			bool erro = false;


				// Null fields become empty strings so the ToString calls below cannot throw.
				if (cepEdit.Value == null)
				{
					cepEdit.Value = string.Empty;
				}
				if (numeroEdit.Value == null)
				{
					numeroEdit.Value = string.Empty;
				}
				if (ComplementoEdit.Value == null)
				{
					ComplementoEdit.Value = string.Empty;
				}

				// Only the length is checked, so any 9-character value passes.
				if (cepEdit.Value.ToString().Length != 9)
				{
					erro = true;
				}

				// An empty number is accepted only when the "no number" box is checked.
				if ((numeroEdit.Value.ToString().Length == 0) && checknumero.IsChecked==false)
				{
					erro = true;
				}

				if (erro)
				{
					UserDialogs.Instance.Alert("FAVOR CORRIGIR, PREENCHENDO AS INFORMAÇÕES SOLICITADAS", "IMPORTANTE", "CONTINUAR");
					return;
				}

				using (UserDialogs.Instance.Loading("Transmitindo as informações"))
				{

				string numapt;
				if (checknumero.IsChecked)
				{
					numapt = "SEM NUMERO";
				}
				else
				{
					numapt = numeroEdit.Value.ToString();
				}
				string dadosendereco =  "CEP "+cepEdit.Value.ToString()+", "+ numapt+"-"+ClasseAssessoria.RemoverAcentos(ComplementoEdit.Value.ToString());





				// Backslashes are escaped before quotes so the backslashes added for quotes are
				// not doubled. The result is a single "endereco" member, not a whole JSON object.
				string jdadosendereco = "\"endereco\":\"" + dadosendereco.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
					
					await Task.Delay(500).ConfigureAwait(true);

					// When the send fails the page stays open so the driver can confirm again.
					if (!await enviaendereco(jdadosendereco).ConfigureAwait(true))
					{
						UserDialogs.Instance.Alert("FAVOR TENTAR NOVAMENTE", "INTERNET INSTÁVEL", "FECHAR");
						return;
					}

					// The local address is updated only after a successful send.
					SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(Convert.ToInt32(nrodocumento), dadosendereco);


				
				



				}

				// PopAsync is run on the main thread, either directly or through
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

		async Task<bool> enviaendereco(string dadosendereco)
		{
			await Task.Delay(500).ConfigureAwait(true);

			

			//CARREGAR OS DADOS DE INDEXAÇÃO
			

			List<DadosColetaEntrega> LISTADEINDEXACAO = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(Convert.ToInt32(nrodocumento), 1, 999);

			// Joins each record's jsonColeta with commas inside brackets; with no records only "["
			// goes through minusculajson.
			string dadosindexacao = "[";
			for (int i = 0; i < LISTADEINDEXACAO.Count; i++)
			{
				if (dadosindexacao == "[")
				{
					dadosindexacao = "[" + LISTADEINDEXACAO[i].jsonColeta;
				}
				else
				{
					dadosindexacao = dadosindexacao + "," + LISTADEINDEXACAO[i].jsonColeta;
				}
			}
			dadosindexacao = ClasseAssessoria.minusculajson(dadosindexacao) + "]";
			dadosindexacao = "\"dadosindexacao\":" + dadosindexacao;

			try
			{
				// Any exception from the send returns false, so the caller shows the retry alert
				// and stays on the page.
				await PostDados.Transmitir("", "", "", dadosindexacao, null, null, null, nrodocumento, dadosendereco, true, "APROVADO MANUAL").ConfigureAwait(true);

			}
			catch { return false; }
			return true;
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The content is disabled while hidden and re-enabled in OnAppearing.
			Content.IsEnabled = false;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			Content.IsEnabled = true;
		}


	}

}
