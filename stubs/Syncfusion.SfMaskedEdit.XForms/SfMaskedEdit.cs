// Stand-in for Syncfusion.SfMaskedEdit.XForms' SfMaskedEdit: an Entry whose text is fitted to its mask and whose Value is derived from it.
using System;
using System.Text;
using Xamarin.Forms;

namespace Syncfusion.XForms.MaskedEdit
{
    /// <summary>Whether Value keeps the mask's literals and the prompt of the positions not filled.</summary>
    public enum MaskFormat
    {
        ExcludePromptAndLiterals,
        IncludePromptAndLiterals,
    }

    /// <summary>When the input is checked against the mask.</summary>
    public enum InputValidationMode
    {
        LostFocus,
    }

    /// <summary>
    /// Mask characters: 0 a digit, 9 an optional digit, a a letter, digit or space; any other is a literal.
    /// Typed text fills the positions in order, skipping what a position does not take.
    /// </summary>
    public class SfMaskedEdit : Entry
    {
        string cMascara;
        MaskFormat cFormato = MaskFormat.IncludePromptAndLiterals;
        object cValor;
        bool cAplicando;

        public event EventHandler ValueChanged;

        public string Mask { get => cMascara; set { cMascara = value; Aplica(); } }

        public MaskFormat ValueMaskFormat { get => cFormato; set { cFormato = value; Aplica(); } }

        public object Value
        {
            get => cValor;
            set
            {
                if (value != null)
                {
                    Text = value.ToString();
                    if (cValor == null)
                        Muda(string.Empty);
                    return;
                }
                cAplicando = true;
                Text = string.Empty;
                cAplicando = false;
                Muda(null);
            }
        }

        public string Watermark { get => Placeholder; set => Placeholder = value; }

        public Color WatermarkColor { get => PlaceholderColor; set => PlaceholderColor = value; }

        public string WatermarkFontFamily { get; set; }

        public FontAttributes WatermarkFontAttributes { get; set; }

        public double WatermarkFontSize { get; set; }

        public InputValidationMode ValidationMode { get; set; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == TextProperty.PropertyName)
                Aplica();
        }

        void Aplica()
        {
            if (cAplicando || (cValor == null && string.IsNullOrEmpty(Text)))
                return;
            string cEntrada = Text ?? string.Empty;
            if (string.IsNullOrEmpty(cMascara) || cEntrada.Length == 0)
            {
                Muda(cEntrada);
                return;
            }
            var cTexto = new StringBuilder();
            var cNovo = new StringBuilder();
            bool cInclui = cFormato == MaskFormat.IncludePromptAndLiterals;
            int p = 0;
            foreach (char m in cMascara)
            {
                if (m == '0' || m == '9' || m == 'a')
                {
                    while (p < cEntrada.Length && !Aceita(m, cEntrada[p]))
                        p++;
                    char c = p < cEntrada.Length ? cEntrada[p++] : '_';
                    cTexto.Append(c);
                    if (c != '_' || cInclui)
                        cNovo.Append(c);
                }
                else
                {
                    if (p < cEntrada.Length && cEntrada[p] == m)
                        p++;
                    cTexto.Append(m);
                    if (cInclui)
                        cNovo.Append(m);
                }
            }
            cAplicando = true;
            Text = cTexto.ToString();
            cAplicando = false;
            Muda(cNovo.ToString());
        }

        static bool Aceita(char m, char c) => m == 'a' ? char.IsLetterOrDigit(c) || c == ' ' : char.IsDigit(c);

        void Muda(string cNovo)
        {
            if (Equals(cValor, cNovo))
                return;
            cValor = cNovo;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
