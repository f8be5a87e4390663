/*
 * A text span drawn as an underlined blue link; tapping it opens Url through the platform
 * launcher.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Controls
{
    public class HyperlinkSpan : Span
    {
        /// <summary>
        /// Url is bindable, so it can come from XAML bindings; it has no default value, so it
        /// starts as null.
        /// </summary>
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(HyperlinkSpan));

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public HyperlinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Color.Blue;
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // A null, empty or whitespace Url is ignored, and any exception from opening
                    // the link is caught so it never leaves the tap command.
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(Url))
                            await Launcher.OpenAsync(Url);
                    }
                    catch (Exception)
                    {
                    }
                })
            });
        }
    }
}
