/*
 * Shows the list of document types passed in and, on a back layer, a menu with version info,
 * logout, a support e-mail and a placeholder tutorial. Tapping a type updates its collection
 * records, loads its metadata from the local store, and pushes a ColetaEntregaShell when the type
 * is composite. The pending button takes its label from three folders: OCR error, OCR pending and
 * the send work folder. Clicking it either opens the untransmitted-files page or, for the
 * validation label, runs validaOCR and then transmitependendias, which uploads the work folder to
 * S3. The ctapped flag is shared by list taps and the button to block repeated actions, and
 * OnAppearing clears it whenever the page shows again.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Syncfusion.XForms.Backdrop;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;
using System.IO;
using System.Dynamic;
using ixreNia.Classes;
using ixreNia.xaml;

namespace ixreNia
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaDocumentos : SfBackdropPage
    {
        /// <summary>
        /// Backing field for MyStringProperty, which holds the embarked and in-transit count
        /// summary that OnAppearing builds.
        /// </summary>
        private string myStringProperty;
        /// <summary>
        /// Document types from the constructor; their names fill lsDoc, and lsDoc_ItemTapped maps a
        /// tapped name back to its entry here.
        /// </summary>
        List<DadosColeta> cListaDoc;
        /// <summary>
        /// Set while a document tap or the pending action runs, so a second tap returns at once;
        /// failure paths clear it, as do the end of pendencias_Clicked and OnAppearing.
        /// </summary>
        bool ctapped;
        /// <summary>
        /// Result of the permission check awaited at the end of OnAppearing; it is false until that
        /// finishes, so an early tap only shows the permissions alert.
        /// </summary>
        bool cpermissoes;

        public string MyStringProperty
        {
            get => myStringProperty;
            set
            {
                myStringProperty = value;
                // The page is its own BindingContext, so this notification refreshes any XAML
                // binding to MyStringProperty.
                OnPropertyChanged("MyStringProperty");
            }
        }

        public ListaDocumentos(List<DadosColeta> clistadoc)
        {
            cListaDoc = clistadoc;
            InitializeComponent();
            // Binding to the page itself is what lets the XAML reach MyStringProperty.
            BindingContext = this;
            // GetFiles throws when the folder does not exist, so the send work folder must exist
            // before this page is built.
            DirectoryInfo dcaminho = new DirectoryInfo(Paramsettings.cPastaEnviarWork);
            var ArquivosEnviar = dcaminho.GetFiles("*.*");
            // The ItemsSource is a list of plain name strings, so a tapped item's ToString is the
            // name that lsDoc_ItemTapped compares against cNomeDocumento.
            if (cListaDoc.Count > 0)
            {
                List<string> clistaarquivosdisponiveis = new List<string>();
                for (int i = 0; i < cListaDoc.Count; i++)
                {
                    clistaarquivosdisponiveis.Add(cListaDoc[i].cNomeDocumento.ToString());
                }
                lsDoc.ItemsSource = clistaarquivosdisponiveis;
            }
            else
            {
                // With no types, the alert is posted to the main thread rather than awaited in the
                // constructor, and lsDoc stays without items.
                Device.BeginInvokeOnMainThread(async () =>
                await UserDialogs.Instance.AlertAsync("NÃO EXISTE INFORMAÇÃO DISPONÍVEL, FAVOR TENTAR MAIS TARDE", "AVISO", "FECHAR"));
            }
        }

        /// <summary>
        /// Reads the installed version from VersionTracking and shows it in a plain alert on the
        /// main thread.
        /// </summary>
        private static void MostraVersao()
        {
            Device.BeginInvokeOnMainThread(() =>
    UserDialogs.Instance.Alert(VersionTracking.CurrentVersion, "VERSÃO DO EASY DOC MOBILE", "FECHAR"));
        }

        /// <summary>
        /// Deletes the update marker file, so OnAppearing hides the button on later visits, and
        /// then opens the store listing on Android; other platforms only lose the marker.
        /// </summary>
        async void atualizarapp_Clicked(System.Object sender, System.EventArgs e)
        {
            // Any failure in the delete or the launch is swallowed, and the button is hidden after
            // the try either way.
            try
            {
                if (System.IO.File.Exists(Path.Combine(Paramsettings.cPastaAtualizacao, "atualizar.sim")))
                {
                    System.IO.File.Delete(Path.Combine(Paramsettings.cPastaAtualizacao, "atualizar.sim"));
                }
                if (Device.RuntimePlatform == "Android")
                {
                    await Launcher.OpenAsync(new System.Uri("market://details?id=br.com.miterex.mobile"));
                }
            }
            catch {}
            batualizarapp.IsVisible = false;
        }

        /// <summary>
        /// Handles the choice of a document type: permission gate, tap guard, lookup by name,
        /// status update, metadata read, then navigation or re-enabling the list.
        /// </summary>
        async void lsDoc_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // The permission test comes before the ctapped guard, so every tap without permissions
            // shows the alert and nothing else.
            if (!cpermissoes)
            {
                await DisplayAlert("Permissões", "Não será possivel prosseguir sem conceder as permissões solicitadas na instalação do Easy Doc Mobile.\nEncerre o Aplicativo e em Configurações->Apps->Easy Doc Mobile->Permissões conceda as permissões solicitadas.", "FECHAR");
                return;
            }

            if(ctapped) { return; }
            ctapped = true;
            // The list is disabled as well as guarded; a successful push leaves both set, and
            // OnAppearing restores them on return.
            lsDoc.IsEnabled = false;
            if (e != null)
            {
                var cDocumentoAtivo = 0;
                var cProcessoAtivo = 0;
                var cIdPasta = 0;
                var cSuporte = false;
                // Matching is exact string equality after Trim; the loop does not break, so with
                // duplicate names the last match wins, and with no match all ids stay 0.
                var item = e.Item.ToString().Trim();

                for (int i = 0; i < cListaDoc.Count; i++)
                {
                    if (cListaDoc[i].cNomeDocumento.ToString() == item)
                    {
                        // Only composite types set cProcessoAtivo, and a value of 0 later means no
                        // page is pushed.
                        if (cListaDoc[i].cComposite)
                        {
                            cProcessoAtivo = cListaDoc[i].cIdDocumento; //Utilizo para definir Tela de Processo
                        }
                        cDocumentoAtivo = cListaDoc[i].cIdDocumento; //Este sempre será o id principal.
                        cIdPasta = cListaDoc[i].cIdPasta;
                        cSuporte = cListaDoc[i].suporte;
                    }
                }
                // This runs before the metadata read, so the status change happens even when the
                // metadata turns out empty or the read throws.
                SqlLiteDadosColetaEntrega.AlteraStatusTodasColetas(cDocumentoAtivo, 9, 0);
                try
                {
                    // An empty result means there is nothing to show, and the user is asked to
                    // check the connection instead.
                    var cRetornoDoc = SqlLiteDadosMetadados.GetDadosMetadados(cDocumentoAtivo);
                    if (cRetornoDoc.Count > 0)
                    {
                        // Navigation is queued to the main thread, so the outer handler goes on to
                        // its final delay; exceptions inside this lambda land in its own catch,
                        // not the outer one.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                if (cProcessoAtivo != 0)
                                {
                                    // The lambda already runs on the main thread, so the first
                                    // branch normally runs and the else re-posts only as a
                                    // fallback.
                                    if (Xamarin.Essentials.MainThread.IsMainThread)
                                        await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.ColetaEntregaShell(cDocumentoAtivo, cIdPasta, item, cRetornoDoc, 0, 0, cSuporte), true).ConfigureAwait(false);
                                    else
                                        Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.ColetaEntregaShell(cDocumentoAtivo, cIdPasta, item, cRetornoDoc, 0, 0, cSuporte), true).ConfigureAwait(false));
                                }
                                else
                                {
                                    // No page opens for this type, so the list takes taps again.
                                    ctapped = false;
                                    lsDoc.IsEnabled = true;
                                }
                            }
                            catch
                            {
                                // Only this failure path re-enables the list and asks the user to
                                // select again.
                                ctapped = false;
                                lsDoc.IsEnabled = true;
                                await UserDialogs.Instance.AlertAsync("FAVOR SELECIONAR NOVAMENTE", "AVISO", "FECHAR");
                            }
                        });
                    }
                    else
                    {
                        // The list is re-enabled and takes taps again.
                        ctapped = false;
                        lsDoc.IsEnabled = true;
                        Device.BeginInvokeOnMainThread(async () =>
                        await UserDialogs.Instance.AlertAsync("Informação não disponível. Favor conectar-se a internet.  Verifique a qualidade do seu sinal.", "Aviso", "FECHAR"));
                    }
                }
                catch
                {
                    ctapped = false;
                    lsDoc.IsEnabled = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    await UserDialogs.Instance.AlertAsync("Informação não disponível. Favor conectar-se a internet.  Verifique a qualidade do seu sinal.", "Aviso", "FECHAR"));
                }
            }
            // Holds the handler for one second after the work is queued; ctapped is not changed
            // here.
            await Task.Delay(1000);
        }

        /// <summary>
        /// Menu items are matched by their exact label text; the labels differ, so at most one
        /// branch runs per tap.
        /// </summary>
        void lsMenu_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e != null)
            {
                var item = e.Item.ToString().Trim();
               
                if (item == "SOBRE O APLICATIVO EASY DOC MOBILE")
                {
                    MostraVersao();
                }
                if (item == "EFETUAR LOGOUT (SAIR)")
                {
                    // Logout is pushed on the main thread without animation.
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.logout(), false).ConfigureAwait(true));
                }

                if (item == "ATENDIMENTO/SUPORTE")
                {
                    suporte_Clicked();
                }
                if (item == "PASSO A PASSO")
                {
                    video_Clicked();
                }
            }
        }

        /// <summary>
        /// The button label that ajustabotaopendencia sets picks the path: any label other than the
        /// validation one opens the untransmitted-files page, and the validation label runs OCR
        /// validation and upload.
        /// </summary>
        async void pendencias_Clicked(System.Object sender, System.EventArgs e)
        {
            if(ctapped) { return; }
            ctapped = true;
            if (bpendencias.Text != "PENDÊNCIAS - VALIDAÇÃO DE DOCUMENTOS")
            {
                if(Xamarin.Essentials.MainThread.IsMainThread)
                    await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.PendenciaAquivosNaoTransmitidos(), false).ConfigureAwait(true);
                else
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.PendenciaAquivosNaoTransmitidos(), false).ConfigureAwait(true));
            }
            else
            {
                // Each Loading dialog closes when its using block ends; the inner blocks show a
                // second dialog over this one.
                using (UserDialogs.Instance.Loading("Verificando Documentos"))
                {
                    await Task.Delay(500);

                    // A return of 0 from VerificaInternet(1) is read as offline, and the result is
                    // kept in the shared static possuiInternet.
                    if (ClasseAssessoria.VerificaInternet(1) == 0)
                    {
                        ClasseAssessoria.possuiInternet = false;
                    }
                    else
                    {
                        ClasseAssessoria.possuiInternet = true;
                    }

                    if (ClasseAssessoria.possuiInternet)
                    {
                        DirectoryInfo dcaminho = new DirectoryInfo(Paramsettings.cPastaErroOCR);
                        var ArquivosOCR = dcaminho.GetFiles("*.*");
                        // validaOCR runs only when the OCR error folder has files, and its result
                        // is not checked here.
                        if (ArquivosOCR.Length != 0)
                        {
                            await validaOCR();
                        }

                        // The work folder is listed after validaOCR, so documents it just moved
                        // there are uploaded in this same click.
                        DirectoryInfo dcaminho1 = new DirectoryInfo(Paramsettings.cPastaEnviarWork);
                        var ArquivosEnviar = dcaminho1.GetFiles("*.*");
                        if (ArquivosEnviar.Length != 0)
                        {
                            await transmitependendias();
                        }

                        // Refreshes the button after the moves and uploads, so its label matches
                        // the folders as they are now.
                        ajustabotaopendencia();

                        using (UserDialogs.Instance.Loading("Verificando Documentos"))
                        {
                            await Task.Delay(500);
                            // Records that still need OCR revalidation open RevalidarOCRAux, after
                            // the static cBotaoClick and cdocumentoAtivo values are set.
                            if (SqlLiteDadosColetaEntrega.GetRevalidarOCR().Count > 0)
                            {
                                ClasseAssessoria.cBotaoClick = 7;
                                ColetaEntregaShell.cdocumentoAtivo = -1;
                                if (Xamarin.Essentials.MainThread.IsMainThread)
                                    await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.RevalidarOCRAux(), false).ConfigureAwait(true);
                                else
                                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.RevalidarOCRAux(), false).ConfigureAwait(true));
                            }
                        }
                    }
                    else
                    {
                        // Offline, nothing is validated or uploaded; the user still reaches the
                        // revalidation page if records need it, and otherwise gets an alert.
                        using (UserDialogs.Instance.Loading("Verificando Documentos"))
                        {
                            if (SqlLiteDadosColetaEntrega.GetRevalidarOCR().Count > 0)
                            {
                                ClasseAssessoria.cBotaoClick = 7;
                                ColetaEntregaShell.cdocumentoAtivo = -1;
                                if (Xamarin.Essentials.MainThread.IsMainThread)
                                    await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.RevalidarOCRAux(), false).ConfigureAwait(true);
                                else
                                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.RevalidarOCRAux(), false).ConfigureAwait(true));
                            }
                            else
                                await DisplayAlert("SEM INTERNET", "Não é possível validar seus documentos", "FECHAR").ConfigureAwait(false);
                        }
                    }
                }
            }
            // If an awaited step throws, this line is skipped and ctapped stays set until
            // OnAppearing clears it.
            ctapped = false;
        }

        /// <summary>
        /// Retries OCR for documents parked in the OCR error folder and sends each document set to
        /// the work folder (confirmed) or the OCR pending folder (not confirmed), updating its
        /// status.
        /// </summary>
        private static async Task<bool> validaOCR()
        {
            bool cRetorno = true;
            DirectoryInfo dcaminho = new DirectoryInfo(Paramsettings.cPastaErroOCR);
            var ArquivosEnviar = dcaminho.GetFiles("*.*");

            // Sorting by name with a case-insensitive ordinal compare gives a stable processing
            // order.
            Array.Sort(ArquivosEnviar, (x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name)); //Ordenando pelo nome do arquivo
            var comparacao = true;
            // Scans for any ".json" file, and setting i to Length ends the scan at the first hit;
            // the extension compare is case-sensitive.
            for (int i = 0; i < ArquivosEnviar.Length; i++)
            {
                //Se algum for um arquivo json, sai do loop
                if (Path.GetExtension(ArquivosEnviar[i].ToString()) == ".json")
                {
                    comparacao = false;
                    i = ArquivosEnviar.Length;
                }
            }

            //Sem arquivos json, move todos para envio
            if (comparacao)
            {
                // With no JSON file present, every file moves to the work folder with no OCR call,
                // and the method returns true.
                for (int i = 0; i < ArquivosEnviar.Length; i++)
                {
                    try
                    {
                        // The destination is deleted first because File.Move throws when the
                        // target exists; a failed delete is ignored, but a failed move reaches the
                        // caller.
                        System.IO.File.Delete(Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(ArquivosEnviar[i].ToString())));
                    }
                    catch { }
                    System.IO.File.Move(ArquivosEnviar[i].ToString(), Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(ArquivosEnviar[i].ToString())));
                }
                return true;
            }

            // cPercentualArquivos tracks finished files, and cPercentualImagens is set one above
            // it during the image loop so the bar keeps moving.
            var cPercentualImagens = 0;
            var cPercentualArquivos = 0;
            using (var progressS3 = UserDialogs.Instance.Progress("Validando Documentos"))
            {

                await Task.Delay(500);
                // Every file advances the progress, but only JSON files carry a document with its
                // images to check.
                for (int i = 0; i < ArquivosEnviar.Length; i++)
                {
                    if (Path.GetExtension(ArquivosEnviar[i].ToString()) == ".json")
                    {
                        dynamic cDocumentoJson;
                        using (StreamReader sr = new StreamReader(ArquivosEnviar[i].ToString()))
                        {
                            cDocumentoJson = JsonConvert.DeserializeObject<dynamic>(sr.ReadToEnd());
                        }
                        // The expected number is the first entry parsed from the first
                        // dadosindexacao element; the int round-trip drops leading zeros ("000123"
                        // becomes "123"), and non-numeric text throws here.
                        string cchComparacao1 = GetDados.FixApiResponseString(cDocumentoJson["dadosindexacao"][0].ToString());
                        var cListaJSON = JsonApoio.convertJsontoList(cchComparacao1);
                        var cchComparacao = cListaJSON[0];
                        cchComparacao = Convert.ToInt32(cchComparacao).ToString();



                        var cimagens1 = cDocumentoJson["imagens"];
                        List<string> cimagens = new List<string>();
                        // Only names that pass the Right(..., 3) == "cnt" test go into cimagens;
                        // images left out are not sent to OCR and are not moved below.
                        foreach (var m in cimagens1)
                        {
                            if (ClasseAssessoria.Right(Path.GetFileNameWithoutExtension(m.ToString()), 3) == "cnt")
                                cimagens.Add(m.ToString());
                        }

                        String responseString = "ERRO";
                        // Starts true; once any image fails, the & test skips parsing for later
                        // images, so the first mismatch decides the outcome even though later
                        // images are still sent.
                        bool confirmouOCR = true;
                        for (int iimagens = 0; iimagens < cimagens.Count; iimagens++)
                        {
                            // Internet is checked per image; when offline the final move block is
                            // never reached, so the files stay in the OCR error folder for a later
                            // run.
                            if (ClasseAssessoria.VerificaInternet(1) != 0)
                            {
                                ClasseAssessoria.possuiInternet = true;
                                responseString = await GetDados.GetOCRDocumentos(Path.Combine(Paramsettings.cPastaErroOCR, cimagens[iimagens]));
                                if (responseString != "ERRO" & confirmouOCR)
                                {
                                    var cRespostaOCR = JsonConvert.DeserializeObject<dynamic>(responseString);
                                    var cDadosOCR = cRespostaOCR["data"];
                                    var cnumdoc = cDadosOCR["numero_nota"].ToString();
                                    var cimagem = cDadosOCR["image"].ToString();
                                    int numTest = 0;
                                    // The OCR number is normalized the same way as the expected
                                    // one; a non-numeric value becomes null and can never match.
                                    if (Int32.TryParse(cnumdoc, out numTest))
                                    {
                                        cnumdoc = Convert.ToInt32(cnumdoc).ToString();
                                    }
                                    else
                                        cnumdoc = null;
                                    if (cnumdoc == cchComparacao)
                                    {
                                        confirmouOCR = true;
                                        if (cimagem != null)
                                        {
                                            // The base64 image in the OCR response overwrites the
                                            // local image file at the same path.
                                            Imagem.ConvertBase64toImage(cimagem, Path.Combine(Paramsettings.cPastaErroOCR, cimagens[iimagens]));
                                        }
                                        // Jumping to the last index makes this pass the final one,
                                        // so the move block below runs now and the loop then ends.
                                        // Example: with three images and a first-image match, the
                                        // files move after one OCR call.
                                        iimagens = cimagens.Count - 1;
                                    }
                                    else
                                    {
                                        confirmouOCR = false;
                                    }
                                }
                                else
                                {
                                    confirmouOCR = false;
                                }
                                // Files move only on the last pass; with three images and a
                                // first-image mismatch, all three are sent, and the set goes to
                                // the pending folder at index 2.
                                if (iimagens == cimagens.Count - 1) //Ultima execução do laço, precisa verificar a situação das imagens para reagir
                                {
                                    if (confirmouOCR)
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(ArquivosEnviar[i].ToString())));
                                        }
                                        catch { }
                                        System.IO.File.Move(ArquivosEnviar[i].ToString(), Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(ArquivosEnviar[i].ToString())));
                                        for (int ie = 0; ie < cimagens.Count; ie++)
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(cimagens[ie])));
                                            }
                                            catch { }
                                            System.IO.File.Move(Path.Combine(Paramsettings.cPastaErroOCR, cimagens[ie]), Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(cimagens[ie])));
                                        }
                                        // Status 3 is keyed by the indexing string in upper case
                                        // with underscores turned into spaces, so "abc_def"
                                        // becomes "ABC DEF".
                                        SqlLiteDadosColetaEntrega.AlterarStatusColeta(cchComparacao1.ToUpper().Replace("_", " "), 3);
                                    }
                                    else  //Maximo de tentativas atingido, sai da validação e coloca para resolver manualmente
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(Path.Combine(Paramsettings.cPastaOCRPendente, Path.GetFileName(ArquivosEnviar[i].ToString())));
                                        }
                                        catch { }
                                        System.IO.File.Move(ArquivosEnviar[i].ToString(), Path.Combine(Paramsettings.cPastaOCRPendente, Path.GetFileName(ArquivosEnviar[i].ToString())));
                                        for (int ie = 0; ie < cimagens.Count; ie++)
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(Path.Combine(Paramsettings.cPastaOCRPendente, Path.GetFileName(cimagens[ie])));
                                            }
                                            catch { }
                                            System.IO.File.Move(Path.Combine(Paramsettings.cPastaErroOCR, cimagens[ie]), Path.Combine(Paramsettings.cPastaOCRPendente, Path.GetFileName(cimagens[ie])));
                                        }
                                        // Status 7 uses the same key; files in the OCR pending
                                        // folder keep the pending button on its validation label.
                                        SqlLiteDadosColetaEntrega.AlterarStatusColeta(cchComparacao1.ToUpper().Replace("_", " "), 7);
                                    }
                                }
                            }
                            else
                            {
                                ClasseAssessoria.possuiInternet = false;
                                confirmouOCR = false;
                            }
                            // Example: with four files, the bar reads 25 after the first, and
                            // images of the second file show 26; the value is capped at 100.
                            cPercentualImagens = cPercentualArquivos + 1;
                            if (cPercentualImagens > 100)
                                cPercentualImagens = 100;
                            progressS3.PercentComplete = cPercentualImagens;
                            await Task.Delay(500);
                        }
                    }
                    // Per-file percentage, truncated: i = 0 with three files gives 33.33, which
                    // becomes 33; if the image value is already higher, one more than it is used,
                    // capped at 100.
                    decimal percentual = ((i + 1) / (decimal)ArquivosEnviar.Length) * 100;
                    percentual = Math.Truncate(percentual);
                    cPercentualArquivos = (int)percentual;
                    if (cPercentualImagens > cPercentualArquivos)
                        cPercentualArquivos = cPercentualImagens + 1;
                    if (cPercentualArquivos > 100)
                        cPercentualArquivos = 100;
                    progressS3.PercentComplete = cPercentualArquivos;
                    await Task.Delay(500);
                }
            }
            return cRetorno;
        }

        /// <summary>
        /// Uploads every file in the work folder to S3, reporting whether each upload succeeded;
        /// the static WorkFuncionando flag makes an overlapping call return true at once without
        /// uploading.
        /// </summary>
        public static async Task<bool> transmitependendias(String statusocr = "", bool verificouOCR = true)
        {
            if (ClasseAssessoria.WorkFuncionando)
            {
                return true;
            }
            else
                ClasseAssessoria.WorkFuncionando = true;
            bool transmitiuTodasasImagens = true;
            // Runs before the work folder is listed, so files it moves there are part of this
            // pass.
            PostDados.MoveTodosArquivosEnviarParaWork();
            try
            {
                var chave = ClasseAssessoria.getchave();
                // With no key, the flag is cleared and true is returned with nothing sent.
                if ((chave == null) || (chave.Length == 0))
                {
                    ClasseAssessoria.WorkFuncionando = false;
                    return true;
                }
                var accessKey = ClasseAssessoria.getaccessKey();
                var secretKey = ClasseAssessoria.getsecretKey();

                DirectoryInfo dcaminho = new DirectoryInfo(Paramsettings.cPastaEnviarWork);
                var ArquivosEnviar = dcaminho.GetFiles("*.*");

                // Files are uploaded in case-insensitive name order.
                Array.Sort(ArquivosEnviar, (x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name)); //Ordenando pelo nome do arquivo

                using (var progressS3 = UserDialogs.Instance.Progress("Transmitindo Documentos Pendentes"))
                {
                    await Task.Delay(500);
                    if (ArquivosEnviar.Length > 0)
                    {
                        // The client uses the US East 1 region and keys from ClasseAssessoria, and
                        // it is disposed after the loop.
                        Amazon.S3.AmazonS3Config oConfig = new Amazon.S3.AmazonS3Config();
                        oConfig.RegionEndpoint = Amazon.RegionEndpoint.USEast1;
                        using (var s3Client = new Amazon.S3.AmazonS3Client(accessKey, secretKey, oConfig))
                        {
                            for (int i = 0; i < ArquivosEnviar.Length; i++)
                            {
                                
                                // A false result from any file makes the overall result false, but
                                // the loop still goes on with the remaining files.
                                if (!PostDados.s3trasmite(Path.Combine(Paramsettings.cPastaEnviarWork, ArquivosEnviar[i].Name), s3Client, verificouOCR))
                                {
                                    transmitiuTodasasImagens = false;
                                }


                                // Example: four files move the bar to 25, 50, 75 and 100.
                                decimal percentual = ((i + 1) / (decimal)ArquivosEnviar.Length) * 100;
                                percentual = Math.Truncate(percentual);

                                progressS3.PercentComplete = (int)percentual;
                                await Task.Delay(500);
                            }
                        }
                    }
                    else
                    {
                        // An empty folder shows a full bar briefly before the dialog closes.
                        progressS3.PercentComplete = 100;
                        await Task.Delay(500);
                    }
                }

            }
            catch
            {
                // Any exception makes the result false; the flag is cleared after the catch, so
                // later calls are not blocked.
                transmitiuTodasasImagens = false;
            }
            ClasseAssessoria.WorkFuncionando = false;
            return transmitiuTodasasImagens;
        }

        /// <summary>
        /// Opens the redo page for the first document returned by GetDadosDocumentos; ddoc[0]
        /// throws when that list is empty.
        /// </summary>
        async void refazerentrega_Clicked(System.Object sender, System.EventArgs e)
        {
            var ddoc = SqlLiteDadosColeta.GetDadosDocumentos();
            // Loads that document's collection/delivery records with the arguments 3 and 999 to
            // pass to the redo page.
            var cDadosEmTransito = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(ddoc[0].cIdDocumento, 3, 999);

            if (Xamarin.Essentials.MainThread.IsMainThread)
                await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.RefazerColetaFinalizadaAux(ddoc[0].cIdDocumento, ddoc[0].cIdPasta,
                                                                                                                        ddoc[0].cNomeDocumento, null, cDadosEmTransito, 0, 0,
                                                                                                                        false, "Coleta"), false).ConfigureAwait(true);
            else
                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PushAsync(new ixreNia.RefazerColetaFinalizadaAux(ddoc[0].cIdDocumento, ddoc[0].cIdPasta,
                                                                                                                        ddoc[0].cNomeDocumento, null, cDadosEmTransito, 0, 0,
                                                                                                                        false, "Coleta"), false).ConfigureAwait(true));
        }

        void video_Clicked()
        {
            // Placeholder for the tutorial item, showing an alert only.
            Device.BeginInvokeOnMainThread(async () => await UserDialogs.Instance.AlertAsync("Disponível em breve", "PASSO A PASSO", "FECHAR"));
        }

        async static void suporte_Clicked()
        {
            // SendEmail's boolean result decides the outcome; false shows the failure alert on the
            // main thread.
            if(!await ixreNia.Classes.emailclass.SendEmail())
                Device.BeginInvokeOnMainThread(async () =>
                await UserDialogs.Instance.AlertAsync("Não foi possível enviar sua solicitação", "Abertura de Chamado", "FECHAR"));
        }

        void BackLayerStateChanged(object sender, EventArgs e)
        {
            // The title follows the back layer: the menu title when it is revealed, the
            // document-type title otherwise.
            if (IsBackLayerRevealed)
            {
                ctitulo.Text = "   Menu de Opções";
            }
            else
            {
                ctitulo.Text = "   Tipos de Documentos";
            }
        }

        /// <summary>
        /// Runs each time the page shows, including returns from pages it pushed, and resets the
        /// state a successful tap left behind.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // Clearing the selection lets the same item be tapped again.
            lsDoc.SelectedItem = null;


            // The update button shows only while the marker file exists, and atualizarapp_Clicked
            // deletes that file.
            if (System.IO.File.Exists(Path.Combine(Paramsettings.cPastaAtualizacao, "atualizar.sim")))
            {
                batualizarapp.IsVisible = true;
            }
            else
            {
                batualizarapp.IsVisible = false;
            }

            // A revealed back layer is closed and the title reset, so the page always reopens on
            // the document list.
            if (IsBackLayerRevealed)
            {
                ctitulo.Text = "   Tipos de Documentos";
                IsBackLayerRevealed = false;
            }
            lsDoc.IsEnabled = true;
            // The handlers are added here and removed in OnDisappearing, so each appearance adds
            // one subscription.
            lsDoc.ItemTapped += lsDoc_ItemTapped;
            lsMenu.ItemTapped += lsMenu_ItemTapped;

            List<DadosColetaEntrega> cDadosEmEmbarcada = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(-1, 0, 999);
            // Counts records for status 0 (embarked) and status 1 (in transit), which feed the
            // two-line summary, for example "2 ENTREGA/COLETA EMBARCADAS\n5 EM TRÂNSITO".
            List<DadosColetaEntrega> cDadosEmTransito = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(-1, 1, 999); //Emtransito

            MyStringProperty = cDadosEmEmbarcada.Count.ToString().Trim() + " ENTREGA/COLETA EMBARCADAS\n" + cDadosEmTransito.Count.ToString().Trim() + " EM TRÂNSITO";

            ajustabotaopendencia();

            // ctapped is cleared before the permission check is awaited; until that check
            // finishes, taps use the previous cpermissoes value.
            ctapped = false;
            cpermissoes = await ClasseAssessoria.Verificapermissao();
        }

        /// <summary>
        /// Sets the pending button from folder contents in priority order: any file in the OCR
        /// error or OCR pending folder gives the validation label, any file in the work folder
        /// gives the send label, and otherwise the no-pending label.
        /// </summary>
        private void ajustabotaopendencia()
        {
            DirectoryInfo dcaminhoOCR = new DirectoryInfo(Paramsettings.cPastaErroOCR);
            var ArquivosOCR = dcaminhoOCR.GetFiles("*.*");
            DirectoryInfo dcaminhoSemRef = new DirectoryInfo(Paramsettings.cPastaOCRPendente);
            var ArquivosOCRSemRef = dcaminhoSemRef.GetFiles("*.*");
            if (ArquivosOCR.Length != 0 || ArquivosOCRSemRef.Length != 0)
            {
                // pendencias_Clicked compares against this exact text to choose the validation
                // path, so the two strings must stay identical.
                bpendencias.Text = "PENDÊNCIAS - VALIDAÇÃO DE DOCUMENTOS";
                bpendencias.BorderColor = Xamarin.Forms.Color.DarkRed;
                bpendencias.ImageSource = "ocrerroleitura.png";
                bpendencias.BackgroundColor = Color.LightYellow;
                bpendencias.TextColor = Color.Black;
            }
            else
            {
                DirectoryInfo dcaminho = new DirectoryInfo(Paramsettings.cPastaEnviarWork);
                var ArquivosEnviar = dcaminho.GetFiles("*.*");
                if (ArquivosEnviar.Length != 0)
                {
                    bpendencias.Text = "PENDÊNCIAS - EXISTEM ARQUIVOS A SEREM ENVIADOS";
                    bpendencias.BorderColor = Xamarin.Forms.Color.DarkRed;
                    bpendencias.ImageSource = "ocorrencia50x50.png";
                    bpendencias.BackgroundColor = Color.LightYellow;
                    bpendencias.TextColor = Color.Black;
                }
                else
                {
                    bpendencias.Text = "NÃO EXISTEM PENDÊNCIAS DE ENVIO DE ARQUIVOS";
                    bpendencias.BorderColor = Xamarin.Forms.Color.DarkBlue;
                    bpendencias.ImageSource = "confirmacamera2.png";
                    bpendencias.BackgroundColor = Color.DarkBlue;
                    bpendencias.TextColor = Color.White;
                }
            }
        }

        protected override void OnDisappearing()
        {
            // Removing the handlers and disabling the list stops taps while another page covers
            // this one.
            base.OnDisappearing();
            lsMenu.ItemTapped -= lsMenu_ItemTapped;
            lsDoc.IsEnabled = false;
            lsDoc.ItemTapped -= lsDoc_ItemTapped;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so this page cannot be left that
            // way.
            return true;
        }
    }
}
