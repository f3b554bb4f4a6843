using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The app's API calls (GetDados) against the server stand-in that TestPhone starts.</summary>
    [Collection(Sozinho.Nome)]
    public class ServidorTests
    {
        [Fact]
        public async Task CepDesconhecidoEhORegistroNaoExisteQueConfirmaEnderecoCompara()
        {
            await ChavesSeguranca.cliente("1001");
            dynamic cEndereco = JsonConvert.DeserializeObject<dynamic>(await GetDados.GetEnderecoCompleto("01310100"));
            Assert.Equal("Avenida Paulista", (string)cEndereco.logradouro);
            Assert.Equal(await MensagensAPI.RegistroNaoExiste(), await GetDados.GetEnderecoCompleto("99999999"));
        }
    }
}
