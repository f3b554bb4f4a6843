// Stand-in for Syncfusion.SfDataGrid.XForms' SfDataGrid: a header line, group captions and one tappable line per record of ItemsSource.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Syncfusion.Data;
using Syncfusion.SfDataGrid.XForms.Renderers;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ScrollingMode { PixelLine }

    public enum SelectionUnit { Row }

    public enum SelectionMode { Single }

    public enum ColumnSizer { Star }

    public class GridColumn
    {
        public string HeaderText { get; set; }

        public string MappingName { get; set; }

        public LineBreakMode LineBreakMode { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public TextAlignment HeaderTextAlignment { get; set; }

        public double CellTextSize { get; set; }

        public double Width { get; set; } = double.NaN;

        public bool LoadUIView { get; set; }
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GroupColumnDescription
    {
        public string ColumnName { get; set; }
    }

    public class DataColumnBase
    {
    }

    public class GridRowSizingOptions
    {
    }

    /// <summary>Styles the caption line of each group; the grid sets the caption text first.</summary>
    public class GridCaptionSummaryCellRenderer
    {
        public virtual void OnInitializeDisplayView(DataColumnBase dataColumn, SfLabel view)
        {
        }
    }

    public class DataGridStyle
    {
        public virtual Color GetBorderColor() => Color.LightGray;
    }

    /// <summary>A record's line on the grid.</summary>
    public class VirtualizingCellsControl : ContentView
    {
    }

    public class GridSelectedRowsCollection : List<object>
    {
    }

    public class GridSelectionController
    {
        public GridSelectionController(SfDataGrid dataGrid)
        {
        }

        public GridSelectedRowsCollection SelectedRows { get; set; }

        internal void Seleciona(VirtualizingCellsControl linha) => SetSelectionAnimation(linha);

        protected virtual void SetSelectionAnimation(VirtualizingCellsControl rowElement)
        {
        }
    }

    public class QueryRowHeightEventArgs : EventArgs
    {
        public int RowIndex { get; internal set; }

        public double Height { get; set; }

        public bool Handled { get; set; }
    }

    public delegate void QueryRowHeightEventHandler(object sender, QueryRowHeightEventArgs e);

    public class GridTappedEventsArgs : EventArgs
    {
        public object RowData { get; internal set; }
    }

    public delegate void GridTappedEventHandler(object sender, GridTappedEventsArgs e);

    public class GroupChangingEventArgs : EventArgs
    {
        public Group Group { get; internal set; }
    }

    public class GroupChangedEventArgs : EventArgs
    {
        public Group Group { get; internal set; }
    }

    public static class SfDataGridHelpers
    {
        /// <summary>The row's height: RowHeight times the most lines any of its cells holds.</summary>
        public static double GetRowHeight(SfDataGrid dataGrid, int rowIndex, GridRowSizingOptions options)
        {
            object cLinha = rowIndex < dataGrid.cLinhas.Count ? dataGrid.cLinhas[rowIndex] : null;
            // This stub ignores options and takes RowHeight times the most newline-separated lines
            // in any visible cell, e.g. 50 × 3 for a value with two line breaks. Syncfusion
            // measures the cells' text instead.
            int cMax = cLinha is RecordEntry r ? dataGrid.Visiveis().Select(c => (dataGrid.Valor(r.Data, c.MappingName) ?? "").ToString().Split('\n').Length).DefaultIfEmpty(1).Max() : 1;
            return dataGrid.RowHeight * cMax;
        }
    }

    /// <summary>
    /// Line 0 is the header; with GroupColumnDescriptions each group has a caption line (tapped, it
    /// collapses) before its records. A tapped record raises GridTapped with its data; SelectedIndex
    /// counts lines the same way and marks the record selected with "[x]".
    /// </summary>
    public class SfDataGrid : ContentView
    {
        object cItens;
        int cSelecionado = -1;
        internal List<object> cLinhas = new List<object>();

        public SfDataGrid()
        {
            CellRenderers.Add("CaptionSummary", new GridCaptionSummaryCellRenderer());
            Columns.CollectionChanged += (s, e) => Desenha();
        }

        public event QueryRowHeightEventHandler QueryRowHeight;

        public event GridTappedEventHandler GridTapped;

        public event EventHandler<GroupChangingEventArgs> GroupCollapsing;

        public event EventHandler<GroupChangedEventArgs> GroupCollapsed;

        public object ItemsSource
        {
            get => cItens;
            set
            {
                cItens = value;
                string cColuna = GroupColumnDescriptions.FirstOrDefault()?.ColumnName;
                View = new CollectionViewAdv(value as System.Collections.IEnumerable, cColuna == null ? null : i => Valor(i, cColuna));
                View.Mudou += Desenha;
                cSelecionado = -1;
                SelectedItems.Clear();
                Desenha();
            }
        }

        public CollectionViewAdv View { get; private set; }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public ObservableCollection<GroupColumnDescription> GroupColumnDescriptions { get; } = new ObservableCollection<GroupColumnDescription>();

        public Dictionary<string, GridCaptionSummaryCellRenderer> CellRenderers { get; } = new Dictionary<string, GridCaptionSummaryCellRenderer>();

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public string GroupCaptionTextFormat { get; set; } = "{Key}";

        public double RowHeight { get; set; } = 50;

        public bool ShowColumnWhenGrouped { get; set; } = true;

        public bool AllowGroupExpandCollapse { get; set; }

        public bool AutoExpandGroups { get; set; }

        /// <summary>
        /// AllowSorting is stored and never read, so this stub never sorts, where Syncfusion sorts
        /// by a column when its header is tapped.
        /// </summary>
        public bool AllowSorting { get; set; }

        public bool AutoGenerateColumns { get; set; }

        /// <summary>
        /// AllowPullToRefresh and PullToRefreshCommand are never read here, so pulling the grid
        /// does nothing, unlike Syncfusion, which runs the command when the grid is pulled down.
        /// </summary>
        public bool AllowPullToRefresh { get; set; }

        public ICommand PullToRefreshCommand { get; set; }

        public bool IsBusy { get; set; }

        public GridSelectionController SelectionController { get; set; }

        public DataGridStyle GridStyle { get; set; } = new DataGridStyle();

        public ScrollingMode ScrollingMode { get; set; }

        public SelectionUnit SelectionUnit { get; set; }

        public SelectionMode SelectionMode { get; set; }

        /// <summary>
        /// ColumnSizer is ignored here: each line only joins the cell values with " | ", where Star
        /// in Syncfusion divides the grid's width among the columns.
        /// </summary>
        public ColumnSizer ColumnSizer { get; set; }

        public double IndentColumnWidth { get; set; }

        public int SelectedIndex
        {
            get => cSelecionado;
            set
            {
                cSelecionado = value;
                SelectedItems.Clear();
                if (value >= 0 && value < cLinhas.Count && cLinhas[value] is RecordEntry r)
                    SelectedItems.Add(r.Data);
                Desenha();
            }
        }

        public void ClearSelection() => SelectedIndex = -1;

        public void ExpandGroup(Group group)
        {
            group.Expandido = true;
            Desenha();
        }

        internal IEnumerable<GridColumn> Visiveis() => Columns.Where(c => c.Width != 0 && (ShowColumnWhenGrouped || GroupColumnDescriptions.All(g => g.ColumnName != c.MappingName)));

        internal object Valor(object item, string coluna) => item is IDictionary<string, object> d ? (d.TryGetValue(coluna, out object v) ? v : null) : item?.GetType().GetProperty(coluna)?.GetValue(item);

        void Desenha()
        {
            var cPilha = new StackLayout { Spacing = 0 };
            cLinhas = new List<object> { null };
            cPilha.Children.Add(new Label { Text = string.Join(" | ", Visiveis().Select(c => c.HeaderText)) });
            foreach (Group g in View?.Grupos ?? new List<Group>())
            {
                if (g.Key != null)
                {
                    var cTitulo = new SfLabel { Text = GroupCaptionTextFormat.Replace("{Key}", g.Key.ToString()) };
                    if (CellRenderers.TryGetValue("CaptionSummary", out var cRenderer))
                        cRenderer.OnInitializeDisplayView(new DataColumnBase(), cTitulo);
                    cTitulo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Recolhe(g)) });
                    cPilha.Children.Add(cTitulo);
                    cLinhas.Add(g);
                }
                foreach (RecordEntry r in g.Expandido ? g.Registros : new List<RecordEntry>())
                {
                    string cTexto = string.Join(" | ", Visiveis().Select(c => Valor(r.Data, c.MappingName)));
                    var cLinha = new VirtualizingCellsControl { Content = new Label { Text = (cLinhas.Count == cSelecionado ? "[x] " : "") + cTexto } };
                    var cAltura = new QueryRowHeightEventArgs { RowIndex = cLinhas.Count, Height = RowHeight };
                    cLinhas.Add(r);
                    // This stub raises QueryRowHeight only for record lines and applies Height
                    // whether or not Handled is set. Syncfusion raises it for the header line too
                    // and keeps its own height unless Handled is true.
                    QueryRowHeight?.Invoke(this, cAltura);
                    cLinha.HeightRequest = cAltura.Height;
                    cLinha.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => GridTapped?.Invoke(this, new GridTappedEventsArgs { RowData = r.Data })) });
                    cPilha.Children.Add(cLinha);
                    cPilha.Children.Add(new BoxView { HeightRequest = 1, Color = GridStyle.GetBorderColor() });
                    if (cLinhas.Count - 1 == cSelecionado)
                        SelectionController?.Seleciona(cLinha);
                }
            }
            Content = cPilha;
        }

        void Recolhe(Group g)
        {
            if (!AllowGroupExpandCollapse || !g.Expandido)
                return;
            GroupCollapsing?.Invoke(this, new GroupChangingEventArgs { Group = g });
            g.Expandido = false;
            Desenha();
            GroupCollapsed?.Invoke(this, new GroupChangedEventArgs { Group = g });
        }
    }
}

namespace Syncfusion.SfDataGrid.XForms.Renderers
{
    /// <summary>The label a grid cell is drawn with.</summary>
    public class SfLabel : Label
    {
    }
}

namespace Syncfusion.XForms.DataGrid
{
    // The app imports this namespace and uses nothing from it.
    internal class SfDataGridRenderer
    {
    }
}
