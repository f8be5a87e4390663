/*
 * Builds the item template for a list of card operations, where each row is a rounded white frame
 * holding an icon, a bold description and an amount with its currency. Every control binds to a
 * property of the row's item: Icon, Description, SumSum, CurrencySymbol and SumFontSize. The
 * template is returned as an object, so the caller casts it back to DataTemplate.
 */
using ObvaTo.NorsaTec.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.ComponentModel;

namespace ObvaTo.NorsaTec.Views
{
    /// <summary>
    /// Детали по карте.
    /// </summary>
    public partial class CardContractView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Обработчик создания темплейтов лейблов по типоа платежа
        /// </summary>
        /// <returns>темплейт</returns>
        private object LoadDataTemplate()
        {
            // The factory delegate runs for each cell created, so every row gets its own controls.
            // Its bindings resolve against that cell's item.
            DataTemplate dt = new DataTemplate(() =>
            {
                // Resources are read when each cell is built, from this page or the application.
                Frame frame = new Frame()
                {
                    BackgroundColor = (Color)FindStaticResource("GalbelixWhite"),
                    CornerRadius = 10,
                    Margin = new Thickness(16, 6, 16, 6),
                    Padding = new Thickness(14, 20),
                };
                StackLayout layout = new StackLayout()
                {
                    Padding = new Thickness(0, 0),
                    Spacing = 14,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill
                };
                // Width, height and minimum sizes are all 40, so a large image source cannot
                // stretch the row.
                Image icon = new Image { VerticalOptions = LayoutOptions.Center, HeightRequest = 40 , WidthRequest =40, MinimumHeightRequest =40, MinimumWidthRequest =40, Margin = new Thickness(0,5) , HorizontalOptions= LayoutOptions.Start};
                icon.SetBinding(Image.SourceProperty, new Binding("Icon"));
                layout.Children.Add(icon);
                // FillAndExpand lets this wrapper take the free horizontal space, which pushes the
                // amount label to the right edge.
                StackLayout titleDesc = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The converters turn "15" into 15.0 and "Bold" into FontAttributes.Bold. These
                // values are set directly on the label, so they override any matching setters in
                // the assigned style.
                Label descriptionLabel = new Label { FontFamily="Raleway-Medium", FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("15"), Style=(Style)FindStaticResource("GalbelixDataLabel"), Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold")
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                titleDesc.Children.Add(descriptionLabel);
                layout.Children.Add(titleDesc);
                // The amount, the currency symbol and the font size all come from the item, so
                // each row can size its own sum.
                SumLabel textSumLabel = new SumLabel();
                textSumLabel.SetBinding(SumLabel.SumProperty, new Binding("SumSum"));
                textSumLabel.SetBinding(SumLabel.CurrencySymbolProperty, new Binding("CurrencySymbol"));
                textSumLabel.MinimumWidthRequest = 200;
                textSumLabel.SetBinding(SumLabel.FontSizeProperty, new Binding("SumFontSize"));
                textSumLabel.VerticalOptions = LayoutOptions.Center;
                textSumLabel.HorizontalOptions = LayoutOptions.End;
                textSumLabel.FontFamily = "Raleway-Medium";
                layout.Children.Add(textSumLabel);
                frame.Content = layout;
                // The variable is reused for an outer wrapper. The row layout stays attached to
                // the frame as its content.
                layout = new StackLayout();
                layout.Children.Add(frame);
                return new ViewCell
                {
                    View = layout
                };
            });
            return dt;

        }
    }
}
