using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ixreNia.Droid;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The deliveries in transit: their address, their close-out with the receipt photo, and Refazer.</summary>
    [Collection(Sozinho.Nome)]
    public class EntregaTests
    {
        static void Toca(string cInicio, string cEspera = null) => Phone.Send("tap " + Phone.Numero(cEspera == null ? Phone.Screen : Phone.WaitFor(cEspera), cInicio));

        // A phone registered with the key, with the invoices in transit to the same address, on the Em Trânsito tab.
        static async Task EmTransito(string cChave, params string[] cNotas)
        {
            Assert.True(Ambiente.CriaBancoePastas());
            await ChavesSeguranca.chave(cChave);
            await ChavesSeguranca.cliente("1001");
            await ChavesSeguranca.cnpjcliente("11222333000181");
            GetDados.InsertListaDocumentos(await GetDados.GetDocumentos("1001"));
            GetDados.GetAllDadosMetadados(await GetDados.GetDadosDocumentosAPI("1001", "101"), "101");
            SqlLiteDadosOcorrencia.LimpaDadosOcorrencia("101");
            GetDados.InsertOcorrencias(await GetDados.GetOcorrencias("1001", "101"));
            foreach (string cNota in cNotas)
                SqlLiteDadosColetaEntrega.InserirDadosColeta("{\"NUMERO_NOTA\":\"" + cNota + "\"}", 101, 11, 1, "CEP 01310-100 100-");
            Phone.Launch(typeof(MainActivity));
            Phone.WaitFor("► ENTREGA NOTA FISCAL");
            Phone.Send("pick 3 0");
            Phone.WaitFor("[Em Trânsito]");
        }

        // The receipt as the camera sees it: the invoice number printed on it.
        static string Canhoto(string cNota)
        {
            string cFoto = Path.Combine(TestPhone.Home, "canhoto" + cNota + ".jpg");
            using (var cBitmap = new SKBitmap(1200, 600))
            using (var cTela = new SKCanvas(cBitmap))
            using (var cPincel = new SKPaint { Color = SKColors.Black, TextSize = 60, IsAntialias = true, Typeface = SKTypeface.FromFamilyName("DejaVu Sans") })
            {
                cTela.Clear(SKColors.White);
                cTela.DrawText("CANHOTO NF-e No " + cNota, 60, 300, cPincel);
                using (var cImagem = SKImage.FromBitmap(cBitmap))
                    File.WriteAllBytes(cFoto, cImagem.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            }
            return cFoto;
        }

        static JObject Registro(string cPasta) => JObject.Parse(File.ReadAllText(Directory.GetFiles(cPasta, "*.json").Single()));

        static void Limpa()
        {
            foreach (string cPasta in new[] { Paramsettings.cPastaEnviar, Paramsettings.cPastaEnviarWork, Paramsettings.cPastaErroOCR })
                foreach (string cArquivo in Directory.GetFiles(cPasta))
                    File.Delete(cArquivo);
            ClasseAssessoria.possuiInternet = false;
            Phone.Send("camera");
            ChavesSeguranca.removeTodasChaves();
        }

        [Fact]
        public async Task CepConhecidoPreencheOEnderecoEConfirmaEnfileiraEOfereceOMapa()
        {
            await EmTransito("TESTE1", "4711");
            ClasseAssessoria.possuiInternet = true; // as the worker's last run left it
            try
            {
                Toca("button: Alterar o Endereço");
                Phone.Send("type " + Phone.Numero(Phone.WaitFor("== ConfirmaEndereco"), "entry: \"\"  (CEP)") + " 01310100");
                Phone.Send("type " + Phone.Numero(Phone.WaitFor("Bela Vista"), "entry: \"\"") + " 100");
                Toca("button: Confirma");
                Phone.WaitFor("Deseja abrir o Navegador");
                Phone.Send("answer Não");
                Assert.Equal("AVENIDA PAULISTA DE 612 A 1510 - LADO PAR, 100-BELA VISTA-SAO PAULO-SP- CEP 01310100", (string)Registro(Paramsettings.cPastaEnviarWork)["dadosintegracao"][0]["endereco"]);
                Assert.Equal("AVENIDA PAULISTA DE 612 A 1510 - LADO PAR 100-BELA VISTA-SAO PAULO-SP- CEP 01310100", SqlLiteDadosColetaEntrega.GetEnderecoemTransito(101));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task SemInternetOEnderecoVemDoCepDigitado()
        {
            await EmTransito("TESTE1", "4711");
            try
            {
                Toca("button: Alterar o Endereço");
                string cTela = Phone.WaitFor("== SocilitaCEP");
                Phone.Send("type " + Phone.Numero(cTela, "entry: \"\"  (CEP)") + " 01310100");
                Phone.Send("type " + Phone.Numero(cTela, "entry: \"\"  (Número)") + " 200");
                Toca("button: Confirma");
                Assert.Contains("-: CEP 01310-100 200-", Phone.WaitFor("-: CEP 01310-100 200-"));
                Assert.Equal("CEP 01310-100, 200-", (string)Registro(Paramsettings.cPastaEnviarWork)["dadosintegracao"][0]["endereco"]);
                Assert.Equal("CEP 01310-100 200-", SqlLiteDadosColetaEntrega.GetEnderecoemTransito(101));
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task FinalizarComCanhotoValidadoVaiARealizadasESegundoErroFicaPendenteDeOCR()
        {
            await EmTransito("UM76KB", "4711", "4712");
            ClasseAssessoria.possuiInternet = true;
            void Fotografa(string cNota)
            {
                Phone.Send("camera " + Canhoto(cNota));
                Toca("button: FOTO DO COMPROVANTE DE ENTREGA", "button: FOTO DO COMPROVANTE DE ENTREGA");
                Toca("button: FECHAR", "-- popup AlertaCustom1");
            }
            void Finaliza()
            {
                Phone.WaitFor("tool: <- (back arrow)", 40);
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " Maria Souza");
                Phone.Send("type " + Phone.Numero(Phone.Screen, "entry: \"\"") + " 123456789");
                Toca("button: FINALIZAR");
            }
            try
            {
                Toca("button: Finalizar a Entrega");
                Toca("button: Entrega/Coleta SEM Ocorrência", "== RegistroEntrega");
                Toca("tap: [ ] | NUMERO_NOTA: 4711", "button: Confirma");
                Toca("button: Confirma");
                Fotografa("4711");
                Phone.WaitFor("DOCUMENTO VALIDADO", 40);
                Finaliza();
                Phone.WaitFor("EXISTE(M) 1 ENTREGAS/COLETAS");
                var cValidado = Registro(Paramsettings.cPastaEnviarWork);
                Assert.Equal("APROVADO OCR", (string)cValidado["statusImagem"]);
                Assert.Equal("4711", (string)cValidado["dadosindexacao"].Single()["numero_nota"]);
                Assert.EndsWith("cnt.webp", (string)cValidado["imagens"].Single());

                Toca("button: Entrega/Coleta SEM Ocorrência");
                Toca("button: Confirma", "NUMERO_NOTA: 4712");
                Fotografa("999888");
                Phone.WaitFor("TENTAR NOVAMENTE (2 DE 2)", 40);
                Phone.Send("answer TENTAR NOVAMENTE (2 DE 2)");
                Toca("button: FECHAR", "ocrerroleitura.png");
                Finaliza();
                Phone.WaitFor("[Embarcados]");
                Assert.Equal("PENDENTE", (string)Registro(Paramsettings.cPastaErroOCR)["statusImagem"]);
                Assert.Equal("{\"NUMERO_NOTA\":\"4711\"}", SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 3).Single().jsonColeta);
                Assert.Equal("{\"NUMERO_NOTA\":\"4712\"}", SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 7).Single().jsonColeta);
            }
            finally
            {
                Limpa();
            }
        }

        [Fact]
        public async Task RefazerLevaARealizadaDeVoltaAoTransito()
        {
            await ListaDocumentosTests.Registrado();
            try
            {
                Phone.Launch(typeof(MainActivity));
                Toca("button: REFAZER ENTREGA/COLETA", "► ENTREGA NOTA FISCAL");
                Toca("button: FECHAR", "-- popup AlertaCustom1");
                Toca("tap: [ ] | NUMERO_NOTA: 4799");
                Toca("button: Refazer a Entrega/Coleta");
                string cTela = Phone.WaitFor("[Em Trânsito]");
                Assert.Contains("NUMERO_NOTA: 4799", cTela);
                Assert.Contains("NUMERO_NOTA: 4712", cTela);
                Assert.Empty(SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(101, 3));
            }
            finally
            {
                ChavesSeguranca.removeTodasChaves();
            }
        }
    }
}
