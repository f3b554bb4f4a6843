// Stand-in for Xamarin.Essentials' Email and Launcher: the screen tells what the phone would open.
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
            // Prints a notice and opens no mail app, unlike Essentials.
            Android.App.SystemUi.ShowNotice($"(the phone opens an e-mail to {string.Join(", ", message.To ?? new List<string>())}: \"{message.Subject}\")");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Android.App.SystemUi.ShowNotice($"(the phone opens {uri.OriginalString})");
            return Task.CompletedTask;
        }
    }
}
