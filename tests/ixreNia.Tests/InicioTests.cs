/*
 * Starts the app with GPS reported off and ANDROID_ROOT set to /proc. It checks that both notices
 * appear over Login and that OK on the GPS notice opens the location settings. The two variables
 * are cleared in finally.
 */
using System;
using ixreNia.Droid;
using Xunit;

namespace ixreNia.Tests
{
    /// <summary>The program's start: MainActivity's prompts over App's first page (Login, with no stored key).</summary>
    [Collection(Sozinho.Nome)]
    public class InicioTests
    {
        [Fact]
        public void SemGPSESemEspacoAvisaEOKAbreOsAjustesDeLocalizacao()
        {
            ChavesSeguranca.removeTodasChaves();
            Environment.SetEnvironmentVariable("PHONE_GPS_ENABLED", "false");
            Environment.SetEnvironmentVariable("ANDROID_ROOT", "/proc"); // a volume with no free space
            try
            {
                Phone.Launch(typeof(MainActivity));
                string cTela = Phone.WaitFor("## ESPAÇO INDISPONÍVEL");
                Assert.Contains("## AVISO: Seu GPS não está ativado", cTela);
                // Both notices are stacked on one screen, which still begins with the Login page.
                Assert.StartsWith("== Login ", cTela);
                Phone.Send("answer ENTENDI");
                Assert.Contains("(the phone opens the location settings screen)", Phone.Send("answer OK"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_GPS_ENABLED", null);
                Environment.SetEnvironmentVariable("ANDROID_ROOT", null);
            }
        }
    }
}
