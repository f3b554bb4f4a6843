using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Syncfusion.XForms.MaskedEdit;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using ContainerType = Syncfusion.XForms.TextInputLayout.ContainerType;
using MaskFormat = Syncfusion.XForms.MaskedEdit.MaskFormat;

namespace ixreNia
{
    /// <summary>  
    /// Classe responsável pela geração da tela de metadados dos documentos a serem coletados ou entregues. <para></para>
    /// O nome do documento é recebido através do menu onde irão conter todos as informações do documento
    /// </summary>  
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class MetadadosDocumentos : ContentPage
    {
        /// <summary>  
        /// Lista de metadados que será incluído para preenchimento das informações. 
        /// </summary>  
        private List<DadosMetadados> ListacRetorno;

        /// <summary>  
        /// Essa propriedade carrega o código do documento ativo
        /// </summary>  
        private int cdocumentoativo { get; set; }


        /// <summary>  
        /// Essa propriedade carrega o código da pasta
        /// </summary>  
        private int idpasta { get; set; }
        /// <summary>  
        /// Essa propriedade carrega o tipo de operação da tela
        /// </summary>  
        private string tipocrud { get; set; }

        /// <summary>  
        /// Essa propriedade carrega os dados existentes
        /// </summary>  
        private List<string> cdadosexistentes { get; set; }

        /// <summary>  
        /// Lista de fotos a ser enviada a coleta ou entrega.
        /// </summary>  
        private List<string> cFoto = new List<string>();
        /// <summary>  
        /// Objeto que carrega a classe de captura de imagem Zxing.
        /// </summary>  
        private Barcode Barcode;
        /// <summary>  
        /// Objeto que carrega o layout de controle mestre, para que todo a tela contenha os objetos de controle de layout.
        /// </summary>  
        private AbsoluteLayout cLayOutMestre = new AbsoluteLayout();
        /// <summary>  
        /// Objeto que carrega o layout de metadados, onde ficam todos os campos da lista de metadados a ser preenchida
        /// </summary>  
        private StackLayout cLayOutMetadados = new StackLayout();
        /// <summary>  
        /// Objeto que carrega o layout de grid de botões, onde ficam todos os botões fixos das funcionalidades.
        /// </summary>  
        private Grid gridBotao = new Grid();
        /// <summary>  
        /// Objeto que carrega o layout da imagem capturada pelo operador.
        /// </summary>  
        private AbsoluteLayout LayOutImagem;
        /// <summary>  
        /// Variável que indica se tela é iniciada pela tela inicial ou de entrega.
        /// </summary> 
        private bool cTelaEntrega = false;

        /// <summary>  
        /// Objeto que carrega a classe de imagem em cache.
        /// </summary>  
        private CachedImage cachedImage;

        /// <summary>  
        /// Lista para armazenar as coordenadas de localização no momento da captura dos dados.
        /// </summary>  
        private List<GeoList> GeoLocalizacao = null;
        /// <summary>  
        /// Objeto que carrega o botão de enviar as informações dos documentos e as imagens capturadas.
        /// </summary>  
        private Button cMenuEnviar = null;
        /// <summary>  
        /// Objeto que carrega o botão do modo de captura de imagens.
        /// </summary>  
        private Button cMenuCamera = null;
        /// <summary>  
        /// Objeto que carrega o botão do modo do leitor de código de barras.
        /// </summary>  
        private Button cMenuBarCode = null;
        /// <summary>  
        /// Objeto que carrega o botão de não dos modos de alerta na tela de exclusão ou alteração de registros.
        /// </summary>  
        private Button cMenuNao = null;
        /// <summary>  
        /// Objeto que carrega o botão de sim dos modos de alerta na tela de exclusão ou alteração de registros.
        /// </summary>  
        private Button cMenuSim = null;
        /// <summary>  
        /// Objeto que carrega o botão de alterar que aparece quando edita os dados.
        /// </summary>  
        private Button cMenuAlterar = null;
        /// <summary>  
        /// Objeto que carrega o botão de transito que aparece quando inicia um transito.
        /// </summary>  
        private Button cMenuTransito = null;
        /// <summary>  
        /// Objeto que carrega o botão que confirma a retirada da entrega/coleta em trânsito.
        /// </summary>  
        private Button cMenuCancela = null;
        /// <summary>  
        /// Objeto que carrega o botão de salvar que aparece na coleta.
        /// </summary>  
        private Button cMenuColeta = null;
        /// <summary>  
        /// Variável que controla se a tela é visível para suporte ou operação.
        /// </summary>  
        private bool cSuporte = false;
        private string cQuebraCode = "";
        /// <summary>  
        /// Variável que carrega o código de barras do objeto.
        /// </summary>  
        private string cQrCode = "";
        /// <summary>  
        /// Variável que carrega o tamanha da lista de metadados.
        /// </summary>  
        private int cContadorcListaC = 0;

        /// <summary>  
        /// Vetor que carrega os campos de definição dos objetos na tela de metadados da entrega/coleta.
        /// </summary>  
        private SfMaskedEdit[] maskededit;
        /// <summary>  
        /// Vetor que carrega os campos de layout dos objetos para serem mostrados na tela de metadados.
        /// </summary>  
        private SfTextInputLayout[] inputLayout;
        /// <summary>  
        /// Lista que carrega as informações dos metadados.
        /// </summary>  
        private List<DadosMetadados> cListaC = null;
        /// <summary>  
        /// Tela de camera de fotos.
        /// </summary>  
        private Camera2Horizontal modalPageCamera2Horizontal = null;

        /// <summary>  
        /// Responsável por carregar a chave dos dados de edição.
        /// </summary>  
        private Label cDadosChave = new Label();
        /// <summary>  
        /// Construtor da classe principal da tela de metadados, responsável por gerar todos os objetos.
        /// </summary>  
        /// <param name="cDocumentoAtivo">Identifica o tipo do documento ativo para finalizar e indexar no json.</param>  
        /// <param name="cNomeDocumento">Nome do documento ativo, será mostrado no título da página.</param>  
        /// <param name="cListan">Lista para a construção da tela com os objetos para preenchimento.</param>  
        /// <param name="cInibi">Inibir ou não a alteração da informação.</param>  
        /// <param name="cGrid">Identifica se a página foi chamada pelo grid e já cria a linha de entrega.</param>  
        public MetadadosDocumentos(int cDocumentoAtivo, int IdPasta, string cNomeDocumento, List<DadosMetadados> cListan, List<DadosColeta> cDados, int cInibi = 0, int cGrid = 0, bool suporte = false, bool scannerprimeiro = false, string tipoCRUD = "inclusao", List<string> cDadosExistentes = null, int ctelafinalizacao = 0)
        {
            // A null field list leaves the page without content or buttons.
            if (cListan == null)
            {
                return;
            }

            cdocumentoativo = cDocumentoAtivo;
            idpasta = IdPasta;
            tipocrud = tipoCRUD;
            cdadosexistentes = cDadosExistentes;
            if (tipocrud == "exclusao")
            {
                UserDialogs.Instance.Alert("VOCÊ ESTÁ PRESTES A EFETUAR A EXCLUSÃO DE UMA ENTREGA/COLETA", "ATENÇÃO", "FECHAR");
            }
             Title = cNomeDocumento;
            //permite criar ações em cima da tela
            var itemLogo = new ToolbarItem
            {
                IconImageSource = "logoico.png",
                Order = ToolbarItemOrder.Primary,
            };
            ToolbarItems.Add(itemLogo);

            // cFoto is a new, empty list at this point, so this loop does not run. Even on a
            // non-empty list it would remove only about half of the items, because Count shrinks
            // as i grows.
            for (int cI = 0; cI < cFoto.Count; cI++)
            {
                cFoto.RemoveAt(0);
            }
            //Carrega a lista de metadados
            cListaC = cListan;

            // The temp folder is emptied every time the screen opens. Transmitirdados later counts
            // its files as proof that a photo was taken.
            DirectoryInfo cPasta2 = new DirectoryInfo(Paramsettings.cPastaTemp);
            foreach (FileInfo arquivofoto in cPasta2.GetFiles())
            {
                arquivofoto.Delete();
            }

            string[] splitDocumento = cNomeDocumento.Split('_');

            // ctelafinalizacao set to 1 forces delivery mode. Otherwise the mode comes from
            // cDados[0], so cDados must contain at least one item.
            if (ctelafinalizacao == 1)
            {
                this.cTelaEntrega = true;
            }
            else
            {
                this.cTelaEntrega = cDados[0].telaentrega;
            }
            cQuebraCode = cDados[0].quebracode;
            cSuporte = cDados[0].suporte;

            //Monta o layout para a funcionalidade abaixo da tela.
            cLayOutMestre = new AbsoluteLayout
            {
                BackgroundColor = Color.White.WithLuminosity(1),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 10, 20, 20)
            };

            cLayOutMetadados = new StackLayout
            {
                BackgroundColor = Color.White.WithLuminosity(1),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 180),
                Spacing = 10,
                Orientation = StackOrientation.Vertical
            };
            #region Criação dos Botões
            cMenuCamera = new Button
            {
                Text = " Camera",
                TextColor = Color.White,
                BackgroundColor = Color.DarkGreen,
                ImageSource = "camera.png",
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => BotaAcao("Camera"))
            };

            string cNomeBarCode = " Ler Código de Barras";
            Command cFuncaoBarCode = null;
            string cImagemBarCode = "barcode.png";
            // Scan types 0, 1 and 2 set the command, and only 1 switches to the QR label and icon.
            // Any other value leaves the scan button without a command.
            switch (cDados[0].scan)
            {
                case 0:
                    cFuncaoBarCode = new Command(() => BotaAcao("QrCode", 0));
                    break;
                case 1:
                    cFuncaoBarCode = new Command(() => BotaAcao("QrCode", 1));
                    cNomeBarCode = " Ler Qr Code";
                    cImagemBarCode = "qrcode.png";
                    break;
                case 2:
                    cFuncaoBarCode = new Command(() => BotaAcao("QrCode", 2));
                    break;
                default:
                    break;
            }

            cMenuBarCode = new Button
            {
                Text = cNomeBarCode,
                BackgroundColor = Color.FromHex("#489996"),
                TextColor = Color.White,
                BorderColor = Color.DarkBlue,
                ImageSource = cImagemBarCode,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                Command = cFuncaoBarCode,
                CornerRadius = 8
            };
            string cNomeEnvia = "Finalizar";
            string cImagemEnvia = "enviar.png";
            string cAcaoFinalizar = "Finalizar";
            // scannerprimeiro is checked after cTelaEntrega, so it wins when both apply and the
            // button saves directly.
            if (cTelaEntrega)
            {
                cNomeEnvia = "Continuar";
                cImagemEnvia = "proxbflut.png";
                cAcaoFinalizar = "Ocorrencias";
            }
            if (scannerprimeiro)
            {
                cNomeEnvia = "Salvar";
                cImagemEnvia = "proxbflut.png";
                cAcaoFinalizar = "ColetaEntrega";
            }
            cMenuEnviar = new Button
            {
                Text = cNomeEnvia,
                BackgroundColor = Color.DarkBlue,
                TextColor = Color.White,
                ImageSource = cImagemEnvia,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => BotaAcao(cAcaoFinalizar))
            };

            cMenuNao = new Button
            {
                Text = "Não",
                TextColor = Color.White,
                BackgroundColor = Color.DarkRed,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true)))
            };

            cMenuSim = new Button
            {
                Text = "Sim",
                TextColor = Color.White,
                BackgroundColor = Color.DarkGreen,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => BotaAcao("ExcluiRegistro"))
            };

            cMenuAlterar = new Button
            {
                Text = "Sim",
                TextColor = Color.White,
                BackgroundColor = Color.DarkGreen,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => BotaAcao("AlterarRegistro"))
            };

            cMenuColeta = new Button
            {
                Text = "Salvar",
                TextColor = Color.White,
                ImageSource = "proxbflut.png",
                BackgroundColor = Color.DarkGreen,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => BotaAcao("ColetaEntrega"))
            };
            cMenuTransito = new Button
            {
                Text = "Sim",
                TextColor = Color.White,
                BackgroundColor = Color.DarkGreen,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => BotaAcao("transito"))
            };
            cMenuCancela = new Button
            {
                Text = "Sim",
                TextColor = Color.White,
                BackgroundColor = Color.DarkGreen,
                Padding = new Thickness(10, 10, 10, 10),
                HeightRequest = 60,
                CornerRadius = 8,
                Command = new Command(() => BotaAcao("cancela"))
            };
            #endregion Criação dos Botões
            // Both arrays are sized to the field count, and index i in each matches cListaC[i]
            // throughout the class.
            cContadorcListaC = cListaC.Count;
            //Criação de vetor de tamanho da quantidade de metadados.
            inputLayout = new SfTextInputLayout[cContadorcListaC];
            maskededit = new SfMaskedEdit[cContadorcListaC];

            ImagemCapturada();

            // The image area is the first child, placed above the fields. It stays hidden until a
            // photo is captured.
            cLayOutMetadados.Children.Add(LayOutImagem);

            for (int i = 0; i < cContadorcListaC; i++)
            {
                if (cListaC[i].cTipo.ToUpper(System.Globalization.CultureInfo.CurrentCulture) == "LISTA")
                {
                    CriaListaCombo(i, cInibi, splitDocumento);
                }
                else
                {
                    CriaInputTexto(i, cInibi, splitDocumento);
                }
            }
            if (cDadosExistentes != null && cDadosExistentes.Count != 0)
            {
                // The last item of cdadosexistentes is the record key. The items before it are
                // field values in the same order as cListaC.
                cDadosChave.Text = cdadosexistentes[cdadosexistentes.Count - 1].ToString();
                cDadosChave.IsVisible = false;
            }



            cLayOutMetadados.Children.Add(cDadosChave);
            var detailPageScroll = new ScrollView()
            {
                Content = cLayOutMetadados,
            };
            criaBotoesAcao(scannerprimeiro);

            AbsoluteLayout.SetLayoutFlags(detailPageScroll, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(detailPageScroll, new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(gridBotao, AbsoluteLayoutFlags.PositionProportional);
            // The button grid is pinned to the bottom centre with a height of 180. This matches
            // the bottom padding of the field stack, so the last field can scroll clear of the
            // buttons.
            AbsoluteLayout.SetLayoutBounds(gridBotao, new Rectangle(.5, 1, AbsoluteLayout.AutoSize, 180));

            cLayOutMestre.Children.Add(detailPageScroll);
            cLayOutMestre.Children.Add(gridBotao);
            CompressedLayout.SetIsHeadless(cLayOutMestre, true);

            // The content is set on the main thread, so the constructor can run off the UI thread.
            Device.BeginInvokeOnMainThread(() => Content = cLayOutMestre);
        }
        /// <summary>  
        /// Método celular, cria as ações dos botões da tela com base no tipo de ação.
        /// </summary>  
        /// <param name="scannerprimeiro">Indica se a tela foi aberta a partir do leitor de código de barras.</param>  
        private void criaBotoesAcao(bool scannerprimeiro)
        {
            gridBotao.ColumnSpacing = 20;

            // Each tipocrud value builds its own button layout. A value not listed here leaves the
            // grid empty.
            if (tipocrud == "inclusao")
            {
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                if (!scannerprimeiro)
                {
                    gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                }
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                if (!scannerprimeiro)
                {
                    gridBotao.Children.Add(cMenuBarCode, 0, 0);
                    gridBotao.Children.Add(cMenuCamera, 1, 0);
                    gridBotao.Children.Add(cMenuEnviar, 0, 1);
                    Grid.SetColumnSpan(cMenuEnviar,2);
                }
                else
                {
                    gridBotao.Children.Add(cMenuBarCode, 0, 0);
                    gridBotao.Children.Add(cMenuEnviar, 1, 0);
                }

            }

            if (tipocrud == "coletar")
            {
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                if (!scannerprimeiro)
                {
                    gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                }
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                gridBotao.Children.Add(cMenuBarCode, 0, 0);
                // For "coletar" the second row is added but never used, because only the first row
                // receives buttons.
                gridBotao.Children.Add(cMenuColeta, 1, 0);
                
            }

            if (tipocrud == "exclusao")
            {
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Label mensagem = new Label
                {
                    Text = "Deseja excluir esta coleta?",
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.White
                };

                gridBotao.Children.Add(mensagem, 0, 0);
                Grid.SetColumnSpan(mensagem, 2);

                gridBotao.Children.Add(cMenuNao, 0, 1);
                gridBotao.Children.Add(cMenuSim, 1, 1);
            }

            if (tipocrud == "alteracao")
            {
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label mensagem = new Label
                {
                    Text = "Salvar as alterações nesta coleta?",
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.White
                };

                gridBotao.Children.Add(mensagem, 0, 0);
                Grid.SetColumnSpan(mensagem, 2);

                gridBotao.Children.Add(cMenuNao, 0, 1);
                gridBotao.Children.Add(cMenuAlterar, 1, 1);
            }
            if (tipocrud == "transito")
            {
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label mensagem = new Label
                {
                    Text = "Confirma o Início da Viagem?",
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.White
                };

                gridBotao.Children.Add(mensagem, 0, 0);
                Grid.SetColumnSpan(mensagem, 2);

                gridBotao.Children.Add(cMenuNao, 0, 1);
                gridBotao.Children.Add(cMenuTransito, 1, 1);
            }

            if (tipocrud == "cancelar")
            {
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label mensagem = new Label
                {
                    Text = "Confirma a retirada desta Entrega/Coleta?",
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.White
                };

                gridBotao.Children.Add(mensagem, 0, 0);
                Grid.SetColumnSpan(mensagem, 2);

                gridBotao.Children.Add(cMenuNao, 0, 1);
                gridBotao.Children.Add(cMenuCancela, 1, 1);
            }

            if (tipocrud == "finalizarentrega")
            {
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.RowDefinitions.Add(new RowDefinition { Height = 80 });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBotao.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // For "finalizarentrega" only row 1 is filled and row 0 is left blank.
                gridBotao.Children.Add(cMenuCamera, 0, 1);
                gridBotao.Children.Add(cMenuEnviar, 1, 1);
            }
        }

        /// <summary>  
        /// Método responsável por criar a área quando a imagem é capturada, permitindo que o operador possa visualizar a imagem capturada.
        /// </summary>  
        private void ImagemCapturada()
        {
            cachedImage = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 160,
                HeightRequest = 60,
                CacheDuration = TimeSpan.Zero,
                DownsampleToViewSize = true,
                RetryCount = 0,
                RetryDelay = 250
            };

            LayOutImagem = new AbsoluteLayout()
            {
                HeightRequest = 70,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            Button visualizarImagem = new Button()
            {
                BackgroundColor = Color.DarkGreen,
                TextColor = Color.White,
                CornerRadius = 8,
                HeightRequest = 60,
                Text = "Visualizar a Imagem",
                Command = new Command(() => BotaAcao("Visualizar"))
            };

            AbsoluteLayout.SetLayoutBounds(visualizarImagem, new Rectangle(0, .5, AbsoluteLayout.AutoSize, 60));
            AbsoluteLayout.SetLayoutFlags(visualizarImagem, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(cachedImage, new Rectangle(1, .5, AbsoluteLayout.AutoSize, 60));
            AbsoluteLayout.SetLayoutFlags(cachedImage, AbsoluteLayoutFlags.PositionProportional);

            LayOutImagem.Children.Add(visualizarImagem);
            LayOutImagem.Children.Add(cachedImage);
            LayOutImagem.IsVisible = false;

        }

        /// <summary>  
        /// Método responsável por criar a lista de combos na tela de Metadados, passando os valores da lista para preenchimento.
        /// </summary>  
        /// <param name="i">Posição a ser utilizada no layout da tela.</param>  
        /// <param name="cInibi">Inibir ou não a alteração da informação.</param> 
        /// <param name="splitDocumento">String passada para a tela de metadados inicial do nome do documento.</param>
        private void CriaListaCombo(int i, int cInibi, string[] splitDocumento)
        {
            // The options are split on '|' but never attached to the layout, so list fields are
            // shown without an input view.
            string[] cOpcoes = cListaC[i].ccombo.Split('|');

            inputLayout[i] = new SfTextInputLayout()
            {
                Hint = cListaC[i].cNomeCampo.Replace("_", " "),
                FocusedColor = Color.Black,
                OutlineCornerRadius = 8,
                ContainerType = ContainerType.Filled,
                ErrorText = "Informação inválida",
                HasError = false
            };

            List<string> collection = new List<string>();
            for (int j = 0; j < cOpcoes.Length; j++)
            {
                collection.Add(cOpcoes[j]);
            }

            cLayOutMetadados.Children.Add(inputLayout[i]);
        }

        /// <summary>  
        /// Método responsável por criar os campos de inputlayout na tela de Metadados.
        /// </summary>  
        /// <param name="i">Posição a ser utilizada no layout da tela.</param>  
        /// <param name="cInibi">Inibir ou não a alteração da informação.</param>  
        /// <param name="splitDocumento">String passada para a tela de metadados inicial do nome do documento.</param>
        private void CriaInputTexto(int i, int cInibi, string[] splitDocumento)
        {
            inputLayout[i] = new SfTextInputLayout()
            {
                Hint = cListaC[i].cNomeCampo.Replace("_", " "),
                FocusedColor = Color.Black,
                OutlineCornerRadius = 8,
                ContainerType = ContainerType.Filled,
                ErrorText = "Informação inválida",
                HasError = false
            };

            maskededit[i] = new SfMaskedEdit()
            {
                Mask = cListaC[i].cMascara,
                ValueMaskFormat = MaskFormat.ExcludePromptAndLiterals
            };

            if (cListaC[i].cTipo.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "NUMÉRICO" ||
                cListaC[i].cTipo.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "DATA" ||
                cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "CNPJ" ||
                cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "CPF" ||
                cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "DATA" ||
                cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "BASE11" ||
                cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "MESANO")
            {
                maskededit[i].Keyboard = Keyboard.Numeric;
            }
            else
            {
                maskededit[i].Keyboard = Keyboard.Text;
            }

            if (cListaC[i].ceditavel == false || cInibi == 1)
            {
                if (cInibi == 1)
                {
                    try
                    {
                        // With cInibi set to 1, field i takes part i+1 of the document name split
                        // on '_'. Part 0 is skipped. A missing part yields an empty value.
                        maskededit[i].Value = splitDocumento[i + 1];
                    }
                    catch
                    {
                        maskededit[i].Value = "";
                    }
                }

                maskededit[i].IsEnabled = false;
            }

            // Values are applied in a fixed order. The inhibited document part comes first, then
            // the default value, then the existing data, and each later one overwrites the one
            // before.
            if (cListaC[i].cvalorpadrao != null)
            {
                maskededit[i].Value = ClasseAssessoria.RemoverAcentos(cListaC[i].cvalorpadrao.Trim());
            }

            if (cdadosexistentes != null && cdadosexistentes.Count != 0)
            {
                // Existing values are read by field index, so cdadosexistentes must hold at least
                // one entry per field, plus the key as the last item.
                maskededit[i].Value = cdadosexistentes[i];
            }

            // Read-only modes disable every text field, whatever the field's own editable flag
            // says.
            if (tipocrud == "exclusao" || tipocrud == "transito" || tipocrud == "cancelar" || tipocrud == "finalizarentrega")
            {
                maskededit[i].IsEnabled = false;
            }

            inputLayout[i].InputView = maskededit[i];
            cLayOutMetadados.Children.Add(inputLayout[i])
;        }

        /// <summary>  
        /// Método responsável por buscar a ação do botão na tela, realizando chamadas para os métodos de ação.
        /// </summary> 
        /// <param name="ctipoAcao">String com o nome da ação do botão.</param>
        /// <param name="cBarcodeTipo">Integer com o tipo de código de barras a ser mostrado.</param>
        private async void BotaAcao(string ctipoAcao, int cBarcodeTipo = 0)
        {
            switch (ctipoAcao)
            {
                case "Camera":
                    Capturar();
                    break;

                case "QrCode":
                    CapturarBarcode(cBarcodeTipo);
                    break;

                case "Finalizar":
                    await Transmitirdados("ENTREGA FINALIZADA").ConfigureAwait(true);

                    break;
                case "Visualizar":
                    visualizaimagem();
                    break;
                case "Ocorrencias":
                    FinalizarEntrega();
                    break;
                case "ExcluiRegistro":
                    // Deletion uses the last item of cdadosexistentes as the record key. This path
                    // needs the screen to be opened with existing data.
                    SqlLiteDadosColetaEntrega.ExcluiRegistroColeta(cdadosexistentes[cdadosexistentes.Count - 1]);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserDialogs.Instance.Alert("EXCLUSÃO REALIZADA COM SUCESSO", "AVISO", "FECHAR");
                        if (Xamarin.Essentials.MainThread.IsMainThread)
                        {
                            await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
                        }
                    });

                    break;

                case "AlterarRegistro":
                    if (Consistencia(0))
                    {
                        ListacRetorno = cListaC;
                        SqlLiteDadosColetaEntrega.AlterarRegistroColeta(JsonApoio.ConvertListtoJsonDadosMetadados(ListacRetorno, maskededit), cdadosexistentes[cdadosexistentes.Count - 1]);

                        UserDialogs.Instance.Alert("ALTERAÇÃO REALIZADA COM SUCESSO", "AVISO", "FECHAR");
                        if (Xamarin.Essentials.MainThread.IsMainThread)
                        {
                            await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                        }
                        else
                        {

                            Device.BeginInvokeOnMainThread(async () =>
                            await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
                        }
                    }
                    break;

                case "ColetaEntrega":
                    if (Consistencia(0))
                    {
                        ListacRetorno = cListaC;
                        // A false return from the insert is treated as a duplicate record. In that
                        // case the page stays open, so the operator can correct it.
                        if (!SqlLiteDadosColetaEntrega.InserirDadosColeta(JsonApoio.ConvertListtoJsonDadosMetadados(ListacRetorno, maskededit), cdocumentoativo, idpasta, 0, ""))
                        {
                            UserDialogs.Instance.Alert("ENTREGA/COLETA JÁ CADASTRADA", "FAVOR VERIFICAR", "FECHAR");
                        }
                        else
                        {
                            ColetaEntrega.prepararentrega(cdocumentoativo.ToString());

                             if (Xamarin.Essentials.MainThread.IsMainThread)
                            {
                                await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
                            }
                        }
                    }

                    // This delay runs on every path, after the pop or after an alert.
                    await Task.Delay(2000).ConfigureAwait(true);

                    break;

                case "transito":
                    // Status 1 marks the record as in transit. Then the address is looked up,
                    // stored and sent before the page is popped and the data is transmitted.
                    SqlLiteDadosColetaEntrega.AlterarStatusColeta(cdadosexistentes[cdadosexistentes.Count - 1], 1);

                    List<DadosColetaEntrega> dadosendereco = SqlLiteDadosColetaEntrega.GetDadosColetaEntrega(cdocumentoativo, 1, 999);

                    // The address is sent only when at least one record exists and its
                    // jsonEndereco is not empty. Only the first record returned is used.
                    if (dadosendereco.Count > 0 && dadosendereco[0].jsonEndereco != null && dadosendereco[0].jsonEndereco != "")
                    {
                        SqlLiteDadosColetaEntrega.AlterarEnderecoEntrega(cdocumentoativo, dadosendereco[0].jsonEndereco);

                        await enviaendereco(dadosendereco[0].jsonEndereco).ConfigureAwait(true);
                    }

                    if (Xamarin.Essentials.MainThread.IsMainThread)
                    {
                        await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
                    }

                    // Transmission runs after the pop is requested, so it goes on after the screen
                    // has left navigation.
                    await Transmitirdados("EM TRANSITO").ConfigureAwait(true);

                    break;

                case "cancela":
                    // Status 0 takes the record out of transit. The key is always the last item of
                    // cdadosexistentes.
                    SqlLiteDadosColetaEntrega.AlterarStatusColeta(cdadosexistentes[cdadosexistentes.Count - 1], 0);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserDialogs.Instance.Alert("CANCELAMENTO DA(S) ENTREGA(S)/COLETA(S) EM TRÂNSITO REALIZADO COM SUCESSO", "AVISO", "FECHAR");
                        if (Xamarin.Essentials.MainThread.IsMainThread)
                        {
                            await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            await Application.Current.MainPage.Navigation.PopAsync(false).ConfigureAwait(true));
                        }
                    });

                    await Transmitirdados("entregacancelada").ConfigureAwait(true);
                    break;

                default:
                    break;
            }
        }

        /// <summary>  
        /// Método responsável por enviar o endereço de entrega junto com os dados de indexação para o serviço.
        /// </summary>  
        private async Task<bool> enviaendereco(string dadosendereco)
        {


            // The short delay runs before the payload is built, and a transmit failure is ignored.
            // The method always returns true.
            await Task.Delay(500).ConfigureAwait(true);

            // The last item of cdadosexistentes is wrapped in brackets, then key-prefixed as
            // "dadosindexacao", to form the indexing array sent with the address.
            string dadosindexador = "[" + cdadosexistentes[cdadosexistentes.Count - 1].ToString() + "]";

            dadosindexador = ClasseAssessoria.minusculajson(dadosindexador);

            dadosindexador = "\"dadosindexacao\":" + dadosindexador;

            try
            {
                await PostDados.Transmitir("", "", "", dadosindexador, null, null, null, cdocumentoativo.ToString(), dadosendereco, true, "APROVADO MANUAL").ConfigureAwait(true);
            }
            catch
            {

            }

            return true;
        }


        /// <summary>  
        /// Método responsável por realizar a chamada da consistência do valor capturada na tela
        /// </summary>  
        /// <param name="cInibi">Booleano determina se a consistência vail efetuar a inibição da consistência para questionário que possuem condicional.</param>  
        private bool Consistencia(int cInibi = 0)
        {
            bool cErro = false;
            bool cErroGeral = false;

            for (int i = 0; i < cContadorcListaC; i++)
            {
                cErro = false;

                if (this.cListaC[i].cTipo.ToUpper(System.Globalization.CultureInfo.CurrentCulture) == "LISTA")
                {
                    // A required list field is always marked as an error, because list fields have
                    // no input to read a value from.
                    if (this.cListaC[i].cObrigatorio.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == ("TRUE"))
                    {
                        cErro = true;
                        cErroGeral = true;
                    }
                }

                // Non-list fields read maskededit[i]. List fields never create a mask editor, so
                // their slot stays null.
                if (this.cListaC[i].cTipo.ToUpper(System.Globalization.CultureInfo.CurrentCulture) != "LISTA")
                {
                    if (this.maskededit[i].Value == null || this.maskededit[i].Value.ToString().Trim().Length == 0)
                    {
                        // Any cObrigatorio text other than "FALSE" makes the field required,
                        // including empty or unexpected values.
                        if (this.cListaC[i].cObrigatorio.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() != ("FALSE"))
                        {
                            cErro = true;
                            cErroGeral = true;
                        }
                    }

                    if (maskededit[i].Mask.Length > 0)
                    {
                        if (this.maskededit[i].Value != null && this.maskededit[i].Value.ToString().Trim().Length != 0)
                        {
                            // The value excludes prompt and literals, so its length must equal the
                            // mask minus '_', '/', '.', ',' and '-'. For example, a mask
                            // "00/00/0000" has 8 characters left, so an 8-digit value passes and a
                            // 7-digit value fails.
                            if (this.maskededit[i].Value.ToString().Length != maskededit[i].Mask.Replace("_", "").Replace("/", "").Replace(".", "").Replace(",", "").Replace("-", "").Length)
                            {
                                cErro = true;
                                cErroGeral = true;
                            }
                        }
                    }

                    // The CPF, CNPJ, DATA and EMAIL checks run only when the field already passed
                    // the emptiness and length checks, so only one error is raised per field.
                    if (cErro == false)
                    {
                        if (this.cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "CPF")
                        {
                            if (this.maskededit[i].Value != null && this.maskededit[i].Value.ToString() != "" && ConsistenciaValidacao.ValidarCPF(this.maskededit[i].Value.ToString()) == false)
                            {
                                cErro = true;
                                cErroGeral = true;
                            }
                        }

                        if (this.cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "CNPJ")
                        {
                            if (this.maskededit[i].Value != null && this.maskededit[i].Value.ToString() != "" && ConsistenciaValidacao.ValidarCNPJ(this.maskededit[i].Value.ToString()) == false)
                            {
                                cErro = true;
                                cErroGeral = true;
                            }
                        }

                        if (this.cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "DATA")
                        {
                            if (this.maskededit[i].Value != null && this.maskededit[i].Value.ToString() != "")
                            {
                                ConsistenciaValidacao.ValidaCampoData(this.maskededit[i].Value.ToString());
                                if (ConsistenciaValidacao.ValidaCampoData(this.maskededit[i].Value.ToString()) == false)
                                {
                                    cErro = true;
                                    cErroGeral = true;
                                }
                            }
                        }
                        if (this.cListaC[i].cConsistencia.ToUpper(System.Globalization.CultureInfo.CurrentCulture).Trim() == "EMAIL")
                        {
                            if (this.maskededit[i].Value != null && this.maskededit[i].Value.ToString() != "" && ConsistenciaValidacao.ValidaEmail(this.maskededit[i].Value.ToString()) == false)
                            {
                                cErro = true;
                                cErroGeral = true;
                            }
                        }
                    }
                }

                if (cErro == true)
                {
                    this.inputLayout[i].HasError = true;
                }
                else
                {
                    this.inputLayout[i].HasError = false;
                }
            }

            // All fields are checked and flagged before the single alert is shown, so the operator
            // sees every invalid field at once.
            if (cErroGeral == true)
            {
                Device.BeginInvokeOnMainThread(async () =>
                await UserDialogs.Instance
                        .AlertAsync("USE O LEITOR DE CODIGO DE BARRAS OU CORRIJA OS CAMPOS MANUALMENTE", "INFORMAÇÃO INVÁLIDA", "FECHAR")
                        .ConfigureAwait(true));

                return (false);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>  
        /// Método responsável por finalizar a entrega e enviar os dados.
        /// </summary>  
        private async void FinalizarEntrega()
        {

            ListacRetorno = cListaC;

            // A missing photo only shows a warning. Execution continues, and the finalization page
            // still opens if the fields are valid.
            if (cFoto.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                await Application.Current.MainPage.DisplayAlert("AVISO", "FAVOR CAPTURAR O DOCUMENTO ANTES DE PROSSEGUIR!", "FECHAR").ConfigureAwait(false));
            }

            // Existing camera and scanner handlers are detached before leaving, so results
            // returned from those pages no longer reach this screen.
            if (modalPageCamera2Horizontal != null)
            {
                modalPageCamera2Horizontal.cImagemCapturada -= Camera2Retorno;
            }

            if (this.Barcode != null)
            {
                this.Barcode.BarcodeReaded -= ZXingView_BarcodeReaded;
            }
            if (Consistencia(0))
            {
                // The finalization page receives the photo list, the field definitions, the
                // editors and the geolocation list, taken now.
                GeoLocalizacao = await ClasseAssessoria.VerificaPosicaoAtual().ConfigureAwait(true);
                finalizacao modalPageFinalizacao = new finalizacao(this.cFoto, this.cListaC, this.maskededit, GeoLocalizacao);

                modalPageFinalizacao.cFinalizado += FinalizacaoRetorno;

                if (Xamarin.Essentials.MainThread.IsMainThread)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(modalPageFinalizacao, false).ConfigureAwait(true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    await Application.Current.MainPage.Navigation.PushAsync(modalPageFinalizacao, false).ConfigureAwait(true));
                }
            }
        }

        /// <summary>
        /// Método de retorno da tela de finalização, que reinicia o ambiente quando a entrega foi finalizada.
        /// </summary>  
        /// <param name="sender">Objeto que chama a função</param> 
        /// <param name="e">Variável de retorno da função</param>
        private void FinalizacaoRetorno(object sender, string e)
        {
            // The environment is reset only when the finalization page reports the exact string
            // "true".
            if (e == "true")
            {
                ReiniciaAmbiente(ListacRetorno);
            }
        }

        /// <summary>
        /// Método capturar os dados de finalização e enviar para o serviço.
        /// </summary>  
        /// <param name="statustransito">Informa se os dados serão enviados para o serviço para serem processados.</param> 
        private async Task<bool> Transmitirdados(string statustransito)
        {

            await Task.Delay(500).ConfigureAwait(true);
            // Finishing a delivery requires at least one file in the temp folder. The constructor
            // empties that folder, so only photos taken on this screen count.
            if (statustransito == "ENTREGA FINALIZADA" && Directory.GetFiles(Paramsettings.cPastaTemp).Length == 0)
            {
                await UserDialogs.Instance.AlertAsync("FAVOR TIRAR A FOTO DO DOCUMENTO UTILIZANDO O BOTÃO <CAMERA>", "AVISO", "FECHAR").ConfigureAwait(true);
                return true;
            }
            if (Consistencia(0))
            {
                string ccpostagem = "{";
                //Monta o json com os dados do cabeçalho.
                for (int i = 0; i < cListaC.Count; i++)
                {
                    // The first pair is written without a leading comma, which is why ccpostagem
                    // is compared with the bare "{".
                    if (ccpostagem == "{")
                    {
                        // Field names are lower-cased and spaces become '_', so they are used as
                        // JSON keys. An empty field, or a list field (it has no editor), is sent
                        // as an empty value.
                        ccpostagem += "\"" + cListaC[i].cNomeCampo.ToLower().Replace(" ","_") + "\":\"" + Convert.ToString(this.maskededit[i]?.Value) + "\"";
                    }
                    else
                    {
                        ccpostagem += ",\"" + cListaC[i].cNomeCampo.ToLower().Replace(" ", "_") + "\":\"" + Convert.ToString(this.maskededit[i]?.Value) + "\"";
                    }
                }
                // The closing brace is added after minusculajson runs, so that call sees the
                // object without its final "}".
                ccpostagem = ClasseAssessoria.minusculajson(ccpostagem) + "}";
                ccpostagem = "\"dadosindexacao\":[" + ccpostagem + "]";

                string cInformacao = "";
                string cInformacaoStatus = "";

                // "EM TRANSITO" and "entregacancelada" send the same status text. Any other
                // status, such as "ENTREGA FINALIZADA", sends both values empty.
                if (statustransito == "EM TRANSITO")
                {
                    cInformacao = "88 - EM TRANSITO";
                    cInformacaoStatus = "INDISPONIVEL";
                }

                if (statustransito == "entregacancelada")
                {
                    cInformacao = "88 - EM TRANSITO";
                    cInformacaoStatus = "INDISPONIVEL";
                }

                // A failure to transmit is swallowed and the method still returns true, so callers
                // cannot tell a failed send from a successful one.
                try
                {
                    await PostDados.Transmitir(cInformacao, statustransito, cInformacaoStatus, ccpostagem, null, null, cFoto, cListaC[0].cIdDocumento.ToString(System.Globalization.CultureInfo.CurrentCulture), "", true, "APROVADO MANUAL").ConfigureAwait(true);
                }
                catch
                {

                }
            }
            return true;
        }

        /// <summary>
        /// Método para capturar as imagens.
        /// </summary>  
        private async void Capturar()
        {
            
            if (modalPageCamera2Horizontal != null)
            {
                modalPageCamera2Horizontal.cImagemCapturada -= Camera2Retorno;
            }

            if (this.Barcode != null)
            {
                this.Barcode.BarcodeReaded -= ZXingView_BarcodeReaded;
            }

            if (cFoto.Count > 0)
            {
                // When a photo already exists, its path is passed to the camera page so the
                // earlier capture is reused or replaced there.
                modalPageCamera2Horizontal = new Camera2Horizontal(0, cFoto[0], cSuporte)
                {
                    BackgroundColor = Color.FromHex("#80000000")
                };
            }
            else
            {
                modalPageCamera2Horizontal = new Camera2Horizontal(0, "", cSuporte)
                {
                    BackgroundColor = Color.FromHex("#80000000")
                };
            }

            modalPageCamera2Horizontal.cImagemCapturada += Camera2Retorno;

            if (Xamarin.Essentials.MainThread.IsMainThread)
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(modalPageCamera2Horizontal, false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                await Application.Current.MainPage.Navigation.PushAsync(modalPageCamera2Horizontal, false).ConfigureAwait(true));
            }
        }

        /// <summary>  
        /// Método retorno da tela Camera2Horizontal(página responsável por capturar a imagem e retornar aqui para que ela seja armazenada na variável global),
        /// onde preenche a variável cFoto com a foto capturada.
        /// </summary>  
        /// <param name="sender">Objeto que chama a função</param> 
        /// <param name="e">Variável de retorno da função</param>
        /// 
        private void Camera2Retorno(object sender, string e)
        {
            IsBusy = false;

            // "ERRO" signals a failed capture and an empty or null value means no capture. Any
            // other value is a photo path that replaces the single stored photo.
            if (e != null && e.Length != 0 && e != "ERRO")
            {
                if (cFoto.Count > 0)
                {
                    // Only one photo is kept; a new capture overwrites slot 0.
                    cFoto[0] = e;
                }
                else
                {
                    cFoto.Add(e);
                }
                
                cachedImage.Source = cFoto[0];
                LayOutImagem.IsVisible = true;
            }
            if ((e == null || e.Length == 0))
            {
                Device.BeginInvokeOnMainThread(() =>{
                        ToastConfig toastConfig = new ToastConfig("A IMAGEM NÃO FOI CAPTURADA")
                        {
                            BackgroundColor = System.Drawing.Color.DarkRed,
                            Position = ToastPosition.Bottom
                        };
                        toastConfig.SetDuration(3000);

                        UserDialogs.Instance.Toast(toastConfig);
                });


            }
            if (e == "ERRO")
            {
                Device.BeginInvokeOnMainThread(() =>{
                UserDialogs.Instance.AlertAsync("FAVOR CAPTURAR A IMAGEM NOVAMENTE", "AVISO", "FECHAR");
                });
            }
        }

        /// <summary>
        /// Método para capturar o código de barras.
        /// </summary>  
        /// <param name="ctipo">Permite selecionar o tipo de código de barras a ser exibido na tela.</param> 
        private async void CapturarBarcode(int ctipo = 0)
        {
            ListacRetorno = cListaC;

            if (modalPageCamera2Horizontal != null)
            {
                modalPageCamera2Horizontal.cImagemCapturada -= Camera2Retorno;
            }

            if (this.Barcode != null)
            {
                this.Barcode.BarcodeReaded -= ZXingView_BarcodeReaded;
            }

            // A new Barcode page is created for each scan. The previous handler is detached first,
            // so only the current page raises ZXingView_BarcodeReaded.
            this.Barcode = new Barcode(ctipo, false);

            this.Barcode.BarcodeReaded += ZXingView_BarcodeReaded;

            if (Xamarin.Essentials.MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PushAsync(this.Barcode, false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                await Application.Current.MainPage.Navigation.PushAsync(this.Barcode, false).ConfigureAwait(true));
            }


        }
        /// <summary>
        /// Método que recebe os dados do Código de Barras e preenche o campo Código de Barras na tela de metadados para que o operador
        /// possa assim preencher o campo manualmente ou o próprio método realizar o preenchimento automático.
        /// </summary>  
        /// <param name="sender">Objeto que chama a função</param> 
        /// <param name="e">Variável de retorno da função</param>
        private void ZXingView_BarcodeReaded(object sender, string e)
        {
            // The handler unsubscribes on the first read, so a single scan fills the form only
            // once.
            this.Barcode.BarcodeReaded -= ZXingView_BarcodeReaded;

            cQrCode = e;

            BarcodePageDis();
        }

        /// <summary>
        /// Método que chama a tela que visualiza a imagem.
        /// </summary>  
        private async void visualizaimagem()
        {
            if (cFoto.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                await Application.Current.MainPage.DisplayAlert("AVISO", "NÃO EXISTE IMAGEM PARA SER EXIBIDA!", "FECHAR").ConfigureAwait(false));
            }
            else if (Xamarin.Essentials.MainThread.IsMainThread)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(cFoto[0], 0), false).ConfigureAwait(true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                await Application.Current.MainPage.Navigation.PushAsync(new VisualizarImagem2(cFoto[0], 0), false).ConfigureAwait(true));
            }
           
        }

        /// <summary>
        /// Método para limpar as informações do Documento e permitir que o Operador efetue a captura de um novo documento manter o filtro existente.
        /// </summary>  
        /// <param name="cListaC">Lista de metadados que serão preenchidas para ser enviada para o Store as informações do documento</param>
        private bool ReiniciaAmbiente(List<DadosMetadados> cListaC)
        {
            bool cRetorno = true;


            // The clear is queued first and the defaults second, both on the main thread. Neither
            // is awaited, so the image area is hidden before the fields change.
            Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
            {

                for (int i = 0; i < cContadorcListaC; i++)
                {
                    // Fields marked crepetirvalor keep their value for the next document. List
                    // fields are skipped because they have no editor.
                    if (cListaC[i].crepetirvalor == false && cListaC[i].cTipo.ToUpper(System.Globalization.CultureInfo.CurrentCulture) != "LISTA")
                    {
                        maskededit[i].Value = null;

                    }
                }

            });
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                for (int i = 0; i < cContadorcListaC; i++)
                {
                    if (cListaC[i].cvalorpadrao != null && cListaC[i].cvalorpadrao.Length > 0 && maskededit[i] != null)
                    {
                        maskededit[i].Value = ClasseAssessoria.RemoverAcentos(cListaC[i].cvalorpadrao.Trim());
                    }
                }
            });

            cachedImage.Source = null;
            LayOutImagem.IsVisible = false;

            return (cRetorno);
        }

        /// <summary>  
        /// Método responsável por tratar a informação recebida do leitor de código de barras para preenchimento automático. 
        /// </summary>  
        private void BarcodePageDis()
        {
            if (cQrCode.Length != 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // An empty or null cQuebraCode leaves the fields untouched, but the default
                    // values below are still reapplied.
                    if (cQuebraCode != null && cQuebraCode.Trim().Length != 0)
                    {
                        try
                        {
                            // The value "ALL" (in any letter case) puts the whole scanned code
                            // into the first field instead of splitting it.
                            if (cQuebraCode.ToUpper(System.Globalization.CultureInfo.CurrentCulture) != "ALL")
                            {
                                string[] cTrechos = cQuebraCode.Split(';');

                                for (int i = 0; i < cTrechos.Length; i++)
                                {
                                    string[] cInicioTamanho = cTrechos[i].Split(':');
                                    // Each ';'-separated entry of cQuebraCode is "start:length"
                                    // and fills the field at the same index. For example "1:4;5:3"
                                    // fills field 0 with characters 1 to 4 of the code and field 1
                                    // with characters 5 to 7. A list field, which has no
                                    // editor, is skipped. Any parse or range failure drops into
                                    // the catch, which blanks the fields there are.
                                    if (maskededit[i] != null)
                                        maskededit[i].Value = ClasseAssessoria.Mid(cQrCode, Convert.ToInt32(cInicioTamanho[0], System.Globalization.CultureInfo.CurrentCulture), Convert.ToInt32(cInicioTamanho[1], System.Globalization.CultureInfo.CurrentCulture));
                                }
                            }
                            else
                            {
                                maskededit[0].Value = cQrCode;
                            }
                        }
                        catch (Exception)
                        {
                            ToastConfig toastConfig = new ToastConfig("USE O LEITOR DE CÓDIGO DE BARRAS OU DIGITE OS CAMPOS")
                            {
                                BackgroundColor = System.Drawing.Color.DarkRed
                            };
                            toastConfig.SetDuration(3000);

                            UserDialogs.Instance.Toast(toastConfig);

                            if (cQuebraCode.ToUpper(System.Globalization.CultureInfo.CurrentCulture) != "ALL")
                            {
                                string[] cTrechos = cQuebraCode.Split(';');

                                for (int i = 0; i < cTrechos.Length && i < cContadorcListaC; i++)
                                {
                                    if (maskededit[i] != null)
                                        maskededit[i].Value = "";
                                }
                            }
                            else if (maskededit[0] != null)
                            {
                                maskededit[0].Value = "";
                            }
                        }
                    }
                });
            }
            else
            {
                ToastConfig toastConfig = new ToastConfig("USE O LEITOR DE CÓDIGO DE BARRAS OU DIGITE OS CAMPOS")
                {
                    BackgroundColor = System.Drawing.Color.DarkRed
                };
                toastConfig.SetDuration(3000);

                UserDialogs.Instance.Toast(toastConfig);

                // On an empty scan, only non-list fields not marked crepetirvalor are cleared.
                // This loop indexes ListacRetorno, which CapturarBarcode sets before the scan
                // opens.
                for (int i = 0; i < cContadorcListaC; i++)
                {
                    if (ListacRetorno[i].crepetirvalor == false && ListacRetorno[i].cTipo.ToUpper(System.Globalization.CultureInfo.CurrentCulture) != "LISTA")
                    {
                        maskededit[i].Value = "";
                    }
                }
            }


            // Default values are reapplied after every scan, whether it succeeded or not. They
            // overwrite any slice written into a text field that has a default.
            for (int i = 0; i < cContadorcListaC; i++)
            {
                if (ListacRetorno[i].cvalorpadrao != null &&
                    ListacRetorno[i].cvalorpadrao.Length > 0 &&
                    maskededit[i] != null)
                {
                    maskededit[i].Value = ClasseAssessoria.RemoverAcentos(ListacRetorno[i].cvalorpadrao.Trim());
                }
            }
        }
        /// <summary>
        /// Ao sair da tela de menu principal.
        /// </summary>  
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Handlers are detached only when the page leaves navigation. While the camera or
            // scanner page covers it, their results still come here.
            if (Application.Current.MainPage.Navigation.NavigationStack.Contains(this))
            {
                return;
            }

            if (modalPageCamera2Horizontal != null)
            {
                modalPageCamera2Horizontal.cImagemCapturada -= Camera2Retorno;
            }

            if (this.Barcode != null)
            {
                this.Barcode.BarcodeReaded -= ZXingView_BarcodeReaded;
            }
        }

        /// <summary>
        /// Ao entrar na tela de menu principal.
        /// </summary>  
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

    }
}
