// Stand-in for Syncfusion.SfTabView.XForms' SfTabView: the selected tab's content above a row of tappable tab headers.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode
    {
        ImageWithText,
    }

    public enum TabHeaderPosition
    {
        Bottom,
    }

    public enum SelectionIndicatorPosition
    {
        Fill,
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }

        public SelectionIndicatorPosition Position { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; internal set; }
    }

    /// <summary>One tab: its header (title and image) and the view shown while it is selected.</summary>
    public class SfTabItem : BindableObject
    {
        string cTitulo;
        ImageSource cImagem;
        View cConteudo;

        public string Title { get => cTitulo; set { cTitulo = value; OnPropertyChanged(); } }

        public ImageSource ImageSource { get => cImagem; set { cImagem = value; OnPropertyChanged(); } }

        public View Content { get => cConteudo; set { cConteudo = value; OnPropertyChanged(); } }

        public Color TitleFontColor { get; set; }

        public Color SelectionColor { get; set; }

        public double TitleFontSize { get; set; }

        public FontAttributes TitleFontAttributes { get; set; }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    /// <summary>
    /// Shows Items[SelectedIndex].Content and one header button per item, the selected one in brackets;
    /// tapping a header selects it. SelectionChanged is raised when SelectedIndex changes.
    /// </summary>
    public class SfTabView : ContentView
    {
        readonly ContentView cConteudo = new ContentView();
        readonly Grid cCabecalhos = new Grid();
        TabItemCollection cItens;
        int cSelecionado;

        public SfTabView()
        {
            Content = new StackLayout { Children = { cConteudo, cCabecalhos } };
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public TabItemCollection Items
        {
            get => cItens;
            set
            {
                cItens = value;
                // Only the items present when Items is set are watched, so an item added to the
                // collection later is not drawn until Items is set again. Syncfusion's tab view
                // follows changes to its item collection.
                foreach (SfTabItem cItem in value)
                    cItem.PropertyChanged += (s, e) => Mostra();
                Mostra();
            }
        }

        public int SelectedIndex
        {
            get => cSelecionado;
            set
            {
                if (value == cSelecionado)
                    return;
                cSelecionado = value;
                Mostra();
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = value });
            }
        }

        /// <summary>
        /// VisibleHeaderCount is ignored and every header shares the row, while Syncfusion shows
        /// only that many headers and scrolls the rest.
        /// </summary>
        public int VisibleHeaderCount { get; set; }

        public TabDisplayMode DisplayMode { get; set; }

        public TabHeaderPosition TabHeaderPosition { get; set; }

        public Color TabHeaderBackgroundColor { get; set; }

        public double TabHeight { get; set; }

        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }

        void Mostra()
        {
            cCabecalhos.Children.Clear();
            for (int i = 0; cItens != null && i < cItens.Count; i++)
            {
                int cIndice = i;
                string cTitulo = i == cSelecionado ? "[" + cItens[i].Title + "]" : cItens[i].Title;
                var cBotao = new Button { Text = cTitulo, ImageSource = cItens[i].ImageSource, Command = new Command(() => SelectedIndex = cIndice) };
                cCabecalhos.Children.Add(cBotao, i, 0);
            }
            cConteudo.Content = cItens != null && cSelecionado >= 0 && cSelecionado < cItens.Count ? cItens[cSelecionado].Content : null;
        }
    }
}

namespace Syncfusion.SfTabView.XForms
{
    // The app imports this namespace and uses nothing from it.
    internal class SfTabViewRenderer
    {
    }
}
