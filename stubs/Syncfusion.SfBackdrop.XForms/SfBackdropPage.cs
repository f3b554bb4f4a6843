// Stand-in for Syncfusion.SfBackdrop.XForms' SfBackdropPage: a page showing its front layer, or its back layer (the menu) while revealed.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Backdrop
{
    public class BackdropBackLayer : ContentView
    {
    }

    public class BackdropFrontLayer : ContentView
    {
    }

    /// <summary>
    /// Content is the back layer while IsBackLayerRevealed, else the front layer. A "Menu" toolbar item
    /// reveals or hides the back layer; each change raises BackLayerStateChanged.
    /// </summary>
    public class SfBackdropPage : ContentPage
    {
        BackdropBackLayer cTras;
        BackdropFrontLayer cFrente;
        bool cRevelada;

        public SfBackdropPage()
        {
            ToolbarItems.Add(new ToolbarItem { Text = "Menu", Command = new Command(() => IsBackLayerRevealed = !IsBackLayerRevealed) });
        }

        public event EventHandler BackLayerStateChanged;

        public BackdropBackLayer BackLayer { get => cTras; set { cTras = value; Mostra(); } }

        public BackdropFrontLayer FrontLayer { get => cFrente; set { cFrente = value; Mostra(); } }

        public bool IsBackLayerRevealed
        {
            get => cRevelada;
            set
            {
                if (value == cRevelada)
                    return;
                cRevelada = value;
                Mostra();
                BackLayerStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void Mostra()
        {
            Content = cRevelada ? cTras : (View)cFrente;
        }
    }
}

namespace Syncfusion.SfBackdrop.XForms
{
    // The app imports this namespace and uses nothing from it.
    internal class SfBackdropPageRenderer
    {
    }
}
