/*
 * Checks the in-app camera page end to end. A 2400×1800 JPEG is written and PHONE_CAMERA is
 * pointed at it, then a Camera2Horizontal page is pushed over the document list. A tap on its
 * camera view must hand back, through cImagemCapturada, a WebP 1600 pixels wide. The credential
 * and PHONE_CAMERA are cleared in finally, so later tests in the Sozinho collection start without
 * them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ixreNia.Droid;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The in-app camera page: a tap on the camera view captures through CameraDroid and the renderer.</summary>
    [Collection(Sozinho.Nome)]
    public class Camera2HorizontalTests
    {
        [Fact]
        public async Task ToqueNaCameraDevolveAFotoComprimida()
        {
            string cLente = Path.Combine(TestPhone.Home, "lente.jpg");
            // A blank bitmap is enough, since only the format and width of the result are checked.
            using (var cBitmap = new SKBitmap(2400, 1800))
            using (var cImagem = SKImage.FromBitmap(cBitmap))
                File.WriteAllBytes(cLente, cImagem.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            Environment.SetEnvironmentVariable("PHONE_CAMERA", cLente);
            await ChavesSeguranca.chave("TESTE1");
            string cDevolvida = null;
            try
            {
                Phone.Launch(typeof(MainActivity));
                Phone.WaitFor("== ListaDocumentos");
                // As MetadadosDocumentos.Capturar opens it.
                Phone.Run(() =>
                {
                    var cPagina = new Camera2Horizontal(0, "", false);
                    // cDevolvida is set only here; the polling loop below stops once it is
                    // non-null.
                    cPagina.cImagemCapturada += (s, e) => cDevolvida = e;
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(cPagina, false);
                });
                // Takes the digits just before the CameraDroid line, separated from it by non-word
                // characters, as the view's number for the tap command.
                string cCamera = Regex.Match(Phone.WaitFor("CameraView: CameraDroid"), @"(\d+)\W+CameraView: CameraDroid").Groups[1].Value;
                Phone.Run(() => { }); // the camera opens and sets up its session on the main thread
                Phone.Send("tap " + cCamera);
                var cRelogio = Stopwatch.StartNew();
                while (cDevolvida == null && cRelogio.Elapsed.TotalSeconds < 20)
                {
                    Thread.Sleep(50);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_CAMERA", null);
                ChavesSeguranca.removeTodasChaves();
            }
            using (var cFoto = SKCodec.Create(cDevolvida))
            {
                Assert.Equal(SKEncodedImageFormat.Webp, cFoto.EncodedFormat);
                // The source was 2400 wide and the capture comes back 1600 wide.
                Assert.Equal(1600, cFoto.Info.Width);
            }
        }
    }
}
