/*
 * Update rebuilds a two-span FormattedString whenever Sum, CurrencySymbol, FontSize or Mode
 * changes. The first span is the grouped integer part, and the second holds the decimal separator,
 * the fraction and the optional symbol. FontFamily skips Update and goes straight to the label.
 */
using ObvaTo.VelneLin.Services;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Сумма с символом валюты: целая часть с разделением разрядов, копейки и валюта мельче.
    /// В режиме "CardSum" вся сумма одним размером. Без суммы надпись пустая
    /// </summary>
    public class SumLabel : ContentView
    {
        public static readonly BindableProperty SumProperty = BindableProperty.Create(nameof(Sum), typeof(decimal?), typeof(SumLabel), default(decimal?),
            propertyChanged: (b, o, n) => ((SumLabel)b).Update());

        public static readonly BindableProperty CurrencySymbolProperty = BindableProperty.Create(nameof(CurrencySymbol), typeof(string), typeof(SumLabel), default(string),
            propertyChanged: (b, o, n) => ((SumLabel)b).Update());

        /// <summary>
        /// Размер шрифта строкой: число ("24") или именованный размер ("Medium")
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(string), typeof(SumLabel), default(string),
            propertyChanged: (b, o, n) => ((SumLabel)b).Update());

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SumLabel), default(string),
            propertyChanged: (b, o, n) => ((SumLabel)b).Label.FontFamily = (string)n);

        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(string), typeof(SumLabel), default(string),
            propertyChanged: (b, o, n) => ((SumLabel)b).Update());

        public SumLabel()
        {
            // NoWrap keeps the amount on one line.
            Label = new Label { LineBreakMode = LineBreakMode.NoWrap };
            Content = Label;
        }

        /// <summary>
        /// Exposed so callers can style the inner label directly.
        /// </summary>
        public Label Label { get; }

        public decimal? Sum
        {
            get => (decimal?)GetValue(SumProperty);
            set => SetValue(SumProperty, value);
        }

        public string CurrencySymbol
        {
            get => (string)GetValue(CurrencySymbolProperty);
            set => SetValue(CurrencySymbolProperty, value);
        }

        public string FontSize
        {
            get => (string)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public string Mode
        {
            get => (string)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        private void Update()
        {
            var fs = new FormattedString();
            if (Sum.HasValue)
            {
                // An empty FontSize falls back to the label's current size; otherwise
                // FontSizeConverter parses the number or named size.
                var size = string.IsNullOrEmpty(FontSize) ? Label.FontSize : (double)new FontSizeConverter().ConvertFromInvariantString(FontSize);
                // Precision 2 always yields a decimal separator, so sep below is never -1.
                var text = Sum.Value.SumFormat(2, true);
                // LastIndexOf finds the decimal separator even when group separators appear
                // earlier in the text.
                var sep = text.LastIndexOf(BankClientService.DefaultCulture.NumberFormat.NumberDecimalSeparator);
                // The tail starts at the separator: the separator, two digits, then a space and
                // the symbol; with no symbol there is no trailing space.
                var tail = text.Substring(sep) + (string.IsNullOrEmpty(CurrencySymbol) ? string.Empty : " " + CurrencySymbol);
                fs.Spans.Add(new Span { Text = text.Substring(0, sep), FontSize = size });
                // The tail is drawn at three quarters of the size, so 24 gives 18; "CardSum" keeps
                // both spans the same size.
                fs.Spans.Add(new Span { Text = tail, FontSize = Mode == "CardSum" ? size : size * 0.75 });
            }
            // With no Sum, an empty FormattedString is set, which clears the shown text.
            Label.FormattedText = fs;
        }
    }
}
