/*
 * Each test runs a validator on fixed digit strings, pairing one accepted value with values that
 * differ from it in a single respect.
 */
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The checks the forms run on CPF, CNPJ, date and e-mail fields (masked values arrive as digits only).</summary>
    public class ConsistenciaTests
    {
        [Fact]
        public void CPFComDigitoErradoOuRepetidoERecusado()
        {
            // Changing only the final check digit, from 5 to 4, turns an accepted CPF into a
            // refused one. Eleven equal digits are refused as well.
            Assert.True(ConsistenciaValidacao.ValidarCPF("52998224725"));
            Assert.False(ConsistenciaValidacao.ValidarCPF("52998224724"));
            Assert.False(ConsistenciaValidacao.ValidarCPF("11111111111"));
        }

        [Fact]
        public void CNPJComDigitoErradoERecusado()
        {
            Assert.True(ConsistenciaValidacao.ValidarCNPJ("11222333000181"));
            Assert.False(ConsistenciaValidacao.ValidarCNPJ("11222333000182"));
        }

        [Fact]
        public void DataInexistenteOuIncompletaERecusada()
        {
            // The dates are ddMMyyyy. 29 February exists in the leap year 2024 but not in 2023,
            // and a string of seven digits is refused as incomplete.
            Assert.True(ConsistenciaValidacao.ValidaCampoData("29022024"));
            Assert.False(ConsistenciaValidacao.ValidaCampoData("29022023"));
            Assert.False(ConsistenciaValidacao.ValidaCampoData("2902202"));
        }

        [Fact]
        public void EmailSemDominioERecusado()
        {
            Assert.True(ConsistenciaValidacao.ValidaEmail("motorista@transportes.com.br"));
            Assert.False(ConsistenciaValidacao.ValidaEmail("motorista@transportes"));
        }
    }
}
