/*
 * Builds, in code, the tile for one payment card. The tile is a tappable stack holding a
 * fixed-size grid, where a bound image button is overlaid with number and alias captions, with a
 * state caption below. A tap on the outer stack and a click on the image button both call
 * Card_Clicked. Sizes come from PlatformSize, and styles and colors come from FindResource. The
 * item bound to the tile must expose CardBackgroundColor, Image, ShortNumber, Alias and
 * CardStateCaption.
 */
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CardContractView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public CardContractView()
        {
            // Loads the XAML-declared part of the page, including any page-level Resources that
            // FindResource searches first.
            InitializeComponent();

        }

        /// <summary>
        /// Разметка плитки платежной карты для шаблона данных
        /// </summary>
        private View LoadCardTemplate()
        {
            var cardLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            // The whole tile, including the state caption under the card, responds to a tap
            // through this recognizer.
            var cardTap = new TapGestureRecognizer();
            cardTap.Tapped += Card_Clicked;
            cardLayout.GestureRecognizers.Add(cardTap);

            // The grid requests 110 by 64 on Android and 105 by 61 on iOS; on other platforms both
            // are -1, which Xamarin treats as no size request.
            var cardGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = PlatformSize(110d, 105d),
                MinimumWidthRequest = PlatformSize(110d, 105d),
                HeightRequest = PlatformSize(64d, 61d),
                MinimumHeightRequest = PlatformSize(64d, 61d)
            };
            cardGrid.SetBinding(VisualElement.BackgroundColorProperty, "CardBackgroundColor");
            // A single star row puts the button and the caption stack in the same cell, so the
            // captions are drawn over the card image.
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });

            var cardButton = new ImageButton
            {
                Style = (Style)FindResource("GalbelixCardButton"),
                CornerRadius = 4,
                WidthRequest = 120d,
                HeightRequest = 70d
            };
            cardButton.SetBinding(ImageButton.SourceProperty, "Image");
            cardButton.Clicked += Card_Clicked;
            cardGrid.Children.Add(cardButton);

            // Vertical End keeps the number and alias at the bottom edge of the card image.
            var captionLayout = new StackLayout
            {
                Margin = new Thickness(5),
                Spacing = 0,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.End
            };

            var numberLabel = new Label
            {
                Style = (Style)FindResource("GalbelixDataLabelLabel"),
                HorizontalOptions = LayoutOptions.End,
                TextColor = (Color)FindResource("GalbelixWhite"),
                Margin = new Thickness(0),
                BackgroundColor = (Color)FindResource("GalbelixTransparentBlack")
            };
            numberLabel.SetBinding(Label.TextProperty, "ShortNumber");
            captionLayout.Children.Add(numberLabel);

            var aliasLabel = new Label
            {
                Style = (Style)FindResource("GalbelixDataLabelLabel"),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = (Color)FindResource("GalbelixWhite"),
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.TailTruncation,
                BackgroundColor = (Color)FindResource("GalbelixTransparentBlack")
            };
            aliasLabel.SetBinding(Label.TextProperty, "Alias");
            captionLayout.Children.Add(aliasLabel);

            cardGrid.Children.Add(captionLayout);
            cardLayout.Children.Add(cardGrid);

            // Added to the outer stack after the grid, so the state text sits below the card
            // rather than on it.
            var stateLabel = new Label
            {
                Style = (Style)FindResource("GalbelixDataLabel"),
                HorizontalOptions = LayoutOptions.Center
            };
            stateLabel.SetBinding(Label.TextProperty, "CardStateCaption");
            cardLayout.Children.Add(stateLabel);

            return cardLayout;
        }

        /// <summary>
        /// Размер в зависимости от платформы
        /// </summary>
        private static double PlatformSize(double android, double ios)
        {
            // Any platform other than Android or iOS falls to the -1 default.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return ios;
                default:
                    return -1d;
            }
        }

        /// <summary>
        /// Найти ресурс страницы или приложения по ключу
        /// </summary>
        private object FindResource(string key)
        {
            // A key found in the page resources wins; otherwise the application dictionary's
            // indexer is used, and it throws for a key it does not contain.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
