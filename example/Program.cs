// The host's part: plays Android starting the app on this machine.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace ixreNia.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Paramsettings resolves MyDocuments once, and only to an existing $HOME/Documents.
            Directory.CreateDirectory(Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? ".", "Documents"));
            // The phone reaches the run's servers over its network link, which PHONE_NETWORK cuts.
            Android.Net.NetworkLink.Start();
            // Android loads the app's assemblies at start; Forms then finds their [assembly: Dependency] and renderers.
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is FileNotFoundException) { }
            }
            var launcher = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                Console.Error.WriteLine("No activity is marked MainLauncher.");
                return 1;
            }
            Looper.PrepareMainLooper();
            Application.Context.StartActivity(new Intent(Application.Context, launcher));
            ConsoleScreen.Run(Console.In);
            return 0;
        }

        static Type[] Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
        }
    }
}
