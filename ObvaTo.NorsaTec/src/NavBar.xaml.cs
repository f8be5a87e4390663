/*
 * A navigation bar that exposes two bindable properties and two events. Static change callbacks
 * copy new Text and ImageButton values onto its inner Title and Button elements. The click
 * handlers re-raise inner clicks to subscribers with the original sender.
 */
using System;
using ObvaTo.VelneLin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavBar : StackLayout
    {
        public NavBar()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(NavBar), null,
                propertyChanged: TextChanged);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as NavBar;
            if (view == null) return;

            // A non-string value becomes null here, which clears the title text.
            view.Title.Text = newValue as string;
        }



        public static readonly BindableProperty ImageButtonProperty =
            BindableProperty.Create(nameof(ImageButton), typeof(string), typeof(NavBar), null,
                                    propertyChanged: ImageButtonChanged);

        public string ImageButton
        {
            get => (string)GetValue(ImageButtonProperty);
            set => SetValue(ImageButtonProperty, value);
        }
        public event EventHandler ImageButtonClicked;
        private static void ImageButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as NavBar;
            if (view == null) return;

            var text = newValue as string;
            // Any new value, null included, makes Button visible, and nothing in this class hides
            // it again.
            view.Button.IsVisible = true;
            view.Button.Source = text;

        }
        /// <summary>
        /// Re-raises with the inner element as sender, not this NavBar.
        /// </summary>
        private void ImageClicked(object sender, EventArgs e)
        {
            ImageButtonClicked?.Invoke(sender, e);
        }



        public event EventHandler Clicked;
        /// <summary>
        /// Like ImageClicked, this passes the inner sender through unchanged, so handlers cannot
        /// use it to find the NavBar.
        /// </summary>
        private void ButtonClicked(object sender, EventArgs e)
        {
            Clicked?.Invoke(sender, e);
        }
    }
}
