// Stand-in for Syncfusion.Core.XForms' SfTextInputLayout: an input with its hint above it and, on error, its error text below.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>How the input's container is drawn.</summary>
    public enum ContainerType
    {
        Filled,
    }

    /// <summary>A hint label, the input view, and an error label shown only while HasError is set.</summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        readonly Label cDica = new Label();
        readonly Label cErro = new Label { IsVisible = false };
        readonly StackLayout cPilha;
        View cEntrada;

        public SfTextInputLayout()
        {
            cPilha = new StackLayout { Spacing = 0, Children = { cDica, cErro } };
            Content = cPilha;
        }

        public string Hint { get => cDica.Text; set => cDica.Text = value; }

        public View InputView
        {
            get => cEntrada;
            set
            {
                if (cEntrada != null)
                    cPilha.Children.Remove(cEntrada);
                cEntrada = value;
                if (value != null)
                    cPilha.Children.Insert(1, value);
            }
        }

        public string ErrorText { get => cErro.Text; set => cErro.Text = value; }

        public Color ErrorColor { get => cErro.TextColor; set => cErro.TextColor = value; }

        public bool HasError { get => cErro.IsVisible; set => cErro.IsVisible = value; }

        public ContainerType ContainerType { get; set; }

        public Color ContainerBackgroundColor { get; set; }

        public Color FocusedColor { get; set; }

        public double OutlineCornerRadius { get; set; }

        public string HelperText { get; set; }

        public bool ShowHelperText { get; set; }

        public bool ShowCharCount { get; set; }

        public int CharMaxLength { get; set; }
    }
}
