/*
 * Camera capture and image preview for a page. fcamera2h picks a file extension, sets the shared
 * CameraTirandoFoto flag while a photo is taken, and passes the result, or "ERRO" on any capture
 * failure, to Camera2Retorno. VerImagem and AbrirImagemAtiva open the current image, imagemativa,
 * in VisualizarImagem2. VerImagem uses cTapped to ignore repeated taps while it runs.
 */
using System;
using Xamarin.Forms;
using PanCardView;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace ixreNia
{
  public partial class FinalizacaoSemOcorrencia : ContentPage
  {
    private async void AbrirImagemAtiva()
    {
      await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(imagemativa, 0), false).ConfigureAwait(true);
    }

    public async Task<bool> fcamera2h(int cmaisfotos)
    {
      try
      {
        extensao = ".tmp";
        // A cmaisfotos of 0 gives ".cnt"; any other value, such as 3, keeps ".tmp".
        if (cmaisfotos == 0)
        {
          extensao = ".cnt";
        }

        ClasseAssessoria.CameraTirandoFoto = true;

        string cretorno = "ERRO";

        try
        {
          if (Device.RuntimePlatform == Device.Android)
          {
            cretorno = await Imagem.LoadPhotoAsync(await Xamarin.Essentials.MediaPicker.CapturePhotoAsync(), extensao).ConfigureAwait(true);
          }
          else
          {
            cretorno = await Imagem.LoadPhotoAsync(await Xamarin.Essentials.MediaPicker.CapturePhotoAsync(), extensao).ConfigureAwait(true);
          }

        }
        catch
        {
          cretorno = "ERRO";
        }

        // Runs after the inner catch, so the flag is reset even when capture throws.
        ClasseAssessoria.CameraTirandoFoto = false;

        Camera2Retorno(cretorno);

        // Both paths return true, so the result does not report whether a photo was taken.
        return true;

      }
      catch
      {
        // Reached only if Camera2Retorno or the steps before capture throw; the toast is shown on
        // the main thread.
        Device.BeginInvokeOnMainThread(() =>
        {
          Acr.UserDialogs.ToastConfig toast = new Acr.UserDialogs.ToastConfig("POR FAVOR TENTAR NOVAMENTE");
          toast.BackgroundColor = System.Drawing.Color.DarkRed;
          toast.SetDuration(3000);
          UserDialogs.Instance.Toast(toast);
        });
      }

      return true;
    }

    //EVENTO DA ABA DADOS
    private async void VerImagem(object sender, EventArgs e)
    {
      if (cTapped)
        return;

      cTapped = true;


      // This placeholder name marks that no image has been captured yet.
      if (imagemativa == "imagemnaodisponivel.png")
      {

        cTapped = false;
        SfButton4.IsEnabled = true;

        Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert("NÃO EXISTE IMAGEM CAPTURADA", null, "FECHAR").ConfigureAwait(false));

        return;
      }

      SfButton0.BackgroundColor = Color.LightGray;
      SfButton0.IsEnabled = false;

      if (MainThread.IsMainThread)
      {
        await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(imagemativa, 0), false).ConfigureAwait(true);
      }
      else
      {
        // Off the main thread the push is only queued, so the button is re-enabled and cTapped
        // cleared before navigation finishes.
        Device.BeginInvokeOnMainThread(async () =>
        {
          await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(imagemativa, 0), false).ConfigureAwait(true);
        });
      }

      SfButton0.IsEnabled = true;
      SfButton0.BackgroundColor = Color.Transparent;
      cTapped = false;
    }
  }
}
