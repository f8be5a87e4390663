/*
 * Builds in code the list cell for one deposit contract: a rounded frame around a horizontal row
 * of icon, description and sum. Each child binds to the cell's binding context through the
 * properties Icon, Description, SumSum, CurrencySymbol and SumFontSize. Styles and colours come
 * from LookupResource, which checks the page first and then the application.
 */
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    public partial class DepositContractView : ContentPage, IBaseViewModelPage
    {
        public DepositContractView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves a resource key with page-level entries taking precedence over application-level
        /// ones, and returns null when neither dictionary has the key.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // Reached only when the page dictionary is missing or lacks the key; the null check on
            // Application.Current avoids a dereference when no application object exists.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private ViewCell LoadContractCell()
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
                Style = (Style)LookupResource("GalbelixDataLabel"),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            description.SetBinding(Label.TextProperty, "Description");

            var descriptionLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The wrapper fills and expands horizontally, so the description takes whatever width
            // the icon and the sum leave.
            descriptionLayout.Children.Add(description);

            var sum = new SumLabel();
            sum.SetBinding(SumLabel.SumProperty, "SumSum");
            sum.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            // The 200-unit minimum width stops the amount from being squeezed by a long
            // description.
            sum.SetValue(VisualElement.MinimumWidthRequestProperty, 200d);
            sum.SetBinding(SumLabel.FontSizeProperty, "SumFontSize");
            sum.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            sum.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            sum.SetValue(SumLabel.FontFamilyProperty, "Raleway-Medium");

            var row = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 14,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };
            row.Children.Add(icon);
            row.Children.Add(descriptionLayout);
            // The order of insertion sets the layout from left to right: icon, then description,
            // then sum.
            row.Children.Add(sum);

            // (Color)LookupResource throws if "GalbelixWhite" is found in neither dictionary,
            // because unboxing null to a struct fails; the Style cast above just yields null
            // instead.
            var frame = new Frame
            {
                BackgroundColor = (Color)LookupResource("GalbelixWhite"),
                CornerRadius = 10,
                Margin = new Thickness(16, 6, 16, 6),
                Padding = new Thickness(14, 20),
                Content = row
            };

            // Every call creates a fresh view tree, so no two cells share any child views.
            return new ViewCell { View = frame };
        }
    }
}
