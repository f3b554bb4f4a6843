/*
 * Builds the page's view tree in code: a title bar, then a twelve-row, three-column grid inside a
 * ScrollView holding a waiting banner, image carousel, photo buttons and receiver fields. Some
 * views share a grid cell and start hidden, so only one of them shows once handlers toggle
 * IsVisible.
 */
using Xamarin.Forms;
using PanCardView.Controls;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.MaskedEdit;

namespace ixreNia
{

    public partial class FinalizacaoSemOcorrencia : ContentPage
    {
        private Label ctitulo;
        private Grid cGrid;
        private BoxView cBoxAguarde;
        private ActivityIndicator actInd;
        private Label cValid1;
        private Label cValid2;
        private Label limagempadrao;
        private BoxView bvalidado;
        private Label lvalidado;
        private BoxView bnaovalidado;
        private Label lnaovalidado;
        private PanCardView.CarouselView carouselv;
        private Button SfButton0;
        private Button SfButton1;
        private Button bAssinatura;
        private Button DemaisFotos;
        private Button FotoComprovanteOcorrencia;
        private Label titulodados;
        private SfTextInputLayout cComentario;
        private Entry ccomentario;
        private SfTextInputLayout cNomeRecebedor;
        private Entry cnomerecebedor;
        private Button brg;
        private Label couou;
        private Button bcpf;
        private SfTextInputLayout cRGRecebedor;
        private Entry crgrecebedor;
        private SfTextInputLayout cCPFLayout;
        /// <summary>
        /// Its layout shares row 10 with cRGRecebedor and starts hidden; the value read from it
        /// leaves out the mask's commas and dash.
        /// </summary>
        private SfMaskedEdit cCPF;
        private Button SfButton4;

        private void InitializeComponent()
        {
            Color vermelhoAguarde = Color.FromRgb(178, 34, 34);
            Color azulBotao = Color.FromRgb(34, 82, 224);

            // Barra de título
            ctitulo = new Label
            {
                Text = "   Tipos de Ocorrencias",
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            var tituloLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(4, 0, 0, 0),
                Spacing = 0
            };
            tituloLayout.Children.Add(ctitulo);
            NavigationPage.SetTitleView(this, tituloLayout);

            // Grade principal
            cGrid = new Grid { BackgroundColor = Color.White };
            CompressedLayout.SetIsHeadless(cGrid, true);
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            void AdicionarNaGrade(View view, int linha, int coluna, int colunas)
            {
                Grid.SetRow(view, linha);
                Grid.SetColumn(view, coluna);
                if (colunas > 1)
                {
                    Grid.SetColumnSpan(view, colunas);
                }
                cGrid.Children.Add(view);
            }

            cBoxAguarde = new BoxView
            {
                IsVisible = false,
                Color = vermelhoAguarde
            };
            AdicionarNaGrade(cBoxAguarde, 0, 0, 3);

            actInd = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = vermelhoAguarde,
                WidthRequest = 60,
                IsRunning = true,
                IsVisible = false,
                Color = Color.White
            };
            AdicionarNaGrade(actInd, 0, 1, 1);

            cValid1 = new Label
            {
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 0),
                Text = "VALIDANDO",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = Color.Transparent
            };
            AdicionarNaGrade(cValid1, 0, 0, 1);

