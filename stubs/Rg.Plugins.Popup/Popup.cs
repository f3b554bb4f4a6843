// Stand-in for Rg.Plugins.Popup: popup pages shown over the current page on the console screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        internal static Context Contexto { get; private set; }

        /// <summary>Gives the library the context its popups show in; popups need it.</summary>
        public static void Init(Context context) => Contexto = context;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown over the current one.</summary>
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    /// <summary>Opens and closes popups on the main thread; the console screen has no animation.</summary>
    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> cPilha = new List<PopupPage>();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => cPilha;

        public Task PushAsync(PopupPage page, bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
        {
            if (Popup.Contexto == null)
            {
                throw new InvalidOperationException("You MUST call Rg.Plugins.Popup.Popup.Init() prior to using it.");
            }
            cPilha.Add(page);
            ConsoleScreen.ShowPage(page);
        });

        public Task PopAsync(bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
        {
            if (cPilha.Count == 0)
            {
                throw new IndexOutOfRangeException("No Page in PopupStack");
            }
            var cPagina = cPilha[cPilha.Count - 1];
            cPilha.RemoveAt(cPilha.Count - 1);
            ConsoleScreen.HidePage(cPagina);
        });
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>The library's navigation extensions: the app imports the namespace and uses nothing from it.</summary>
    internal static class Namespace
    {
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>The library's animations: the app imports the namespace and uses nothing from it.</summary>
    internal static class Namespace
    {
    }
}
