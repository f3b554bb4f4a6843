/*
 * Turns a fixed block of JSON text into dynamic rows for an SfDataGrid, and adds grid styling,
 * selection and caption-summary hooks. The viewmodel constructor fills jsonData, wraps it in
 * brackets, deserializes each object into an ExpandoObject and copies the rows into an
 * ObservableCollection. While copying, it rewrites the shared ColetaEntregaSyncECM.ccolunas list
 * with the first row's keys and stores the row count in ColetaEntregaSyncECM.cContadorNotas. The
 * other classes are separate grid hooks: a black border style, a selection controller that fades a
 * row in, and a caption-summary renderer that restyles its label.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections;
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfDataGrid.XForms.Renderers;

namespace ixreNia
{
    public class viewmodel
    {
        /// <summary>
        /// Holds comma-separated JSON objects with no enclosing brackets until the constructor adds
        /// them.
        /// </summary>
        public string jsonData;
        /// <summary>
        /// Grid rows; each item is one of the ExpandoObjects from DynamicJsonCollection, reached
        /// through the get/set pair below.
        /// </summary>
        ObservableCollection<object> dynamicCollection;
        public List<ExpandoObject> DynamicJsonCollection;
        public ObservableCollection<object> GetDynamicCollection()
        {
            return dynamicCollection;
        }
        public void SetDynamicCollection(ObservableCollection<object> value)
        {
            dynamicCollection = value;
        }
        /// <summary>
        /// The order is required: ItemsSourceRefresh must fill jsonData before the brackets are
        /// added, and PopulateData reads DynamicJsonCollection, so deserializing must come before
        /// it.
        /// </summary>
        public viewmodel()
        {
            ItemsSourceRefresh();
            // The brackets make the nine comma-joined objects one JSON array, which matches the
            // List<ExpandoObject> target type.
            jsonData = "[" + jsonData + "]";
            DynamicJsonCollection = JsonConvert.DeserializeObject<List<ExpandoObject>>(jsonData);
            SetDynamicCollection(PopulateData());
        }

        /// <summary>
        /// Only overwrites jsonData; calling it again after construction neither adds brackets nor
        /// rebuilds DynamicJsonCollection or the grid rows.
        /// </summary>
        public void ItemsSourceRefresh()
        {
           // Most objects carry OrderID, Chave, EmployeeID, FirstName and LastName; the eighth has
           // no Chave, so its row has four keys instead of five.
           jsonData= "{" +
            "\"OrderID\":\"002 PEDRO LIMA\"," +
            "\"Chave\":\"PEDRO LIMA\"," +
            "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Danielle\"," +
            "\"LastName\":\"RooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooney\"" +
        "}," +

                "{" +
            "\"OrderID\":\"002 PEDRO LIMA\"," +
            "\"Chave\":\"PEDRO LIMA\"," +
             "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Danielle\"," +
            "\"LastName\":\"RooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooney\"" +
        "}," +

              "{" +
            "\"OrderID\":\"002 PEDRO LIMA\"," +
            "\"Chave\":\"PEDRO LIMA\"," +
             "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Danielle\"," +
            "\"LastName\":\"" +
            "abc" +
            "\"" +
        "}," +

          "{" +
            "\"OrderID\":\"002 PEDRO LIMA\"," +
            "\"Chave\":\"PEDRO LIMA\"," +
             "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Danielle\"," +
            "\"LastName\":\"RooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooney\"" +
        "}," +

          "{" +
            "\"OrderID\":\"002 PEDRO LIMA\"," +
            "\"Chave\":\"PEDRO LIMA\"," +
             "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Danielle\"," +
            "\"LastName\":\"RooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooney\"" +
        "}," +

          "{" +
            "\"OrderID\":\"002 PEDRO LIMA\"," +
            "\"Chave\":\"PEDRO LIMA\"," +
             "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Danielle\"," +
            "\"LastName\":\"RooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooney\"" +
        "}," +
        "{" +
            "\"OrderID\":\"001 RICARDO NUNES FARIA\"," +
            "\"Chave\":\"RICARDO NUNES FARIA\"," +
             "\"EmployeeID\":\"100\"," +
            "\"FirstName\":\"Gina\"," +
            "\"LastName\":\"GableGableGableGableGableGableGableGableGableGable\"" +
        "}," +
        "{" +

            "\"OrderID\":\"1\"," +
            "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Danielle\"," +
            "\"LastName\":\"RooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooney\"" +
        "}," +

    "{" +
            "\"OrderID\":\"003 MARCOS TEIXEIRA ROCHA\"," +
            "\"Chave\":\"MARCOS TEIXEIRA ROCHA\"," +
             "\"EmployeeID\":\"200\"," +
            "\"FirstName\":\"Frank\"," +
            "\"LastName\":\"GableRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooneyRooney\"" +
        "}";
        }
       
        /// <summary>
        /// Empties the shared column list, copies every row into a new collection, and records
        /// column titles and the row count as it goes.
        /// </summary>
        private ObservableCollection<object> PopulateData()
        {
            // The count is read once because each RemoveAt(0) shrinks the list; removing from the
            // front that many times leaves it empty.
            int ctotalcolunas = ColetaEntregaSyncECM.ccolunas.Count;
            for (int cremover = 0; cremover < ctotalcolunas; cremover++)
            {
                ColetaEntregaSyncECM.ccolunas.RemoveAt(0);
            }
            ObservableCollection<object> jsonCollection = new ObservableCollection<object>();
            bool criartitulocoluna = true;
            // Here this is 9, one for each deserialized object.
            ColetaEntregaSyncECM.cContadorNotas = DynamicJsonCollection.Count;

            foreach (ExpandoObject values in DynamicJsonCollection)
            {
                jsonCollection.Add(values);
                // Only the first row supplies column titles, here OrderID, Chave, EmployeeID,
                // FirstName and LastName; a later row with other keys adds no column.
                if (criartitulocoluna == true)
                {
                    var cchaves = ((IDictionary<string, object>)values).Keys;
                    for (int ccount = 0; ccount < cchaves.Count; ccount++)
                    {
                        // Takes the key of the row's ccount-th key/value pair, so titles follow
                        // the row's own pair order.
                        ColetaEntregaSyncECM.ccolunas.Add(values.ElementAt(ccount).Key);
                    }
                    criartitulocoluna = false;
                }
            }

            return jsonCollection;
        }

    }

    /// <summary>
    /// Grid style that changes only the border colour.
    /// </summary>
    public class cores : Syncfusion.SfDataGrid.XForms.DataGridStyle
    {
        public cores() { }

        public override Color GetBorderColor()
        {

            return Color.Black;

        }

    }

    //Custom behavior to the SfDataGrid in selection event
    public class CustomSelectionController : GridSelectionController
    {
        // Initializes the new instance for CustomSelectionController class.
        public CustomSelectionController(SfDataGrid gridcoleta): base(gridcoleta) 
        {
            // Starts with an empty selected-rows collection.
            SelectedRows = new GridSelectedRowsCollection();
        }

        // For Animation of Selection
        protected async override void SetSelectionAnimation(VirtualizingCellsControl rowElement)
        {
            // The row drops to half opacity and then fades back to full over 400 ms; because the
            // method is async void, the caller continues before the fade ends.
            rowElement.Opacity = 0.5;
            await rowElement.FadeTo(1, 400, Easing.CubicInOut);
        }

    }

    // For Custom style of CaptionSummaryCell, 
    public class GridCaptionSummaryCellRendererExt : Syncfusion.SfDataGrid.XForms.GridCaptionSummaryCellRenderer
    {
        // Initializes the new instance for GridCaptionSummaryCellRendererExt class.
        public GridCaptionSummaryCellRendererExt() { }

        //To Customize the Caption summary cells
        public override void OnInitializeDisplayView(DataColumnBase dataColumn, SfLabel view)
        {
            // The base setup runs first, so the settings below replace its defaults.
            base.OnInitializeDisplayView(dataColumn, view);

            view.HorizontalTextAlignment = TextAlignment.Start;
            view.BackgroundColor = Color.LightGray;
            view.FontAttributes = FontAttributes.None;
            // Uses the platform's Medium size for a Label, so the size differs between devices.
            view.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            view.LineBreakMode = LineBreakMode.WordWrap;
            view.TextColor = Color.Blue;
        }

    }


}
