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

        [ModuleInitializer]
        internal static void Prepare()
        {
            Home = Path.Combine(Path.GetTempPath(), "ixreNia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
        }
    }
}
