/*
 * Builds, in code, the list cell that shows one transaction on the card page: a rounded white
 * frame holding a horizontal row of a category image, a stack with description and category text,
 * and a right-aligned amount. Every value shown comes from bindings on the cell's binding context,
 * and colours and label style come from resources looked up by key.
 */
using ObvaTo.NorsaTec.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ExpensesAnalysis;
using Xamarin.Forms.PlatformConfiguration;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CardView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Searches the page's own resources first and then the application's, so a page-level
        /// entry overrides an app-wide one; returns null when neither holds the key, which callers
        /// must allow for.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        private ViewCell CreateTransactionCell()
        {
            var cell = new ViewCell();

            var frame = new Frame
            {
                CornerRadius = 10f,
                Margin = new Thickness(16, 0, 16, 10),
                Padding = new Thickness(14, 20)
            };
            var white = FindResource("GalbelixWhite");
            // Checking the type also covers a missing key, and in either case the frame keeps its
            // default background.
            if (white is Color)
            {
                frame.BackgroundColor = (Color)white;
            }

            var row = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 14,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };

            var image = new Image
            {
                Margin = new Thickness(0, 5),
                WidthRequest = 40,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                MinimumWidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // No binding here sets a source, so each path is resolved against whatever binding
            // context the cell receives.
            image.SetBinding(Image.SourceProperty, "MCCImage");
            row.Children.Add(image);

            var texts = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The "as" cast yields null for a missing or non-Style resource, leaving both labels
            // with only the properties set below.
            var dataLabelStyle = FindResource("GalbelixDataLabel") as Style;

            var descriptionLabel = new Label
            {
                FontFamily = "Raleway-Medium",
                FontSize = 15,
                Style = dataLabelStyle,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            texts.Children.Add(descriptionLabel);

            var categoryLabel = new Label
            {
                Style = dataLabelStyle,
                FontSize = 13,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            categoryLabel.SetBinding(Label.TextProperty, "MCCName");
            texts.Children.Add(categoryLabel);

            row.Children.Add(texts);

            var sumLabel = new SumLabel();
            sumLabel.SetBinding(SumLabel.SumProperty, "SumSum");
            sumLabel.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            // A minimum width of 200 keeps room for the amount, while the texts stack expands to
            // fill what remains.
            sumLabel.SetValue(VisualElement.MinimumWidthRequestProperty, 200d);
            sumLabel.SetBinding(SumLabel.FontSizeProperty, "SumFontSize");
            sumLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            sumLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            sumLabel.SetValue(SumLabel.FontFamilyProperty, "Raleway-Medium");
            row.Children.Add(sumLabel);

            // The row becomes the frame's content and the frame becomes the cell's view, so the
            // frame's margin spaces adjacent cells.
            frame.Content = row;
            cell.View = frame;
            return cell;
        }
    }
}
