/*
 * A WebView that renders HTML taken from its bindable Text property and sends navigation to
 * non-file URLs to the system launcher instead of loading them. Setting Text replaces Source
 * through the property-changed callback. IsFit and TextZoom are stored as bindable values, but
 * nothing in this class reads them.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObvaTo.VelneLin
{
    public class TextWebView : WebView
    {
        public static readonly BindableProperty TextProperty =
                BindableProperty.Create(nameof(Text), typeof(string), typeof(TextWebView), default(string), BindingMode.OneWay, null,
                (d, oldValue, newValue) =>
                {
                    if (!(d is TextWebView tv))
                        return;

                    // Each change builds a new HtmlWebViewSource, so the whole page reloads; a
                    // value that is not a string gives null Html.
                    tv.Source = new HtmlWebViewSource { Html = newValue as string };
                });

        public static readonly BindableProperty IsFitProperty =
                    BindableProperty.Create(nameof(IsFit), typeof(bool), typeof(TextWebView), null, BindingMode.OneWay, null,
                        null,
                        null,
                        null);

        public static BindableProperty TextZoomProperty =
                BindableProperty.Create(nameof(TextZoom), typeof(int?), typeof(TextWebView));

        public TextWebView()
        {
            // The default is null, so assigning an empty string runs the callback and starts the
            // view with an empty HTML source.
            Text = string.Empty;

            IsFit = false;

#pragma warning disable CS4014 // Поскольку этот вызов не ожидается, выполнение существующего метода продолжается до его завершения.
            Navigating += async (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(e.Url))
                    return;

                if (e.Url.Substring(0, 4).ToLowerInvariant() == "file")
                    return;

                // Cancel must be set before the first await, because the event's raiser reads it
                // once the handler returns at that point.
                e.Cancel = true;

                try
                {
                    // Failures from Uri parsing or the launcher are caught and ignored, so the
                    // link simply does nothing.
                    await Launcher.OpenAsync(new Uri(e.Url));
                }
                catch (Exception)
                {


                }


            };
#pragma warning restore CS4014 // Поскольку этот вызов не ожидается, выполнение существующего метода продолжается до его завершения.
        }


        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        public bool IsFit
        {
            set { SetValue(IsFitProperty, value); }

            get { return (bool)GetValue(IsFitProperty); }
        }


        public int? TextZoom
        {
            set { SetValue(TextZoomProperty, value); }
            get { return (int?)GetValue(TextZoomProperty); }
        }

    }
}
