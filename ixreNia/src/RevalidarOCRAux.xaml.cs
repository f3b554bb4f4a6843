/*
 * Each time the page appears, it puts a new ReavaliarOCR view inside the XAML-declared
 * conteudosolicitado layout, and it adds an icon-only secondary toolbar item when built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using System.Drawing;
using Xamarin.Essentials;
using SkiaSharp;
using ZXing.Net.Mobile.Forms;
using Syncfusion.SfBackdrop.XForms;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RevalidarOCRAux : ContentPage
    {


        public RevalidarOCRAux()
        {
            InitializeComponent();
                       
            ToolbarItem InicioBar = new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Secondary,

            };
            this.ToolbarItems.Add(InicioBar);

           


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();            
            // Clearing first leaves exactly one ReavaliarOCR child. Without it, each time the page
            // reappears it would stack another instance.
            conteudosolicitado.Children.Clear();
            conteudosolicitado.Children.Add(new ReavaliarOCR());

        }
    
    }
}
