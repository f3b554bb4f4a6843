// Stand-in for Xamarin.Essentials.SecureStorage: the app's private key store, a file in the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string Arquivo => Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", "shared_prefs", "xamarin.essentials.securestorage.json");

        static Dictionary<string, string> Ler() => File.Exists(Arquivo)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Arquivo))
            : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                return Task.FromResult(Ler().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var chaves = Ler();
                chaves[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Arquivo));
                // Values are stored as plain JSON, unlike Essentials, which encrypts them with an
                // Android Keystore key.
                File.WriteAllText(Arquivo, JsonSerializer.Serialize(chaves));
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (gate)
            {
                File.Delete(Arquivo);
            }
        }
    }
}
