// Stand-in for PanCardView's CardsView and CarouselView: a carousel that shows one card of its items at a time.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using PanCardView.Controls;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Shows the item at SelectedIndex (each item is the card's view) in its first child; the
    /// controls added after it (indicators, arrows) follow the shown card.
    /// </summary>
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).TrocaItens(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0,
            propertyChanged: (b, o, n) => ((CardsView)b).Mostra());

        readonly ContentView cCartao = new ContentView();

        public CardsView()
        {
            Children.Add(cCartao);
        }

        public event System.EventHandler<ItemAppearedEventArgs> ItemAppeared;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        internal int Quantidade => ItemsSource?.Cast<object>().Count() ?? 0;

        void TrocaItens(INotifyCollectionChanged cAntiga, INotifyCollectionChanged cNova)
        {
            if (cAntiga != null)
            {
                cAntiga.CollectionChanged -= ItensMudaram;
            }
            if (cNova != null)
            {
                cNova.CollectionChanged += ItensMudaram;
            }
            Mostra();
        }

        void ItensMudaram(object sender, NotifyCollectionChangedEventArgs e) => Mostra();

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            (child as IndicatorsControl)?.Atualiza(Quantidade, SelectedIndex);
        }

        /// <summary>Puts the selected item on the card and raises ItemAppeared when the card shown changes.</summary>
        void Mostra()
        {
            int cTotal = Quantidade;
            if (cTotal > 0 && SelectedIndex >= cTotal)
            {
                SelectedIndex = cTotal - 1;
                return;
            }
            object cItem = cTotal > 0 ? ItemsSource.Cast<object>().ElementAt(SelectedIndex) : null;
            foreach (var cIndicadores in Children.OfType<IndicatorsControl>())
            {
                cIndicadores.Atualiza(cTotal, SelectedIndex);
            }
            if (cCartao.Content != cItem)
            {
                cCartao.Content = cItem as View;
                if (cItem != null)
                {
                    ItemAppeared?.Invoke(this, new ItemAppearedEventArgs(SelectedIndex));
                }
            }
        }
    }

    /// <summary>The carousel: cards side by side, one shown.</summary>
    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.EventArgs
{
    public class ItemAppearedEventArgs : System.EventArgs
    {
        public ItemAppearedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}

namespace PanCardView.Controls
{
    /// <summary>One frame per card, styled as selected or not; tapping one shows its card.</summary>
    public class IndicatorsControl : StackLayout
    {
        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        public Style SelectedIndicatorStyle { get; set; }

        public Style UnselectedIndicatorStyle { get; set; }

        internal void Atualiza(int cTotal, int cSelecionado)
        {
            Children.Clear();
            for (int i = 0; i < cTotal; i++)
            {
                int cIndice = i;
                var cIndicador = new Frame { Style = i == cSelecionado ? SelectedIndicatorStyle : UnselectedIndicatorStyle, Content = new Label { Text = i == cSelecionado ? "●" : "○" } };
                var cToque = new TapGestureRecognizer();
                cToque.Tapped += (s, e) => ((CardsView)Parent).SelectedIndex = cIndice;
                cIndicador.GestureRecognizers.Add(cToque);
                Children.Add(cIndicador);
            }
        }
    }

    /// <summary>An arrow that moves the carousel it sits in by one card when tapped.</summary>
    public abstract class ArrowControl : ContentView
    {
        protected ArrowControl(string cSeta, int cPasso)
        {
            Content = new Label { Text = cSeta };
            var cToque = new TapGestureRecognizer();
            cToque.Tapped += (s, e) =>
            {
                if (Parent is CardsView cCartoes && cCartoes.SelectedIndex + cPasso >= 0 && cCartoes.SelectedIndex + cPasso < cCartoes.Quantidade)
                {
                    cCartoes.SelectedIndex += cPasso;
                }
            };
            GestureRecognizers.Add(cToque);
        }
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl() : base("<", -1)
        {
        }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl() : base(">", 1)
        {
        }
    }
}

namespace PanCardView.Droid
{
    /// <summary>The Android renderer; Preserve keeps it from the linker, and there is no linker here.</summary>
    public static class CardsViewRenderer
    {
        public static void Preserve()
        {
        }
    }
}
