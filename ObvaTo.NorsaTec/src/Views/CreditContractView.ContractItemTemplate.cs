/*
 * Builds the item template for the credit contract list, in which each item becomes a ViewCell
 * holding a white rounded card. The card holds one horizontal row with an icon, a description and
 * an amount, in that order. Every value in the row is bound by property name (Icon, Description,
 * SumSum, CurrencySymbol, SumFontSize) and resolves against the list item that becomes the cell's
 * binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CreditContractView : ContentPage, IBaseViewModelPage
    {
        private DataTemplate CreateContractItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // controls and bindings instead of sharing one set.
            return new DataTemplate(() =>
            {
                var icon = new Image
                {
                    Margin = new Thickness(0, 5),
                    WidthRequest = 40,
                    HeightRequest = 40,
                    MinimumHeightRequest = 40,
                    MinimumWidthRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                icon.SetBinding(Image.SourceProperty, "Icon");

                var description = new Label
                {
                    FontFamily = "Raleway-Medium",
                    FontSize = 15,
                    Style = (Style)FindStaticResource("GalbelixDataLabel"),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                };
                description.SetBinding(Label.TextProperty, "Description");

                // The vertical stack fills and expands across the width left over by the icon and
                // the amount, which pushes the amount to the right edge.
                var descriptionStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                descriptionStack.Children.Add(description);

                var sum = new SumLabel();
                sum.SetBinding(SumLabel.SumProperty, "SumSum");
                sum.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
                // When the row is too narrow, the amount keeps at least 200 units of width, so the
                // description is the part that gets squeezed.
                sum.MinimumWidthRequest = 200;
                // The font size comes from the bound item, so each item can set its own size.
                sum.SetBinding(SumLabel.FontSizeProperty, "SumFontSize");
                sum.VerticalOptions = LayoutOptions.Center;
                sum.HorizontalOptions = LayoutOptions.End;
                sum.SetValue(SumLabel.FontFamilyProperty, "Raleway-Medium");

                var row = new StackLayout
                {
                    Padding = new Thickness(0),
                    Spacing = 14,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill
                };
                row.Children.Add(icon);
                row.Children.Add(descriptionStack);
                row.Children.Add(sum);

                // The side margins inset the card from the cell edges, and the top and bottom
                // margins of 6 leave 12 units between neighbouring cards.
                var card = new Frame
                {
                    BackgroundColor = (Color)FindStaticResource("GalbelixWhite"),
                    CornerRadius = 10,
                    Margin = new Thickness(16, 6, 16, 6),
                    Padding = new Thickness(14, 20),
                    Content = row
                };

                var container = new StackLayout();
                container.Children.Add(card);

                return new ViewCell { View = container };
            });
        }
    }
}
