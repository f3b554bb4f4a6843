// Stand-in for Xamarin.Essentials' Email and Launcher: print what the phone would open.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[opens] e-mail to {string.Join(", ", message.To ?? new List<string>())}: \"{message.Subject}\"");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[opens] {uri.OriginalString}");
            return Task.CompletedTask;
        }
    }
}
