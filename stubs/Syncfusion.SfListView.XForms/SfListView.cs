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
        None,
        Single,
        SingleDeselect,
        Multiple,
    }

    public enum AutoFitMode
    {
        None,
        Height,
    }

    /// <summary>How the rows are laid out.</summary>
    public abstract class LayoutBase
    {
    }

    /// <summary>One row under the other.</summary>
    public class LinearLayout : LayoutBase
    {
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; internal set; }

        public IList<object> RemovedItems { get; internal set; }
    }

    public class ItemSelectionChangingEventArgs : EventArgs
    {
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
        SelectionMode cModo = SelectionMode.Single;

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
                if (cModo != SelectionMode.Multiple)
                    SelectedItems.Clear();
                if (value != null && !SelectedItems.Contains(value))
                    SelectedItems.Add(value);
            }
        }

        public SelectionMode SelectionMode { get => cModo; set { cModo = value; Marca(); } }

        public Color SelectionBackgroundColor { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public Thickness ItemSpacing { get; set; }

        public LayoutBase LayoutManager { get; set; }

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
                DataTemplate cTemplate = cModelo is DataTemplateSelector cSeletor ? cSeletor.SelectTemplate(item, this) : cModelo;
                object cConteudo = cTemplate.CreateContent();
                var cMarca = new Label();
                var cLinha = new StackLayout { Orientation = StackOrientation.Horizontal, BindingContext = item, Margin = ItemSpacing };
                cLinha.Children.Add(cMarca);
                cLinha.Children.Add(cConteudo as View ?? ((ViewCell)cConteudo).View);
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
                cPar.Value.IsVisible = cModo != SelectionMode.None;
                cPar.Value.Text = SelectedItems.Contains(cPar.Key) ? "[x]" : "[ ]";
            }
        }

        void Toca(object item)
        {
            if (cModo == SelectionMode.None)
                return;
            var cAntes = SelectedItems.ToList();
            if (SelectedItems.Contains(item))
            {
                if (cModo != SelectionMode.Single)
                    SelectedItems.Remove(item);
            }
            else
                SelectedItem = item;
            var cArgs = new ItemSelectionChangedEventArgs
            {
                AddedItems = SelectedItems.Except(cAntes).ToList(),
                RemovedItems = cAntes.Except(SelectedItems).ToList(),
            };
            if (cArgs.AddedItems.Count + cArgs.RemovedItems.Count > 0)
                SelectionChanged?.Invoke(this, cArgs);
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
