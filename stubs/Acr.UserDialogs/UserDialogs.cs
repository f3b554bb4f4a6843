// Stand-in for Acr.UserDialogs: alerts, confirms, toasts, loading and progress, shown on the console screen.
using System;
using System.Drawing;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        static IUserDialogs cInstancia;

        /// <summary>The dialogs of the activity given to Init; as on Android, none before it.</summary>
        public static IUserDialogs Instance => cInstancia ?? throw new ArgumentException("[Acr.UserDialogs] In android, you must call UserDialogs.Init(Activity) from your first activity");

        /// <summary>
        /// The activity is ignored and console dialogs are always built; the library instead uses
        /// the activity to show Android dialogs.
        /// </summary>
        public static void Init(Activity activity) => cInstancia = new DialogosDoConsole();
    }

    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);

        void Alert(AlertConfig config);

        Task AlertAsync(string message, string title = null, string okText = null);

        void Confirm(ConfirmConfig config);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        void Toast(ToastConfig cfg);

        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public interface IProgressDialog : IDisposable
    {
        int PercentComplete { get; set; }
    }

    public enum MaskType
    {
    }

    public enum ToastPosition
    {
        Bottom,
    }

    public class AlertConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public Action OnAction { get; set; }

        public AlertConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public AlertConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public AlertConfig SetOkText(string text)
        {
            OkText = text;
            return this;
        }

        public AlertConfig SetAction(Action action)
        {
            OnAction = action;
            return this;
        }
    }

    public class ConfirmConfig
    {
        public int? AndroidStyleId { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public Action<bool> OnAction { get; set; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public Color? BackgroundColor { get; set; }

        public ToastPosition? Position { get; set; }

        public TimeSpan Duration { get; set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }
    }

    /// <summary>The dialogs on the console screen: alerts and confirms wait for the user's answer.</summary>
    class DialogosDoConsole : IUserDialogs
    {
        public void Alert(string message, string title = null, string okText = null) => Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "Ok" });

        public async void Alert(AlertConfig config)
        {
            await ConsoleScreen.ShowDialog(config.Title, config.Message, config.OkText).ConfigureAwait(true);
            config.OnAction?.Invoke();
        }

        public Task AlertAsync(string message, string title = null, string okText = null) => ConsoleScreen.ShowDialog(title, message, okText ?? "Ok");

        public async void Confirm(ConfirmConfig config)
        {
            bool cOk = await ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText).ConfigureAwait(true);
            config.OnAction?.Invoke(cOk);
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            okText ??= "Ok";
            return await ConsoleScreen.ShowDialog(title, message, okText, cancelText ?? "Cancel").ConfigureAwait(true) == okText;
        }

        /// <summary>
        /// Only the message is printed: duration, colour and position are ignored, unlike the
        /// library's toast, which applies them.
        /// </summary>
        public void Toast(ToastConfig cfg) => ConsoleScreen.ShowNotice(cfg.Message);

        /// <summary>
        /// onCancel, cancelText and maskType are ignored, so no cancel button ever appears, unlike
        /// the library's loading dialog.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) => new Progresso(title, false, show);

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) => new Progresso(title, true, show);
    }

    /// <summary>A loading or progress line, shown until disposed.</summary>
    class Progresso : IProgressDialog
    {
        readonly IDisposable cLinha;

        public Progresso(string cTitulo, bool cMostraPercentual, bool cMostra)
        {
            if (cMostra)
            {
                cLinha = ConsoleScreen.ShowStatus(() => cMostraPercentual ? cTitulo + " " + PercentComplete + "%" : cTitulo);
            }
        }

        int cPercentual;

        public int PercentComplete
        {
            get => cPercentual;
            set
            {
                cPercentual = value;
                ConsoleScreen.Invalidate();
            }
        }

        public void Dispose() => cLinha?.Dispose();
    }
}
