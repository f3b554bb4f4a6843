// Stand-in for Syncfusion.SfBadgeView.XForms' SfBadgeView: a badge label showing BadgeText.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public enum BadgeType
    {
        None,
    }

    public enum BadgeAlignment
    {
        Center,
    }

    public enum BadgePosition
    {
        TopLeft,
    }

    /// <summary>How the badge is drawn.</summary>
    public class BadgeSetting
    {
        public BadgeType BadgeType { get; set; }

        public Color BackgroundColor { get; set; }

        public Color TextColor { get; set; }

        public FontAttributes FontAttributes { get; set; }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get; set; }

        public CornerRadius CornerRadius { get; set; }

        public BadgeAlignment BadgeAlignment { get; set; }

        public BadgePosition BadgePosition { get; set; }
    }

    /// <summary>Shows its BadgeText in a label.</summary>
    public class SfBadgeView : ContentView
    {
        readonly Label cTexto = new Label();

        public SfBadgeView()
        {
            Content = cTexto;
        }

        public string BadgeText { get => cTexto.Text; set => cTexto.Text = value; }

        public BadgeSetting BadgeSettings { get; set; }
    }
}

namespace Syncfusion.XForms.Badge
{
    // The app imports this namespace and uses nothing from it.
    internal class BadgeIcon
    {
    }
}
