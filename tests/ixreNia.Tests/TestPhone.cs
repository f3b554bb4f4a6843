using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ixreNia.Tests
{
    /// <summary>
    /// The phone every test runs on: one data folder for the whole test process, set before any app
    /// code reads it (Paramsettings resolves MyDocuments once).
    /// </summary>
    public static class TestPhone
    {
        public static string Home { get; private set; }
        public static ixreNia.Server.StandInServer Server { get; private set; }

        [ModuleInitializer]
        internal static void Prepare()
        {
            Home = Path.Combine(Path.GetTempPath(), "ixreNia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            // The server stand-in, on free ports: the app's fixed addresses reach it through the proxy, S3 through its endpoint, over the phone's network link.
            Server = ixreNia.Server.StandInServer.Start(storage: Home + "-s3");
            Environment.SetEnvironmentVariable("HTTP_PROXY", Server.ProxyUrl);
            Environment.SetEnvironmentVariable("HTTPS_PROXY", Server.ProxyUrl);
            Environment.SetEnvironmentVariable("NO_PROXY", "127.0.0.1,localhost");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Server.S3Url);
            Environment.SetEnvironmentVariable("PHONE_GEOCODER", Server.ProxyUrl + "/geocoder");
            Android.Net.NetworkLink.Start();
        }
    }

    /// <summary>Tests that change the phone's settings or wipe its data folder run alone, after the others.</summary>
    [Xunit.CollectionDefinition(Sozinho.Nome, DisableParallelization = true)]
    public sealed class Sozinho
    {
        public const string Nome = "phone alone";
    }
}
