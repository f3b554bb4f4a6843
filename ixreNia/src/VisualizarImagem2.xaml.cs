/*
 * Shows one image file; its path is stored in a static field and set as the image source. On
 * disappearing, the page drops its image control, clears the FFImageLoading memory cache and
 * forces a full garbage collection to free image memory.
 */
using FFImageLoading;
using FFImageLoading.Cache;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ixreNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class VisualizarImagem2 : ContentPage
    {
        private static string imagemativa;

        public VisualizarImagem2(string cArquivo, int excluir = 0)
        {
            imagemativa = cArquivo;
            InitializeComponent();
            Title = "Imagem Capturada";

            this.ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            });
            BackgroundColor = Color.White;
            image.Source = imagemativa;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            image = null;
            ImageService.Instance.InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so that button never pops
            // this page.
            return true;
        }

    }
}
