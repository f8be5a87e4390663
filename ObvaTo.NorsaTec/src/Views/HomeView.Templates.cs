/*
 * Supplies the home page's item templates and bridges the IBaseViewModelPage interface to the
 * page. The action-button template binds each button to an item's Name and Icon and routes every
 * click to Template_Clicked. The group-header template builds a cell whose background depends on
 * the platform. Colors are read through ResourceColor, and the interface's alert and title members
 * forward to the page's own.
 */
using System.Dynamic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AspNetCore.SignalR.Client;
using System.Threading.Tasks;
using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    public partial class HomeView : ContentPage, IBaseViewModelPage
    {
        #region -- Templates --

        /// <summary>
        /// Each read of this property builds a new DataTemplate, and every button it creates
        /// subscribes the same Template_Clicked handler.
        /// </summary>
        DataTemplate ActionButtonTemplate => new DataTemplate(() =>
        {
            var button = new VButton();
            button.SetBinding(VButton.TextProperty, "Name");
            // Text is capped at two lines and the width is fixed at 80 so the buttons line up.
            button.SetValue(VButton.LabelMaxLinesProperty, 2);
            button.SetBinding(VButton.ImageProperty, "Icon");
            button.SetValue(VisualElement.WidthRequestProperty, 80d);
            button.Clicked += Template_Clicked;
            return button;
        });

        DataTemplate GroupHeaderTemplate => new DataTemplate(() =>
        {
            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                Spacing = 0,
                Padding = new Thickness(0)
            };

            var iosBackground = ResourceColor("GalbelixWhite");
            // Android gets a transparent header, iOS gets the resource color, and any other
            // platform keeps the default.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    layout.BackgroundColor = Color.Transparent;
                    break;
                case Device.iOS:
                    layout.BackgroundColor = iosBackground;
                    break;
                default:
                    layout.BackgroundColor = Color.Default;
                    break;
            }

            var label = new Label();
            label.SetBinding(Label.TextProperty, "Name");
            label.FontFamily = "Raleway-SemiBold";
            label.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            label.TextColor = ResourceColor("GalbelixBlack");
            label.Margin = new Thickness(14, 15, 0, 5);
            label.VerticalTextAlignment = TextAlignment.End;
            layout.Children.Add(label);

            // The layout is wrapped in a ViewCell because cell-based templates expect a Cell
            // rather than a bare view.
            return new ViewCell { View = layout };
        });

        /// <summary>
        /// The page's own resources are checked first, then the application's. The indexer throws
        /// if the key is in neither, and the cast throws if the value is not a Color.
        /// </summary>
        Color ResourceColor(string key) =>
            Resources.TryGetValue(key, out var value) ? (Color)value : (Color)Application.Current.Resources[key];

        #endregion

        #region -- IBaseViewModelPage implementation --

        /// <summary>
        /// Explicit implementations forward to ContentPage, so callers holding only the interface
        /// can still open the page's alert dialogs.
        /// </summary>
        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel) => 
            DisplayAlert(title, message, cancel);
        /// <summary>
        /// The returned task yields true when the accept button is chosen.
        /// </summary>
        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel) => 
            DisplayAlert(title, message, accept, cancel);

        string IBaseViewModelPage.Title { 
            get => Title; 
            set => Title = value;
        }
        #endregion
    }
}
