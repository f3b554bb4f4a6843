/*
 * Runs the delivery-finalization page, which starts from one captured photo plus field editors and
 * geolocation entries passed in by the caller. The constructor clears the temp folder except that
 * photo and shows it. btnentregue or btnocorrencia then sets the static cevento and chooses which
 * of the name, RG and comment fields are shown. btnentregaefetuada validates only the visible
 * fields, builds the data lists, sets cFinalizado0 to "true" and pops the page. OnDisappearing
 * then reports cFinalizado0 through cFinalizado. The cTapped flag is shared by every handler and
 * by the back key, so only one action runs at a time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Acr.UserDialogs;
using System.Threading;
using Xamarin.Essentials;
using Syncfusion.XForms.MaskedEdit;

namespace ixreNia {
	[FFImageLoading.Preserve(AllMembers = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class finalizacao : ContentPage {
		/// <summary>
		/// Path of the photo passed in first, kept in the temp folder and opened by VerImagem.
		/// </summary>
		private string imagemativa;
		/// <summary>
		/// While true, handlers return at once and the Android back key is swallowed; every path
		/// that sets it must clear it or the page stays locked.
		/// </summary>
		private bool cTapped = false;
		/// <summary>
		/// Photo paths in capture order, with the initial photo at index 0; IncluirImagem refuses
		/// new captures once the count reaches 5.
		/// </summary>
		private List<string> ListaFotos = new List<string>();
		/// <summary>
		/// One CachedImage per entry of ListaFotos, added in the same order.
		/// </summary>
		private ObservableCollection<View> Views = new ObservableCollection<View>();
		private List<DadosMetadados> cListaCampos = new List<DadosMetadados>();
		/// <summary>
		/// Paired by index with cListaCampos, so btnentregaefetuada needs at least as many editors
		/// as fields.
		/// </summary>
		private SfMaskedEdit[] cListaDados;
		/// <summary>
		/// btnentregaefetuada reads entries 0 and 1, so at least two entries are needed.
		/// </summary>
		private List<GeoList> cGeoLocalizacao = new List<GeoList>();
		//Status de finalização
		public static string cevento { get; set; }
		/// <summary>
		/// Static, so shared by every instance; set to "false" on construction and to "true" once
		/// submission reaches the loading step.
		/// </summary>
		public static string cFinalizado0 { get; set; }
		public event EventHandler<string> cFinalizado;
		/// <summary>
		/// Empty callback handed to the alert dialogs, so closing them triggers nothing further.
		/// </summary>
		Action OkActionEntrega = () => { };

		/// <summary>
		/// A null cFoto returns before InitializeComponent, leaving the page without controls;
		/// cFoto must hold at least one path, and cevento is not reset here, so a value set by an
		/// earlier instance carries over.
		/// </summary>
		public finalizacao(List<string> cFoto, List<DadosMetadados> cListaC, SfMaskedEdit[] maskededit, List<GeoList> Geolocalizacao) {

			if (cFoto is null) { return; }

			cFinalizado0 = "false";
			Title = "Finalizar a Entrega";

			ToolbarItems.Add(new ToolbarItem
			{
				IconImageSource = "logoico.png",
				Order = ToolbarItemOrder.Primary,
			});

			InitializeComponent();

			// Files are compared to cFoto[0] as plain strings, so every file whose path text
			// differs from it is deleted.
			foreach (string file in Directory.EnumerateFiles(Paramsettings.cPastaTemp))
			{
				if(file != cFoto[0]) { File.Delete(file); }
			}

			imagemativa = cFoto[0];
			cListaCampos = cListaC;
			cListaDados = maskededit;
			cGeoLocalizacao = Geolocalizacao;

			//Armazena Lista de Fotos modificadas/editadas
			ListaFotos.Add(imagemativa);
			Views.Add(imagecache(ListaFotos[0]));

		}

		/// <summary>
		/// cTapped stays set, so no other handler runs while the page is being popped.
		/// </summary>
		async void btnvoltar(object sender, EventArgs args) {
			if (cTapped) { return; }
			cTapped = true;

			// Off the main thread the pop is queued rather than awaited, so the handler returns
			// before navigation happens.
			if (MainThread.IsMainThread) {
				await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
			}
			else {
				Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
			}
		}

		void VerImagem(object sender, EventArgs args) {
			if (cTapped) { return; }
			cTapped = true;
			SfButton0.BackgroundColor = Color.LightGray;
			SfButton0.IsEnabled = false;

			// The push is only queued, so the lines after it re-enable the button and clear
			// cTapped before the viewer page appears.
			Device.BeginInvokeOnMainThread(async() => await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(imagemativa, 0), false).ConfigureAwait(true));

			SfButton0.IsEnabled = true;
			SfButton0.BackgroundColor = Color.Transparent;
			cTapped = false;
		}

		//Inclui imagem no Album
		void IncluirImagem(object sender, EventArgs args) {
			if (cTapped) { return; }
			cTapped = true;
			// On the camera path the buttons stay disabled and cTapped stays set until
			// Camera2Retorno restores them.
			desabilitabotao();
			SfButton1.BackgroundColor = Color.LightGray;

			// Example: the initial photo plus four captures gives a count of 5, so a sixth capture
			// is refused.
			if (ListaFotos.Count >= 5) {
				cTapped = false;
				Device.BeginInvokeOnMainThread(() => {
					AlertConfig Config = new AlertConfig();
					Config.SetMessage("O Número Máximo de Capturas é de 5 Imagens.");
					Config.SetTitle("Limite de Capturas Atingido");
					Config.SetOkText("Fechar");
					Config.SetAction(OkActionEntrega);
					UserDialogs.Instance.Alert(Config);
				});
				SfButton1.BackgroundColor = Color.Transparent;
				habilitabotao();
			}
			else {
				Device.BeginInvokeOnMainThread(async () => await fcamera2h().ConfigureAwait(true));
			}
		}

		/// <summary>
		/// Completes immediately with true; IncluirImagem discards the result.
		/// </summary>
		private async Task<bool> fcamera2h() {
			return true;
		}

		/// <summary>
		/// Three outcomes: a non-empty path other than "ERRO" is appended to both lists, null or
		/// empty shows a red toast, and "ERRO" shows an alert. In every case the button colour,
		/// cTapped and all buttons are restored, ending the lock taken by IncluirImagem.
		/// </summary>
		private void Camera2Retorno(object sender, string e) {
			if (e != null && e.Length > 0 && e != "ERRO") {
				IsBusy = false;

				//Armazena Lista de Fotos modificadas/editadas
				ListaFotos.Add(e);
				Views.Add(imagecache(e));
			}
			else if (e is null || e.Length == 0) {
				Device.BeginInvokeOnMainThread(() => {
					ToastConfig Config = new ToastConfig("A IMAGEM NÃO FOI CAPTURADA") {
						BackgroundColor = Color.DarkRed
					};
					Config.SetDuration(3000);
					UserDialogs.Instance.Toast(Config);
				});
			}
			else if (e == "ERRO") {
				Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.AlertAsync("FAVOR CAPTURAR NOVAMENTE A IMAGEM", "AVISO", "FECHAR"));
			}
			SfButton1.BackgroundColor = Color.Transparent;
			cTapped = false;
			habilitabotao();
		}

		/// <summary>
		/// 300x300 view decoded at view size; the 30 ms cache duration lets cached entries expire
		/// almost at once, and RetryCount 0 means a failed load is not retried.
		/// </summary>
		private CachedImage imagecache(string cArquivo) {
			return new CachedImage() {
				WidthRequest = 300,
				HeightRequest = 300,
				CacheDuration = TimeSpan.FromMilliseconds(30),
				DownsampleToViewSize = true,
				RetryDelay = 250,
				RetryCount = 0,
				BitmapOptimizations = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Source = cArquivo
			};
		}

		/// <summary>
		/// Because btnentregaefetuada validates only visible fields, choosing code 01 here makes
		/// name and RG required and the comment not.
		/// </summary>
		void btnentregue(object sender, EventArgs args) {
			if (cTapped) { return; }
			cTapped = true;
			cNomeRecebedor.HasError = false;
			cComentario.HasError = false;
			cRGRecebedor.HasError = false;
			cnomerecebedor.Value = null;
			ccomentario.Value = null;
			crgrecebedor.Value = null;
			SfButton2.BackgroundColor = Color.FromHex("#D9FFD2");
			SfButton3.BackgroundColor = Color.Transparent;
			cevento = "01 - ENTREGA REALIZADA NORMALMENTE";
			descentregua.Text = cevento;
			cNomeRecebedor.IsVisible = true;
			cRGRecebedor.IsVisible = true;
			cComentario.IsVisible = false;
			cTapped = false;
		}

		/// <summary>
		/// Opens the ocorrencias page, waits until it disappears, then reads the static cevento to
		/// decide which fields to show.
		/// </summary>
		async void btnocorrencia(object sender, EventArgs args) {
			if (cTapped) { return; }
			cTapped = true;

			SfButton3.IsEnabled = false;
			cNomeRecebedor.HasError = false;
			cComentario.HasError = false;
			cRGRecebedor.HasError = false;
			cnomerecebedor.Value = null;
			ccomentario.Value = null;
			crgrecebedor.Value = null;
			SfButton2.BackgroundColor = Color.Transparent;
			SfButton3.BackgroundColor = Color.FromHex("#FFF0F7");

			//Obtem um WaitHandle:
			var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

			//Cria instância do popup de Ocorrências:
			var popup = new ocorrencias(null);
			// Disappearing also fires if another page is pushed above the popup, which would
			// release the wait early.
			popup.Disappearing += (sender2, e2) => waitHandle.Set(); //libera o WaitHandle para seguir em frente
			await Application.Current.MainPage.Navigation.PushAsync(popup, false).ConfigureAwait(true);

			//AGUARDA O WAITHANDLE LIBERAR
			await Task.Run(() => waitHandle.WaitOne()).ConfigureAwait(true);
			waitHandle.Dispose();

			//Pós-processamento da Ocorrência:
			descentregua.Text = cevento;

			// Example mapping: "57" shows all three fields; "01" hides all; any other non-empty
			// code hides name and RG and pulls the comment up with a -130 top margin; null or
			// empty resets the button colour and hides all.
			if (cevento == "57 - ENTREGA PARCIAL DE MERCADORIA") {
				cNomeRecebedor.IsVisible = true;
				cRGRecebedor.IsVisible = true;
				cComentario.IsVisible = true;
				cComentario.Margin = new Thickness(10, 20, 10, -10);
			}
			else if (cevento != null && cevento.Length > 0) {
				if (cevento == "01 - ENTREGA REALIZADA NORMALMENTE") {
					cNomeRecebedor.IsVisible = false;
					cRGRecebedor.IsVisible = false;
					cComentario.IsVisible = false;
				}
				else {
					cNomeRecebedor.IsVisible = false;
					cRGRecebedor.IsVisible = false;
					cComentario.Margin = new Thickness(10, -130, 10, -10);
					cComentario.IsVisible = true;
				}
			}
			else {
				SfButton3.BackgroundColor = Color.Transparent;
				cNomeRecebedor.IsVisible = false;
				cRGRecebedor.IsVisible = false;
				cComentario.IsVisible = false;
			}

			SfButton3.IsEnabled = true;
			cTapped = false;
		}

		async void btnentregaefetuada(object sender, EventArgs args) {
			if (cTapped) { return; }
			cTapped = true;

			try {

				desabilitabotao();

				cNomeRecebedor.HasError = false;
				cComentario.HasError = false;
				cRGRecebedor.HasError = false;

				// An empty description means neither btnentregue nor the occurrence popup set an
				// event.
				if (descentregua.Text.Length == 0) {
					cTapped = false;
					habilitabotao();

					Device.BeginInvokeOnMainThread(() => {
						AlertConfig Config = new AlertConfig();
						Config.SetMessage("Favor selecionar entre Entregue e Ocorrência");
						Config.SetTitle("Importante!");
						Config.SetOkText("Fechar");
						Config.SetAction(OkActionEntrega);
						UserDialogs.Instance.Alert(Config);
					});

					return;
				}

				// Whitespace-only input counts as empty, and hidden fields are never flagged.
				if (cNomeRecebedor.IsVisible) {
					if (cnomerecebedor.Value == null || cnomerecebedor.Value.ToString().Trim().Length == 0) {
						cNomeRecebedor.HasError = true;
					}
					else {
						cNomeRecebedor.HasError = false;
					}
				}

				if (cRGRecebedor.IsVisible) {
					if (crgrecebedor.Value == null || crgrecebedor.Value.ToString().Trim().Length == 0) {
						cRGRecebedor.HasError = true;
					}
					else {
						cRGRecebedor.HasError = false;
					}
				}

				if (cComentario.IsVisible) {
					if (ccomentario.Value == null || ccomentario.Value.ToString().Trim().Length == 0) {
						cComentario.HasError = true;
					}
					else {
						cComentario.HasError = false;
					}
				}

				if (cNomeRecebedor.HasError || cRGRecebedor.HasError || cComentario.HasError) {
					habilitabotao();
					cTapped = false;

					// The handler blocks only until Alert returns, not until the user closes the
					// dialog.
					Task.Run(() => {
						AlertConfig Config = new AlertConfig();
						Config.SetMessage("Não foram preenchidas informações obrigatórias");
						Config.SetTitle("Informações Obrigatórias");
						Config.SetOkText("Fechar");
						Config.SetAction(OkActionEntrega);
						UserDialogs.Instance.Alert(Config);
					}).Wait();
				}
				else {
					// Hidden or empty fields yield "", and every value is upper-cased, trimmed and
					// stripped of accents.
					string cnomererecebedor = "";
					string crgresponsavel = "";
					string ccomentario1 = "";
					var cTexto = ClasseAssessoria.RemoverAcentos(descentregua.Text).Trim().ToUpper();

					if (cnomerecebedor.Value != null) {
						cnomererecebedor = cnomerecebedor.Value.ToString().ToUpper().Trim();
					}
					if (crgrecebedor.Value != null) {
						crgresponsavel = crgrecebedor.Value.ToString().ToUpper().Trim();
					}
					if (ccomentario.Value != null) {
						ccomentario1 = ccomentario.Value.ToString().ToUpper().Trim();
					}

					cnomererecebedor = ClasseAssessoria.RemoverAcentos(cnomererecebedor);
					crgresponsavel = ClasseAssessoria.RemoverAcentos(crgresponsavel);
					ccomentario1 = ClasseAssessoria.RemoverAcentos(ccomentario1);

					List<DadosCadastrados> listadados = new List<DadosCadastrados> {};

					// Field names and values are paired by the same index i.
					for (int i = 0; i < cListaCampos.Count; i++) {
						listadados.Add(new DadosCadastrados() {
							Metadado = cListaCampos[i].cNomeCampo.ToString(),
							Dado = cListaDados[i].Value.ToString()
						});
					}

					//Inclui demais valores informados
					listadados.Add(new DadosCadastrados() {
						Metadado = cGeoLocalizacao[0].geolocalizacao,
						Dado = cGeoLocalizacao[0].valor
					});
					listadados.Add(new DadosCadastrados() {
						Metadado = cGeoLocalizacao[1].geolocalizacao,
						Dado = cGeoLocalizacao[1].valor
					});
					//Obtem Data e Hora do celular no momento do salvamento do registro
					// The date comes from the device clock, while the time comes from
					// ClasseAssessoria.terDH.
					var dataevento = DateTime.Now.Date.ToString("yyyy-MM-dd");
					// Parts are not zero-padded: 9:05:07 becomes "9:5:7".
					var horaevento = ClasseAssessoria.terDH().Hour.ToString() + ":" + ClasseAssessoria.terDH().Minute.ToString() + ":" + ClasseAssessoria.terDH().Second.ToString();

					listadados.Add(new DadosCadastrados() {
						Metadado = "data",
						Dado = dataevento
					});
					listadados.Add(new DadosCadastrados() {
						Metadado = "horario",
						Dado = horaevento
					});

					// Fixed keys; fields left hidden contribute "".
					List<DadosCadastradosComplemento> listadadosCompl = new List<DadosCadastradosComplemento> {
						new DadosCadastradosComplemento() {
							Metadado = "nomerecebedor",
							Dado = cnomererecebedor
						},
						new DadosCadastradosComplemento() {
							Metadado = "rgrecebedor",
							Dado = crgresponsavel
						},
						new DadosCadastradosComplemento() {
							Metadado = "comentarios",
							Dado = ccomentario1
						}
					};

					// The loading dialog closes when the using block ends; cFinalizado0 is set
					// before the pop so OnDisappearing sends "true".
					using (UserDialogs.Instance.Loading("Transmitindo os dados informados", null, null, true, null)) {
						await Task.Delay(500).ConfigureAwait(true);
						cFinalizado0 = "true";

						if (MainThread.IsMainThread) {
							await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
						}
						else {
							Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
						}
					}


				}
			}
			catch {
				// Any exception in the handler, including index reads of cListaDados or
				// cGeoLocalizacao, lands here, unlocks the page and shows a generic alert.
				cTapped = false;
				habilitabotao();
				UserDialogs.Instance.Alert("NÃO FOI POSSÍVEL FINALIZAR, FAVOR TENTAR NOVAMENTE", "AVISO", "FECHAR");
			}
		}

		/// <summary>
		/// Disables all six buttons; habilitabotao re-enables the same six, and the two are used in
		/// pairs.
		/// </summary>
		private void desabilitabotao() {
			SfButton0.IsEnabled = false;
			SfButton1.IsEnabled = false;
			SfButton2.IsEnabled = false;
			SfButton3.IsEnabled = false;
			SfButtonVoltar.IsEnabled = false;
			SfButton4.IsEnabled = false;
		}

		private void habilitabotao() {
			SfButton0.IsEnabled = true;
			SfButton1.IsEnabled = true;
			SfButton2.IsEnabled = true;
			SfButton3.IsEnabled = true;
			SfButtonVoltar.IsEnabled = true;
			SfButton4.IsEnabled = true;
		}

		/// <summary>
		/// Example: with stack [Main, this, VisualizarImagem2] a page follows this one, so no event
		/// fires; after a pop this page is no longer in the stack, SkipWhile yields nothing, and
		/// cFinalizado fires.
		/// </summary>
		protected override void OnDisappearing() {
			base.OnDisappearing();
			// Subscribers get "true" or "false" as text, never a bool, once the page leaves (not when
			// a page is pushed above it).
			if (!Application.Current.MainPage.Navigation.NavigationStack.SkipWhile(p => p != this).Skip(1).Any()) {
				cFinalizado?.Invoke(this, cFinalizado0);
			}
		}

		protected override void OnAppearing() {
			base.OnAppearing();
		}

		//PONTO ANDROID: PASSANDO TRUE, ANULA BACK KEY
		protected override bool OnBackButtonPressed() {
			// Returning true cancels the back key while an action is running; otherwise default
			// back navigation proceeds.
			if (cTapped) { return true; }
			return false;
		}

	}
}