            cValid2 = new Label
            {
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 0),
                Text = "DOCUMENTO",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = Color.Transparent
            };
            AdicionarNaGrade(cValid2, 0, 2, 1);

            limagempadrao = new Label
            {
                IsVisible = true,
                Margin = new Thickness(0, 10, 0, 0),
                Text = "── Imagens ──",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = Color.Transparent
            };
            AdicionarNaGrade(limagempadrao, 1, 0, 3);

            bvalidado = new BoxView
            {
                BackgroundColor = Color.Transparent,
                IsVisible = false
            };
            AdicionarNaGrade(bvalidado, 1, 0, 3);

            lvalidado = new Label
            {
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 0),
                Text = "DOCUMENTO VALIDADO",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.DarkGreen,
                BackgroundColor = Color.Transparent
            };
            AdicionarNaGrade(lvalidado, 1, 0, 3);

            bnaovalidado = new BoxView
            {
                BackgroundColor = Color.Transparent,
                IsVisible = false
            };
            AdicionarNaGrade(bnaovalidado, 1, 0, 3);

            lnaovalidado = new Label
            {
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 0),
                Text = "DOCUMENTO ACEITO",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                BackgroundColor = Color.Transparent
            };
            AdicionarNaGrade(lnaovalidado, 1, 0, 3);

            // Carrossel de imagens
            carouselv = new PanCardView.CarouselView
            {
                BackgroundColor = Color.Gray
            };
            carouselv.ItemAppeared += Handle_PositionSelected;
            carouselv.Children.Add(new IndicatorsControl { BackgroundColor = Color.Transparent });
            carouselv.Children.Add(new LeftArrowControl { BackgroundColor = Color.Transparent });
            carouselv.Children.Add(new RightArrowControl { BackgroundColor = Color.Transparent });
            AdicionarNaGrade(carouselv, 2, 0, 3);

            // Botões de imagens
            SfButton0 = new Button
            {
                Margin = new Thickness(10, 10, 10, 0),
                Text = "Visualizar",
                TextColor = Color.DarkRed,
                BorderWidth = 1,
                HeightRequest = 54,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.DarkRed,
                BackgroundColor = Color.Transparent,
                CornerRadius = 8
            };
            SfButton0.Clicked += VerImagem;
            AdicionarNaGrade(SfButton0, 3, 0, 3);

            SfButton1 = new Button
            {
                Margin = new Thickness(10, 20, 10, 0),
                Text = "FOTO DO COMPROVANTE DE ENTREGA",
                TextColor = Color.White,
                BorderWidth = 1,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "camera.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.DarkGreen,
                CornerRadius = 8
            };
            SfButton1.Clicked += IncluirImagem;
            AdicionarNaGrade(SfButton1, 4, 0, 3);

            bAssinatura = new Button
            {
                Margin = new Thickness(10, 20, 10, 0),
                Text = "ASSINATURA DO RECEBEDOR",
                TextColor = Color.White,
                BorderWidth = 1,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "assinaturaico.png",
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.DarkGreen,
                CornerRadius = 8
            };
            bAssinatura.Clicked += IncluirImagem;
            AdicionarNaGrade(bAssinatura, 4, 0, 3);

            DemaisFotos = new Button
            {
                Margin = new Thickness(10, 20, 10, 0),
                Text = "FOTOS DA OCORRÊNCIA",
                TextColor = Color.White,
                BorderWidth = 1,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "camera.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = azulBotao,
                CornerRadius = 8
            };
            DemaisFotos.Clicked += IncluirImagemAdicional;
            AdicionarNaGrade(DemaisFotos, 5, 0, 3);

            FotoComprovanteOcorrencia = new Button
            {
                Margin = new Thickness(10, 20, 10, 0),
                Text = "FOTOS COMPROVANTE/OCORRÊNCIA",
                TextColor = Color.White,
                BorderWidth = 1,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "camera.png",
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = azulBotao,
                CornerRadius = 8
            };
            FotoComprovanteOcorrencia.Clicked += IncluirImagemAdicional;
            AdicionarNaGrade(FotoComprovanteOcorrencia, 5, 0, 3);

            // Dados do recebedor
            titulodados = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                Text = "── Dados da Entrega/Coleta ──",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = Color.Transparent
            };
            AdicionarNaGrade(titulodados, 6, 0, 3);

            ccomentario = new Entry
            {
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter)
            };
            cComentario = new SfTextInputLayout
            {
                BackgroundColor = Color.White,
                ContainerBackgroundColor = Color.White,
                Hint = "Descreva a Ocorrência",
                ContainerType = ContainerType.Filled,
                FocusedColor = Color.Black,
                Margin = new Thickness(10, 0, 10, 0),
                OutlineCornerRadius = 8,
                ShowCharCount = true,
                ShowHelperText = true,
                CharMaxLength = 60,
                HelperText = "até 60 caracteres",
                ErrorColor = Color.Red,
                HasError = false,
                InputView = ccomentario
            };
            AdicionarNaGrade(cComentario, 7, 0, 3);

            cnomerecebedor = new Entry
            {
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter)
            };
            cNomeRecebedor = new SfTextInputLayout
            {
                BackgroundColor = Color.White,
                ContainerBackgroundColor = Color.White,
                Hint = "Nome Completo do Recebedor",
                ContainerType = ContainerType.Filled,
                FocusedColor = Color.Black,
                IsVisible = true,
                Margin = new Thickness(10, 0, 10, 0),
                OutlineCornerRadius = 8,
                ShowCharCount = true,
                ShowHelperText = true,
                CharMaxLength = 40,
                HelperText = "até 40 caracteres",
                ErrorColor = Color.Red,
                HasError = false,
                InputView = cnomerecebedor
            };
            AdicionarNaGrade(cNomeRecebedor, 8, 0, 3);

            brg = new Button
            {
                BorderWidth = 1,
                BorderColor = Color.Black,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                CornerRadius = 8,
                Text = "Rg",
                BackgroundColor = Color.DarkGray,
                TextColor = Color.White
            };
            brg.Clicked += command_rg;
            AdicionarNaGrade(brg, 9, 0, 1);

            couou = new Label
            {
                Text = "ou",
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 17
            };
            AdicionarNaGrade(couou, 9, 1, 1);

            bcpf = new Button
            {
                BorderWidth = 1,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
                CornerRadius = 8,
                Text = "CPF",
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black
            };
            bcpf.Clicked += command_cpf;
            AdicionarNaGrade(bcpf, 9, 2, 1);

            crgrecebedor = new Entry
            {
                Keyboard = Keyboard.Numeric
            };
            cRGRecebedor = new SfTextInputLayout
            {
                BackgroundColor = Color.White,
                ContainerBackgroundColor = Color.White,
                Hint = "RG do Recebedor",
                ContainerType = ContainerType.Filled,
                FocusedColor = Color.Black,
                Margin = new Thickness(10, 0, 10, 0),
                OutlineCornerRadius = 8,
                ShowCharCount = true,
                ShowHelperText = true,
                CharMaxLength = 15,
                HelperText = "até 15 caracteres",
                ErrorColor = Color.Red,
                HasError = false,
                InputView = crgrecebedor
            };
            AdicionarNaGrade(cRGRecebedor, 10, 0, 3);

            cCPF = new SfMaskedEdit
            {
                Keyboard = Keyboard.Numeric,
                Mask = "999,999,999-99",
                ValueMaskFormat = MaskFormat.ExcludePromptAndLiterals
            };
            cCPFLayout = new SfTextInputLayout
            {
                Hint = "CPF do Recebedor",
                ContainerType = ContainerType.Filled,
                FocusedColor = Color.Black,
                Margin = new Thickness(10, 0, 10, 0),
                OutlineCornerRadius = 8,
                ErrorText = "CPF Inválido",
                ErrorColor = Color.Red,
                HasError = false,
                IsVisible = false,
                InputView = cCPF
            };
            AdicionarNaGrade(cCPFLayout, 10, 0, 3);

            SfButton4 = new Button
            {
                Margin = new Thickness(10, 20, 10, 10),
                Text = "FINALIZAR",
                TextColor = Color.White,
                BorderWidth = 1,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = Color.Gray,
                BackgroundColor = azulBotao,
                CornerRadius = 8
            };
            SfButton4.Clicked += btnentregaefetuada;
            SfButton4.ImageSource = "enviarbflut.png";
            AdicionarNaGrade(SfButton4, 11, 0, 3);

            Content = new ScrollView
            {
                Content = cGrid
            };
        }

    }
}
