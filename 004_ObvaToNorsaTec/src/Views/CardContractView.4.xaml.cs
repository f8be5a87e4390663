using ObvaTo.NorsaTec.ViewModels;

using Xamarin.Forms;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CardContractView : ContentPage, IBaseViewModelPage
    {
        private object LoadDataTemplate()
        {
            var view = new ViewCell();
            // The cast throws if this resource is not a Color.
            view.SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell.DefaultBackgroundColorProperty, (Color)FindStaticResource("GalbelixWhiteWhiteGray"));

            var layout = new StackLayout();
            layout.Margin = new Thickness(20, 0);
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.Padding = new Thickness(10);
            layout.Spacing = 0;

            var label = new Label();
            label.SetBinding(Label.TextProperty, "Name");
            label.FontSize = 18;
            // FontSize, Margin and FontFamily are set directly, so they override any matching
            // setters in this style whatever the order.
            label.Style = (Style)FindStaticResource("GalbelixCaptionLabel");
            label.Margin = new Thickness(0);
            label.FontFamily = "Raleway-Medium";

            layout.Children.Add(label);
            view.View = layout;
            return view;
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Falls back to the application dictionary when the page has no matching key; the
            // indexer throws if neither dictionary defines it.
            return Application.Current.Resources[key];
        }
    }
}
