/*
 * A reusable view that shows a title and an info text, each exposed as a bindable string property.
 * Setting either property, directly or through a binding, runs its static change callback, which
 * copies the new value into a named element of the view's XAML (Info or TitleLabel).
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoWithTitle : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(InfoWithTitle),
            defaultValue: default(string),
            propertyChanged: TextChanged);

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(InfoWithTitle),
            defaultValue: default(string),
            propertyChanged: TitleChanged);
        public InfoWithTitle()
        {
            // Creates Info and TitleLabel, which both change callbacks write into.
            InitializeComponent();
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The callbacks are static, so the cast recovers the instance and ignores any other
            // bindable object.
            var thisPage = bindable as InfoWithTitle;
            if (thisPage == null)
                return;

            var text = newValue as string;
            // Null, empty or whitespace text becomes a single space (null or "  " shows " "), so
            // Info is never set to empty text.
            if (string.IsNullOrWhiteSpace(text))
            {
                thisPage.Info.Text = " ";
                return;
            }
            thisPage.Info.Text = text;
        }
        static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var thisPage = bindable as InfoWithTitle;
            if (thisPage == null)
                return;

            // Unlike Text, Title is passed through unchanged, so null or empty text clears
            // TitleLabel.
            var text = newValue as string;
            thisPage.TitleLabel.Text = text;
        }
    }
}
