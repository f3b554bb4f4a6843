using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace ixreNia.Tests
{
    /// <summary>
    /// The phone's screen for the tests: one main thread for the test process, activities started on it, and the
    /// console screen's commands and output. Tests that use it belong to the collection Sozinho.Nome.
    /// </summary>
    public static class Phone
    {
        static readonly StringWriter printed = new StringWriter();
        static readonly TextWriter output = TextWriter.Synchronized(printed);

        static Phone()
        {
            // As on the phone, the app's assemblies are loaded at start (Forms looks in them for its registrations).
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is FileNotFoundException) { }
            }
            ConsoleScreen.Output = output;
            using var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                Looper.PrepareMainLooper();
                ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = "main" }.Start();
            ready.Wait();
            Run(ConsoleScreen.Attach);
        }

        /// <summary>Everything the screen printed so far.</summary>
        public static string Printed
        {
            get
            {
                lock (output)
                {
                    return printed.ToString();
                }
            }
        }

        /// <summary>The screen printed last.</summary>
        public static string Screen
        {
            get
            {
                string all = Printed;
                int start = all.LastIndexOf("\n== ", StringComparison.Ordinal);
                return start < 0 ? "" : all.Substring(start + 1);
            }
        }

        /// <summary>Runs the action on the main thread and returns when the main thread is idle again.</summary>
        public static void Run(Action action)
        {
            Exception error = null;
            new Handler(Looper.MainLooper).Post(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            ConsoleScreen.WaitIdle();
            if (error != null)
            {
                throw new InvalidOperationException("Failed on the main thread", error);
            }
        }

        /// <summary>Closes what is on the screen and starts the activity as the launcher would.</summary>
        public static void Launch(Type activity)
        {
            Run(() =>
            {
                ConsoleScreen.Clear();
                foreach (var running in ActivityThread.Stack)
                {
                    running.Finish();
                }
                Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, activity));
            });
        }

        static Func<Xamarin.Forms.Page> pagina;

        /// <summary>Shows the page as the main page of a plain Forms application (no App), in an activity of the tests.</summary>
        public static void Show(Func<Xamarin.Forms.Page> page)
        {
            pagina = page;
            Launch(typeof(PageActivity));
        }

        sealed class PageActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
                LoadApplication(new Xamarin.Forms.Application { MainPage = pagina() });
            }
        }

        /// <summary>Sends a console command (as typed on standard input) and returns what the screen printed for it.</summary>
        public static string Send(string command)
        {
            int mark = Printed.Length;
            ConsoleScreen.Send(command);
            return Printed.Substring(mark);
        }

        /// <summary>The number of the element whose line on the screen starts with the text.</summary>
        public static string Numero(string tela, string inicio) =>
            Regex.Match(tela, @"^\[(\d+)\] " + Regex.Escape(inicio), RegexOptions.Multiline).Groups[1].Value;

        /// <summary>Waits (10 s at most) until the screen shows the text; returns the screen.</summary>
        public static string WaitFor(string text, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!Screen.Contains(text) && clock.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(50);
                ConsoleScreen.WaitIdle();
            }
            return Screen;
        }
    }
}
