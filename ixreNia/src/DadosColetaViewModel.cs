/*
 * Builds the list shown on the collect and delivery data screen. The constructor loads the records
 * for the shell's active document and the clicked button, then joins each record's stored JSON
 * object into one JSON array. It deserializes that array into ItemsSource, a dynamic value whose
 * setter notifies bound views of the change. addkeys is a separate helper that merges two JSON
 * objects into one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ixreNia
{
    public class DadosColetaViewModel : INotifyPropertyChanged
    {
        #region Propriety  
        private dynamic itemsSource;
        public event PropertyChangedEventHandler PropertyChanged;

        public dynamic ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value;
                // Raising the notification here lets bindings refresh when the list is replaced,
                // not only when it is first set.
                RaisepropertyChanged("ItemsSource"); }
        }

        private void RaisepropertyChanged(string nomePropriedade)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nomePropriedade));
        }

        #endregion


        public DadosColetaViewModel()
        {
            
            List<DadosColetaEntrega> listaDados = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(ColetaEntregaShell.cdocumentoAtivo, ClasseAssessoria.cBotaoClick, 999);
            
            // On this path the address row comes first when the first record has an address; with
            // no records nothing is assigned and ItemsSource stays null.
            if (ClasseAssessoria.cBotaoClick == 1 && ColetaEntregaShell.teladeentrega == false) {
                if (listaDados.Count > 0)
                {
                    string cjson = "";
                    for (int i = 0; i < listaDados.Count; i++)
                    {

                        // The first record starts the string without a leading comma; records
                        // "{a}" and "{b}" give "{a},{b}".
                        if (cjson.Length == 0)
                            cjson = listaDados[i].jsonColeta;
                        else
                            cjson = cjson+","+ listaDados[i].jsonColeta;
                    }

                    if (ClasseAssessoria.cBotaoClick == 1)
                    {
                        if (listaDados[0].jsonEndereco != null && listaDados[0].jsonEndereco.Length > 0)
                        {
                            cjson = "[{\"ENDEREÇO DE ENTREGA\":\" \",\"-\":\"" + listaDados[0].jsonEndereco + "\"}," + cjson + "]";
                        }
                        else
                            cjson = "[" + cjson + "]";
                    }
                    else
                        cjson = "[" + cjson + "]";

                    ItemsSource = JsonConvert.DeserializeObject<object>(cjson);
                    return;
                }
            }
            else
            {
                // On this path an empty record list still yields "[]", so ItemsSource becomes an
                // empty array rather than staying null.
                string cjson = "[";
                for (int i = 0; i < listaDados.Count; i++)
                {

                    if (cjson == "[")
                        cjson = "[" + listaDados[i].jsonColeta;
                    else
                        cjson = cjson + "," + listaDados[i].jsonColeta;
                }
                cjson += "]";
                ItemsSource = JsonConvert.DeserializeObject<object>(cjson);
            }

        }

        public string addkeys(string json, string json2)
        {
            var d1 = JObject.Parse(json);
            var d2 = JObject.Parse(json2);
            // Properties of the second object are merged into the first, and arrays are combined
            // item by item by index instead of appended.
            d1.Merge(d2, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Merge
            });


            // Returns the merged object as indented JSON text; Parse throws first if either input
            // is not a JSON object.
            return d1.ToString();
        }
    }
}
