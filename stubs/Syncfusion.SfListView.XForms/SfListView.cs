// Stand-in for Syncfusion.SfListView.XForms' SfListView: rows inflated from ItemTemplate, tapped to select, filtered by its DataSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        Single,
        SingleDeselect,
        Multiple,
    }

    public enum AutoFitMode
    {
        Height,
    }

    /// <summary>One row under the other.</summary>
    public class LinearLayout
    {
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }

    public class ItemSelectionChangingEventArgs : EventArgs
    {
        public ObservableCollection<object> AddedItems { get; } = new ObservableCollection<object>();
    }

    /// <summary>
    /// Each displayed item is a row: the ItemTemplate's view with the item as BindingContext, after a
    /// "[x]"/"[ ]" label that shows its selection, tapped through a TapGestureRecognizer.
    /// </summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).Carrega());

        readonly StackLayout cLinhas = new StackLayout();
        readonly Dictionary<object, Label> cMarcas = new Dictionary<object, Label>();
        DataTemplate cModelo;

        public SfListView()
        {
            Content = cLinhas;
            DataSource = new Syncfusion.DataSource.DataSource();
            DataSource.FilterChanged += (s, e) => Desenha();
            SelectedItems.CollectionChanged += (s, e) => Marca();
        }

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => cModelo; set { cModelo = value; Desenha(); } }

        public Syncfusion.DataSource.DataSource DataSource { get; }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public object SelectedItem
        {
            get => SelectedItems.LastOrDefault();
            set
            {
                if (SelectionMode != SelectionMode.Multiple)
                    SelectedItems.Clear();
                if (value != null && !SelectedItems.Contains(value))
                    SelectedItems.Add(value);
            }
        }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        /// <summary>
        /// SelectionBackgroundColor is never applied: this stub marks a selected row with its "[x]"
        /// label, where Syncfusion paints the row's background in this color.
        /// </summary>
        public Color SelectionBackgroundColor { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public Thickness ItemSpacing { get; set; }

        public LinearLayout LayoutManager { get; set; }

        public void SelectAll()
        {
            foreach (object item in DataSource.DisplayItems.Where(i => !SelectedItems.Contains(i)))
                SelectedItems.Add(item);
        }

        void Carrega()
        {
            SelectedItems.Clear();
            DataSource.Source = ItemsSource as IEnumerable;
            Desenha();
        }

        void Desenha()
        {
            cLinhas.Children.Clear();
            cMarcas.Clear();
            if (cModelo == null)
                return;
            foreach (object item in DataSource.DisplayItems)
            {
                var cMarca = new Label();
                var cLinha = new StackLayout { Orientation = StackOrientation.Horizontal, BindingContext = item, Margin = ItemSpacing };
                cLinha.Children.Add(cMarca);
                cLinha.Children.Add((View)cModelo.CreateContent());
                cLinha.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Toca(item)) });
                cLinhas.Children.Add(cLinha);
                cMarcas[item] = cMarca;
            }
            Marca();
        }

        void Marca()
        {
            foreach (var cPar in cMarcas)
            {
                cPar.Value.Text = SelectedItems.Contains(cPar.Key) ? "[x]" : "[ ]";
            }
        }

        /// <summary>A tap selects the row, or deselects it unless the mode is Single; a change raises SelectionChanged.</summary>
        void Toca(object item)
        {
            if (!SelectedItems.Contains(item))
                SelectedItem = item;
            else if (SelectionMode != SelectionMode.Single)
                SelectedItems.Remove(item);
            else
                return;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
        }
    }
}

namespace Syncfusion.SfListView.XForms
{
    // The app imports this namespace and uses nothing from it.
    internal class SfListViewRenderer
    {
    }
}
