// Stand-in for Android.App's dialogs: an alert with a title, a message and buttons, shown on the phone's display.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object
    {
        readonly List<(string text, EventHandler<DialogClickEventArgs> handler)> buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();
        string title, message;

        AlertDialog()
        {
        }

        public void SetTitle(string title) => this.title = title;

        public void SetMessage(string message) => this.message = message;

        /// <summary>The dialog's (positive) button.</summary>
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => buttons.Add((text, handler));

        /// <summary>Shows the dialog; the button the user presses runs its handler on the main thread. Back dismisses it.</summary>
        public void Show()
        {
            var texts = buttons.Select(b => b.text).ToArray();
            // Queued on the main thread as the answer is taken, so the handler runs before the next command.
            SystemUi.ShowDialog(title, message, texts).ContinueWith(t =>
            {
                int which = Array.IndexOf(texts, t.Result);
                if (which >= 0)
                {
                    buttons[which].handler?.Invoke(this, new DialogClickEventArgs());
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public AlertDialog Create() => new AlertDialog();
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
    }
}
