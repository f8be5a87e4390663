/*
 * Builds the view for one product entry on the home page, a rounded frame holding a stack with a
 * single image button whose clicks go to Products_Clicked. Colours and styles come from
 * FindStaticResource, which looks in the page's resources first, then the application's, and
 * throws if neither has the key.
 */
using Microsoft.AspNetCore.SignalR.Client;
using ObvaTo.NorsaTec.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlFilePath("Views\\HomeView.xaml")]
    public partial class HomeView : ContentPage, IBaseViewModelPage
    {
        private View CreateProductTemplate()
        {
            var frame = new Frame
            {
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                BackgroundColor = (Color)FindStaticResource("GalbelixWhite"),
                CornerRadius = 10f,
                Padding = new Thickness(0)
            };

            // Only Android and iOS get a margin; on any other platform the frame keeps its default
            // margin.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    frame.Margin = new Thickness(16);
                    break;
                case Device.iOS:
                    frame.Margin = new Thickness(10, 16, 10, 16);
                    break;
            }

            var layout = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Padding = new Thickness(0)
            };

            var button = new ImageButton
            {
                Aspect = Aspect.Fill,
                HeightRequest = 80,
                Style = (Style)FindStaticResource("GalbelixProductButton")
            };
            // The path is resolved against the binding context the button inherits, so each bound
            // item supplies its own Image.
            button.SetBinding(ImageButton.SourceProperty, "Image");
            button.Clicked += Products_Clicked;

            layout.Children.Add(button);
            frame.Content = layout;
            return frame;
        }

        private object FindStaticResource(string key)
        {
            // A page-level key shadows an application-level key of the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"Resource '{key}' not found.");
        }
    }
}
