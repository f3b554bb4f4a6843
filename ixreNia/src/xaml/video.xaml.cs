/*
 * Page built from its XAML with the logo in the toolbar; its content is disabled while the page is
 * hidden and enabled again when it appears, so it takes no input off screen.
 */
using Xamarin.Forms;

namespace ixreNia.xaml
{
    public partial class video : ContentPage
    {
        public video()
        {
            InitializeComponent();
            this.ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Content.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Content.IsEnabled = true;
        }
    }
}
