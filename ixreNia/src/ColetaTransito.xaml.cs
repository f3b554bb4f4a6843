/*
 * Shows the deliveries and pickups in transit for one document and lets the user set the delivery
 * address, filter the list, cancel the transit or go on to registering the delivery. The
 * constructor stores its context in fields, then takes one of two paths. If the transit list is
 * empty it swaps the content for a warning label. Otherwise it loads the XAML and, according to
 * the first pickup's tipoendereco and an "endereco.nao" marker file, asks for an address, saves
 * one or hides the change-address button. Address entry always goes through confirmaendereco,
 * which opens SocilitaCEP when offline and ConfirmaEndereco when online; cancelling removes the
 * marker file so the address prompt can appear again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;


using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Threading.Tasks;


namespace ixreNia
{
     [XamlCompilation(XamlCompilationOptions.Compile)]
     [DesignTimeVisible(false)]
     [Preserve(AllMembers = true)]
     public partial class ColetaTransito : ContentView
     {
          /// <summary>
          /// Replaced on each selection change by the parsed fields of the row being selected.
          /// </summary>
          List<string> listadedados = new List<string>();
          /// <summary>
          /// Set by OnFilterTextChanged and read by FilterColetas, which receives only the item.
          /// </summary>
          SearchBar searchBar;

          /// <summary>
          /// Static, so every instance shares it and each new view overwrites it with its own
          /// document id.
          /// </summary>
          static int cdocumentoAtivo { get; set; }
          int idpasta { get; set; }
          string cnomedocumento { get; set; }
          List<DadosMetadados> clistan { get; set; }

          List<DadosColetaEntrega> cDadosEmTransito { get; set; }

          int cgrid { get; set; }
          bool csuporte { get; set; }

          string tipocoleta { get; set; }
          public static bool retornanomenuentrega { get; set; }

          public ColetaTransito(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListan, List<DadosColetaEntrega> cdadosemtransito, 
                               List<DadosColetaEntrega> cDadosColetados, List<DadosColeta> cdadoscoleta, int cInibi = 0, int cGrid = 0, bool suporte = false, string TipoColeta = "Coleta")
          {
               // Copies the arguments into fields because the dialog callbacks, the address pages
               // and the cancel flow read them long after construction.
               cdocumentoAtivo = cDocumentoAtivo;
               idpasta = IdPasta;
               cnomedocumento = cNomeDocumento;
               clistan = cListan;
               cgrid = cGrid;
               csuporte = suporte;
               tipocoleta = TipoColeta;
               cDadosEmTransito = cdadosemtransito;

               // With nothing in transit the method returns before InitializeComponent, so
               // listView, titulogrid and the buttons are never created and only the label built
               // here is shown.
               if (cDadosEmTransito.Count == 0)
               {
                    // cBotaoClick is 0 on this path and 1 once the list loads.
                    ClasseAssessoria.cBotaoClick = 0;
                    // The replacement content is built and assigned on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                         StackLayout conteudo = new StackLayout
                         {
                              Padding = new Thickness(5, 10)
                         };


                         Label lblAviso = new Label
                         {
                              Text = "NÃO EXISTE(M) ENTREGA(S)/COLETA(S) EM TRÂNSITO"
                              ,TextColor = Color.DarkRed
                              ,FontSize = 16
                              ,VerticalTextAlignment = TextAlignment.Center
                              ,HorizontalTextAlignment = TextAlignment.Center
                              ,Margin = new Thickness(0, 10, 0, 0)
                         };

                         // Tablets get the platform's medium font size and wider side margins
                         // instead of the fixed 16.
                         if (ClasseAssessoria.ehtablet)
                         {
                              lblAviso.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                              lblAviso.Margin = new Thickness(50, 10, 50, 0);
                         }

                         conteudo.Children.Add(lblAviso);

                         Content = conteudo;
                    });
                    return;
               }

               InitializeComponent();

               ClasseAssessoria.cBotaoClick = 1;
               titulogrid.Text = "ENTREGA(S)/COLETA(S) EM TRÂNSITO";

               // Needs cdadoscoleta to have at least one item. When tipoendereco is 2 but the
               // marker file already exists, control falls to the else branch, where neither 1 nor
               // 3 matches, so only the list is bound.
               if (cdadoscoleta[0].tipoendereco == 2 && File.Exists(Path.Combine(Paramsettings.cPastaAssess, "endereco.nao")) == false)
               {
                    // A null, empty or "INDISPONIVEL" address all count as missing, here and in
                    // every later check.
                    if (cDadosEmTransito[0].jsonEndereco == null || cDadosEmTransito[0].jsonEndereco.Length == 0 || cDadosEmTransito[0].jsonEndereco == "INDISPONIVEL")
                    {
                         Device.BeginInvokeOnMainThread(() =>
                         {
                              UserDialogs.Instance.Confirm(new ConfirmConfig
                              {
                                   AndroidStyleId = null
                                   ,Title = "DESEJA INCLUIR O ENDERECO DE ENTREGA"
                                   ,Message = ""
                                   ,OkText = "SIM"
                                   ,CancelText = "NÃO"
                                   ,OnAction = aprovaendereco
                              });
                         });
                         // The marker is written as soon as the dialog is queued, without waiting
                         // for the answer, so the question is asked only once until bCancela
                         // deletes the file.
                         File.Create(Path.Combine(Paramsettings.cPastaAssess, "endereco.nao")).Dispose();
                    }
                    else
                    {
                         // An existing address is written back to the store for the active
                         // document.
                         SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(cdocumentoAtivo, cDadosEmTransito[0].jsonEndereco);
                    }
               }
               else
               {
                    if (cdadoscoleta[0].tipoendereco == 3)
                    {
                         // Type 3 never takes an address, so the button that opens address entry
                         // is removed.
                         cGridTela.Children.Remove(balterarendereco);
                    }

                    if (cdadoscoleta[0].tipoendereco == 1)
                    {
                         if (cDadosEmTransito[0].jsonEndereco == null || cDadosEmTransito[0].jsonEndereco.Length == 0 || cDadosEmTransito[0].jsonEndereco == "INDISPONIVEL")
                         {
                              Device.BeginInvokeOnMainThread(async () =>
                              {
                                   // The alert is queued first, but confirmaendereco queues the
                                   // navigation right after it, so the address page opens without
                                   // waiting for the alert to be dismissed.
                                   await UserDialogs.Instance.AlertAsync(null, "NÃO EXISTE ENDEREÇO DA ENTREGA/COLETA CADASTRADO", "CADASTRAR").ConfigureAwait(true);
                              });

                              confirmaendereco();
                         }
                    }
                    else if (cdadoscoleta[0].tipoendereco == 3)
                    {
                         string enderecoAuxiliar = "INDISPONIVEL";

                         // Stores the "INDISPONIVEL" sentinel so later checks treat the address as
                         // deliberately absent.
                         SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(cdocumentoAtivo, enderecoAuxiliar);
                    }
               }

               // The list is filled from a new view model rather than from the cdadosemtransito
               // argument.
               listView.ItemsSource = new DadosColetaViewModel().ItemsSource;
          }

          /// <summary>
          /// Callback of the confirm dialog raised in the constructor; the bool is the user's
          /// answer.
          /// </summary>
          void aprovaendereco(bool cdesejaendereco)
          {
               if (cdesejaendereco == true)
               {
                    // The address is checked again before opening the address page.
                    if (cDadosEmTransito[0].jsonEndereco == null || cDadosEmTransito[0].jsonEndereco.Length == 0 || cDadosEmTransito[0].jsonEndereco == "INDISPONIVEL")
                    {
                         confirmaendereco();
                    }
               }
               else
               {
                    string enderecoAuxiliar = "INDISPONIVEL";
                    SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(cdocumentoAtivo, enderecoAuxiliar);

                    // Rebinds from a fresh view model after the "INDISPONIVEL" value is stored.
                    listView.ItemsSource = new DadosColetaViewModel().ItemsSource;
               }


          }

          /// <summary>
          /// The body is already dispatched to the main thread, so the IsMainThread checks inside
          /// normally take the direct push. Either page receives the document id as a string.
          /// </summary>
          void confirmaendereco()
          {
               Device.BeginInvokeOnMainThread(async () =>
               {
                    // Without internet the user goes to SocilitaCEP; with it, to ConfirmaEndereco.
                    if (ClasseAssessoria.possuiInternet == false)
                    {
                         if (MainThread.IsMainThread)
                         {
                              await Application.Current.MainPage.Navigation.PushAsync(new SocilitaCEP(cdocumentoAtivo.ToString()), false).ConfigureAwait(true);
                         }
                         else
                         {
                              Device.BeginInvokeOnMainThread(async () =>
                              {
                                   await Application.Current.MainPage.Navigation.PushAsync(new SocilitaCEP(cdocumentoAtivo.ToString()), false).ConfigureAwait(true);
                              });
                         }
                    }
                    else if (MainThread.IsMainThread)
                    {
                         await Application.Current.MainPage.Navigation.PushAsync(new ConfirmaEndereco(cdocumentoAtivo.ToString()), false).ConfigureAwait(true);
                    }
                    else
                    {
                         Device.BeginInvokeOnMainThread(async () =>
                         {
                              await Application.Current.MainPage.Navigation.PushAsync(new ConfirmaEndereco(cdocumentoAtivo.ToString()), false).ConfigureAwait(true);
                         });
                    }
               });
          }

          void balterarendereco_Clicked(object sender, EventArgs e)
          {
               confirmaendereco();
          }

          void OnFilterTextChanged(object sender, TextChangedEventArgs e)
          {
               // The sender is kept so the predicate can read its current text.
               searchBar = sender as SearchBar;

               if (listView.DataSource != null)
               {
                    // The predicate is set again on each keystroke and RefreshFilter reruns it
                    // over every item; if DataSource is still null, nothing happens.
                    listView.DataSource.Filter = new Predicate<object>(FilterColetas);
                    listView.DataSource.RefreshFilter();
               }
          }

          /// <summary>
          /// Matches case-insensitively on the item's ToString: typing "ABC" keeps an item whose
          /// text contains "abc". Null text keeps all items, and an empty string matches every item
          /// too.
          /// </summary>
          bool FilterColetas(object obj)
          {
               if (searchBar == null || searchBar.Text == null)
                    return true;

               if (obj.ToString().ToLower().Contains(searchBar.Text.ToLower()))
                    return true;

               return false;
          }

          /// <summary>
          /// If several rows are added at once, each one overwrites listadedados, so only the last
          /// added row's data remains.
          /// </summary>
          void ListView_SelectionChanging(object sender, ItemSelectionChangingEventArgs e)
          {
               // The rows being selected are parsed, as ColetaEntrega parses its selected row.
               foreach (var cItem in e.AddedItems)
                    listadedados = JsonApoio.convertJsontoList(GetDados.FixApiResponseString(cItem.ToString()));
          }

          async void bCancela_Clicked(object sender, EventArgs e)
          {
               var resposta = await UserDialogs.Instance.ConfirmAsync(null, "Confirma o Cancelamento desta Coleta/Entrega em Trânsito?", "Sim", "Não").ConfigureAwait(true);

               if (resposta == true)
               {
                    // The rows are read before their status is changed on the next line, so this
                    // list still holds them as they were.
                    List<DadosColetaEntrega> dadosReinicio = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoAtivo, 1, 999);

                    SqlLiteDadosColetaEntrega.AlteraStatusTodasColetas(cdocumentoAtivo, 1, 0);

                    string json = "";

                    // Joins each row's jsonColeta with commas: rows {"a":1} and {"b":2} give
                    // {"a":1},{"b":2}; no rows leave an empty string.
                    for (int i = 0; i < dadosReinicio.Count; i++)
                    {
                         if (json.Length == 0)
                         {
                              json = dadosReinicio[i].jsonColeta;
                         }
                         else
                         {
                              json = json + "," + dadosReinicio[i].jsonColeta;
                         }
                    }

                    json = ClasseAssessoria.minusculajson(json);
                    // Wraps the joined rows as a named array fragment, giving "dadosindexacao":[]
                    // when there were no rows.
                    json = "\"dadosindexacao\":[" + json + "]";

                    try
                    {
                         // Errors from the transmission are swallowed so the local cleanup and
                         // navigation still run.
                         await PostDados.Transmitir("89 - COLETA REINICIADA", "EMBARQUE INICIADO", "INDISPONIVEL", json, null, null, null, cdocumentoAtivo.ToString(), "", true,
                              "APROVADO MANUAL").ConfigureAwait(true);
                    }
                    catch (Exception)
                    {
                    }

                    DirectoryInfo refdir = new DirectoryInfo(Paramsettings.cPastaAssess);
                    FileInfo[] files = refdir.GetFiles("*.geo");

                    for (int t = 0; t < files.Length; t++)
                    {
                         // A .geo file belongs to this document when its name before the first
                         // underscore equals the id: "15_a.geo" matches document 15, "150_a.geo"
                         // does not.
                         if (files[t].Name.Split('_')[0].Trim() == cdocumentoAtivo.ToString())
                         {
                              try
                              {
                                   File.Delete(Path.Combine(Paramsettings.cPastaAssess, files[t].Name));
                              }
                              catch (Exception)
                              {
                              }
                         }
                    }

                    ClasseAssessoria.cBotaoClick = 0;

                    try
                    {
                         // Removing the marker lets the address prompt in the constructor appear
                         // again for the next transit.
                         File.Delete(Path.Combine(Paramsettings.cPastaAssess, "endereco.nao"));
                    }
                    catch (Exception)
                    {
                    }

                    // Returns to ColetaEntregaShell with the stored context; nothing runs after
                    // this await, so ConfigureAwait(false) does not affect any later code.
                    await Application.Current.MainPage.Navigation.PushAsync(new ColetaEntregaShell(cdocumentoAtivo, idpasta, cnomedocumento, clistan, 0, 0, csuporte, 0), false)
                         .ConfigureAwait(false);
               }

          }


          async void bfinalizaentrega_Clicked(object sender, EventArgs e)
          {
               // Pushes RegistroEntrega for the active document, re-dispatching to the main thread
               // when the handler is not already on it.
               if (MainThread.IsMainThread)
               {
                    await Application.Current.MainPage.Navigation.PushAsync(new RegistroEntrega(cdocumentoAtivo.ToString()), false).ConfigureAwait(true);
               }
               else
               {
                    Device.BeginInvokeOnMainThread(async () => { await Application.Current.MainPage.Navigation.PushAsync(new RegistroEntrega(cdocumentoAtivo.ToString()), false).ConfigureAwait(true); });
               }
          }
     }
}
