/*
 * Checks the signature step in two ways. CombinaImagens must stack pictures top to bottom. A
 * delivery is also driven through the phone's screen with Toca, Phone.Send and Phone.WaitFor:
 * saving an empty pad brings up a warning, and after a stroke is drawn the record in
 * cPastaEnviarWork carries the normal-delivery occurrence and a single image. The class is in the
 * Sozinho collection, and EntregaTests.Limpa runs in finally.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The receiver's signature, asked when a delivery of an account with the signature step is finished.</summary>
    [Collection(Sozinho.Nome)]
    public class AssinaturaLeitorTests
    {
        [Fact]
        public void ImagensCombinadasFicamUmaAbaixoDaOutra()
        {
            var cCores = new[] { SKColors.Red, SKColors.Lime, SKColors.Blue };
            var cArquivos = cCores.Select((c, i) => Path.Combine(TestPhone.Home, "combina" + i + ".png")).ToList();
            for (int i = 0; i < cCores.Length; i++)
            {
                using (var cBitmap = new SKBitmap(20, 10))
                {
                    cBitmap.Erase(cCores[i]);
                    File.WriteAllBytes(cArquivos[i], SKImage.FromBitmap(cBitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
                }
            }
            using (var cCombinada = SKBitmap.FromImage(Imagem.CombinaImagens(cArquivos)))
            {
                // Each picture is 20×10, so y 5, 15 and 25 fall in the middle of the first, second
                // and third bands. The expected colours are red, lime and blue in that order.
                Assert.Equal(cCores, new[] { 5, 15, 25 }.Select(y => cCombinada.GetPixel(5, y)));
            }
        }

        [Fact]
        public async Task AssinaturaEmBrancoPedeAssinarETracoVaiNoRegistroDaEntrega()
        {
            await EntregaTests.EmTransito("DU76KB", true, "4711");
            try
            {
                EntregaTests.Toca("button: Finalizar a Entrega");
                EntregaTests.Toca("button: Entrega/Coleta SEM Ocorrência", "== RegistroEntrega");
                EntregaTests.Toca("tap: [ ] | NUMERO NOTA: 4711", "button: Confirma");
                EntregaTests.Toca("button: Confirma");
                EntregaTests.Toca("button: ASSINATURA DO RECEBEDOR", "button: ASSINATURA DO RECEBEDOR");
                EntregaTests.Toca("button: Salvar", "== Assinatura");
                // Saving a pad with no stroke must show this warning before anything else happens.
                Assert.Contains("## IMPORTANTE: FAVOR ASSINAR O DOCUMENTO", Phone.WaitFor("FAVOR ASSINAR"));
                Phone.Send("answer ASSINAR");
                // The pad is found by its number on the current screen, and the stroke is drawn on
                // it.
                Phone.Send("sign " + Phone.Numero(Phone.Screen, "SignaturePadView"));
                EntregaTests.Toca("button: Salvar");
                string cTela = Phone.WaitFor(".cnt");
                // Each call types into the first empty entry. Once the name is typed, that entry
                // is no longer empty, so the next call reaches the following one.
                Phone.Send("type " + Phone.Numero(cTela, "entry: \"\"") + " Maria Souza");
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " 123456789");
                EntregaTests.Toca("button: FINALIZAR");
                Phone.WaitFor("[Embarcados]");
                var cRegistro = EntregaTests.Registro(Paramsettings.cPastaEnviarWork);
                Assert.Equal("01 - ENTREGA REALIZADA NORMALMENTE", (string)cRegistro["dadosintegracao"][0]["tipoocorrencia"]);
                using (var cImagem = SKBitmap.Decode(Path.Combine(Paramsettings.cPastaEnviarWork, (string)cRegistro["imagens"].Single())))
                {
                    Assert.True(cImagem.Height > 200, "caption stacked over the 200-high pad");
                    // A strongly blue pixel shows that the drawn stroke made it into the saved
                    // image.
                    Assert.Contains(cImagem.Pixels, p => p.Blue > 100 && p.Red < 60 && p.Green < 60);
                }
            }
            finally
            {
                EntregaTests.Limpa();
            }
        }
    }
}
