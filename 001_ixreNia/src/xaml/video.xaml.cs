using Xamarin.Forms;

namespace ixreNia.xaml
{
    public partial class video : ContentPage
    {
        public video()
        {
            InitializeComponent();
            var btnlimpar = new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(btnlimpar);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the page from taking input while it is hidden. OnAppearing enables it again.
            Content.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Content.IsEnabled = true;
        }
    }
}
