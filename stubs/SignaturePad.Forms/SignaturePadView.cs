// Stand-in for SignaturePad.Forms' SignaturePadView: keeps the strokes drawn on it and renders them to an image with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
    }

    /// <summary>
    /// The pad: a pan on it (started, moves, completed) draws one stroke, from the pad's centre by
    /// the pan's running offsets. The clear text under it, tapped, wipes the strokes.
    /// </summary>
    public class SignaturePadView : Grid
    {
        readonly List<List<SKPoint>> cTracos = new List<List<SKPoint>>();
        List<SKPoint> cTraco;
        readonly Label cLegenda = new Label { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center };
        readonly Label cLimpar = new Label();

        public SignaturePadView()
        {
            var cArrasto = new PanGestureRecognizer();
            cArrasto.PanUpdated += Arrastou;
            GestureRecognizers.Add(cArrasto);
            var cToque = new TapGestureRecognizer();
            cToque.Tapped += (s, e) => Clear();
            var cBotaoLimpar = new ContentView { Content = cLimpar, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End };
            cBotaoLimpar.GestureRecognizers.Add(cToque);
            Children.Add(cLegenda);
            Children.Add(cBotaoLimpar);
        }

        public float StrokeWidth { get; set; } = 2;

        public Color StrokeColor { get; set; } = Color.Black;

        public string CaptionText { get => cLegenda.Text; set => cLegenda.Text = value; }

        public string ClearText { get => cLimpar.Text; set => cLimpar.Text = value; }

        public Color ClearTextColor { get => cLimpar.TextColor; set => cLimpar.TextColor = value; }

        /// <summary>The pad's size on screen; 300 x 200 before any layout has measured it.</summary>
        SKRect Area => new SKRect(0, 0, Width > 0 ? (float)Width : 300, Height > 0 ? (float)Height : 200);

        public void Clear()
        {
            cTracos.Clear();
            cTraco = null;
        }

        void Arrastou(object sender, PanUpdatedEventArgs e)
        {
            var cCentro = new SKPoint(Area.MidX, Area.MidY);
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    cTraco = new List<SKPoint> { cCentro };
                    cTracos.Add(cTraco);
                    break;
                case GestureStatus.Running:
                    cTraco?.Add(new SKPoint(cCentro.X + (float)e.TotalX, cCentro.Y + (float)e.TotalY));
                    break;
                case GestureStatus.Completed:
                    cTraco = null;
                    break;
            }
        }

        /// <summary>
        /// The strokes on the whole pad's background as a PNG; null when nothing was drawn. The app
        /// asks for no crop, and keepAspectRatio applies only when scaling to a size, which it does not ask.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (cTracos.Count == 0)
            {
                return Task.FromResult<Stream>(null);
            }
            var cArea = Area;
            using (var cBitmap = new SKBitmap((int)Math.Ceiling(cArea.Width), (int)Math.Ceiling(cArea.Height)))
            using (var cTela = new SKCanvas(cBitmap))
            using (var cTinta = new SKPaint { Color = Cor(StrokeColor), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true })
            {
                cTela.Clear(BackgroundColor == Color.Default ? SKColors.Transparent : Cor(BackgroundColor));
                foreach (var cPassada in cTracos)
                {
                    cTela.DrawPoints(cPassada.Count == 1 ? SKPointMode.Points : SKPointMode.Polygon, cPassada.ToArray(), cTinta);
                }
                using (var cImagem = SKImage.FromBitmap(cBitmap))
                using (var cDados = cImagem.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(cDados.ToArray()));
                }
            }
        }

        static SKColor Cor(Color c) => new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }
}
