/*
 * Builds the item templates for the products page in code instead of XAML. Each template is a
 * factory: every time it is used, it creates new views and binds them by property name to the
 * current item's binding context.
 */
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    public partial class ProductsView : ContentPage
    {
        private DataTemplate CreateProductImageTemplate()
        {
            // The lambda runs once for each item shown, so every item gets its own Image; the
            // "Image" path is looked up on that item.
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 270,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                image.SetBinding(Image.SourceProperty, "Image");
                return image;
            });
        }

        private DataTemplate CreateTermTemplate()
        {
            return new DataTemplate(() =>
            {
                // With a CornerRadius of 18 on a 36-high frame, the radius is half the height, so
                // the frame is drawn as a pill.
                var frame = new Frame
                {
                    CornerRadius = 18,
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(12, 0),
                    HeightRequest = 36
                };
                // The background colour comes from the item rather than a fixed value, so each
                // term can carry its own colouring.
                frame.SetBinding(VisualElement.BackgroundColorProperty, "TermBackgroundColor");

                // Each new frame gets its own recognizer. When it is tapped, the page's
                // Term_Clicked handler receives that frame as the sender.
                var tap = new TapGestureRecognizer();
                tap.Tapped += Term_Clicked;
                frame.GestureRecognizers.Add(tap);

                var label = new Label
                {
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, "Term");
                // The text colour is bound per item, in the same way as the frame background.
                label.SetBinding(Label.TextColorProperty, "TermTextColor");

                frame.Content = label;
                return frame;
            });
        }
    }
}
