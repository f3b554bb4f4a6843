/*
 * Shows a confirmation text and the current document's field values, captures a drawn signature,
 * and saves it as a JPEG in the temp folder. The constructor builds both texts from the metadata
 * list and the JSON values. The save handler writes the signature PNG to a temp file and combines
 * "assinatura.jpg" with it through Imagem. It then replaces that file with the JPEG, raises
 * FotoAssinatura with the path (or "" on failure) and pops the page. cTapped blocks repeated saves
 * until the page reappears or a missing signature resets it.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class  Assinatura: ContentPage
    {


        public event EventHandler<string> FotoAssinatura;
        bool cTapped;
        public Assinatura(List<string>DadosdoList, string cTipoOcorrencia, int cDocumentoAtivo,  List<DadosMetadados> cRetornoDoc)
        {
            InitializeComponent();
           // Only the first list entry is parsed. Values are read by the same index as
           // cRetornoDoc, so there must be at least as many values as fields.
           List<string>Dadosdo = JsonApoio.convertJsontoList(DadosdoList[0]);
            Title = "ASSINATURA";

  
            ToolbarItems.Add(new ToolbarItem { IconImageSource = "logoico.png", Order = ToolbarItemOrder.Primary });

            string cMetadados = "";
            for(int x = 0; x < cRetornoDoc.Count; x++)
            {
                // A newline goes only between entries, so two fields give "A: x" NEWLINE "B: y"
                // with no trailing newline.
                if (x < cRetornoDoc.Count - 1)
                {
                    cMetadados = cMetadados + cRetornoDoc[x].cNomeCampo + ": " + Dadosdo[x] + Environment.NewLine;
                }else
                {
                    cMetadados = cMetadados + cRetornoDoc[x].cNomeCampo + ": " + Dadosdo[x] ;
                }
            }


            


            // Drops the first five characters, so cTipoOcorrencia needs at least five. For
            // example, "12345ENTREGA REALIZADA" becomes "CONFIRMO: RECEBIMENTO REALIZADO".
            textoconfirmacao.Text = "CONFIRMO: " + ClasseAssessoria.Right(cTipoOcorrencia, cTipoOcorrencia.Length - 5).Replace("ENTREGA", "RECEBIMENTO").Replace("REALIZADA", "REALIZADO");
            dadosrecebimento.Text =cMetadados;


            BackgroundColor = Color.White;




            

        }

        async void bsalvarassinatura(object sender, EventArgs e)
        {
            // Ignores taps while an earlier save is still awaiting, so only one image is written
            // and one event raised.
            if (cTapped)
            {
                return;
            }
            cTapped = true;
            try
            {
                var stream = await signatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, false, true);
                if (stream == null)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("FAVOR ASSINAR O DOCUMENTO", "IMPORTANTE", "ASSINAR");
                    // Cleared so the user can sign and tap again.
                    cTapped = false;
                    return;
                }
                stream.Position = 0; //CRITICAL
                string paramimagem = System.IO.Path.Combine(Paramsettings.cPastaTemp, ClasseAssessoria.getComplementoGuid() + Guid.NewGuid().ToString() + ".cnt");

                using (var fileStream = System.IO.File.Create(paramimagem))
                {
                    CopyStream(stream, fileStream);

                }
                //câmera falhava, limpando memória ao finalizar o uso 
                stream.Flush();
                stream.Dispose();

                List<string> param = new List<string>();
                Imagem.CreateBitmapFromText("Assinatura do Recebedor:");
                param.Add(System.IO.Path.Combine(Paramsettings.cPastaTemp, "assinatura.jpg"));
                param.Add(paramimagem);
                var map = Imagem.CombinaImagens(param);
                // The temporary PNG is deleted and its path reused for the combined JPEG, so
                // subscribers receive the final image path.
                System.IO.File.Delete(paramimagem);
                using (var data = map.Encode(SKEncodedImageFormat.Jpeg, 100))

                using (var outputstream = System.IO.File.OpenWrite(paramimagem))
                    data.SaveTo(outputstream);

                
                FotoAssinatura?.Invoke(this, paramimagem);
            }
            catch
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("FAVOR TENTAR NOVAMENTE", "AVISO", "FECHAR");
                // An empty string tells subscribers that no image was produced. The page is still
                // popped below.
                FotoAssinatura?.Invoke(this, "");
            }
                
            // Navigation must run on the UI thread, so a call from another thread is marshalled
            // there.
            if (MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PopAsync(false);
                
                
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {


                    await Application.Current.MainPage.Navigation.PopAsync(false);
                    
                });
            }

        }

        /// <summary>
        /// Copies in 8 KB chunks from the input's current position until Read returns 0. The output
        /// is neither flushed nor rewound.
        /// </summary>
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }

        void blimparassinatura(object sender, System.EventArgs e)
        {

            signatureView.Clear();


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Disables the content while hidden. OnAppearing re-enables it and clears cTapped,
            // allowing a fresh save.
            Content.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            cTapped = false;
            Content.IsEnabled = true;
        }
    }
}
