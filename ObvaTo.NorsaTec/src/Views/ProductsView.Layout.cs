/*
 * Builds the deposits page in code, binding the carousel, currency toggles, terms and details to
 * the binding context.
 */
using System;
using System.Diagnostics.Contracts;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    public partial class ProductsView : ContentPage
    {
        private CarouselView Carousel;
        private Label CarouselProgress;
        private Frame CarouselProgressMoreContainer;
        private Label CarouselProgressMoreText;
        private StackLayoutList TermStackLayoutList;

        /// <summary>
        /// Each resource key read here must exist in the application resources.
        /// </summary>
        private void InitializeComponent()
        {
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            Thickness OnPlatform(Thickness android, Thickness ios)
            {
                if (Device.RuntimePlatform == Device.Android)
                    return android;
                if (Device.RuntimePlatform == Device.iOS)
                    return ios;
                return default(Thickness);
            }

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            Style = Resource<Style>("GalbelixPage");

            var pageLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var navBar = new NavBar();
            navBar.SetValue(NavBar.TextProperty, "Вклады");
            navBar.Clicked += Back_Clicked;
            navBar.BackgroundColor = Color.White;
            pageLayout.Children.Add(navBar);

            var scroll = new ScrollView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            var scrollContent = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            Carousel = new CarouselView();
            Carousel.VerticalOptions = LayoutOptions.FillAndExpand;
            Carousel.CurrentItemChanged += CarouselElementChanged;
            Carousel.SetBinding(CarouselView.CurrentItemChangedCommandProperty, "SelectedProductChangedCommand");
            Carousel.SetBinding(ItemsView.ItemsSourceProperty, "Products");
            Carousel.HorizontalOptions = LayoutOptions.Fill;
            Carousel.Margin = new Thickness(0, 0, 0, -20);
            Carousel.SetBinding(CarouselView.CurrentItemProperty, "SelectedProduct");
            Carousel.MinimumHeightRequest = 270;
            Carousel.HeightRequest = 270;
            Carousel.PeekAreaInsets = new Thickness(0, 0, 0, 0);
            Carousel.Loop = false;
            Carousel.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                ItemSpacing = 0,
                SnapPointsType = SnapPointsType.Mandatory,
                SnapPointsAlignment = SnapPointsAlignment.Center
            };
            Carousel.ItemTemplate = CreateProductImageTemplate();
            scrollContent.Children.Add(Carousel);

            var roundedTop = new BoxView
            {
                CornerRadius = new CornerRadius(20, 20, 0, 0),
                BackgroundColor = Resource<Color>("GalbelixWhite"),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            scrollContent.Children.Add(roundedTop);

            var details = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(16, 0),
                Spacing = 0,
                BackgroundColor = Resource<Color>("GalbelixWhite"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            var carouselNavigation = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                MinimumHeightRequest = 30,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var backwardButton = new ImageButton
            {
                Source = ImageSource.FromFile("arrow_back.png"),
                WidthRequest = 25,
                Margin = new Thickness(0, 0, 20, 0),
                VerticalOptions = LayoutOptions.Center
            };
            backwardButton.Clicked += Backward_Clicked;
            carouselNavigation.Children.Add(backwardButton);

            var progressLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            CarouselProgress = new Label();
            CarouselProgress.Style = Resource<Style>("GalbelixDataLabel");
            CarouselProgress.CharacterSpacing = 10;
            CarouselProgress.TextColor = Resource<Color>("GalbelixBlue");
            CarouselProgress.HorizontalTextAlignment = TextAlignment.Center;
            CarouselProgress.FontSize = 20;
            CarouselProgress.FontFamily = "Courier New";
            CarouselProgress.VerticalOptions = LayoutOptions.Center;
            CarouselProgress.Margin = OnPlatform(new Thickness(0, -5, 0, 0), new Thickness(0));
            progressLayout.Children.Add(CarouselProgress);

            CarouselProgressMoreContainer = new Frame();
            CarouselProgressMoreContainer.Margin = OnPlatform(new Thickness(8, 0), new Thickness(10, 0, 0, 0));
            CarouselProgressMoreContainer.Padding = new Thickness(0);
            CarouselProgressMoreContainer.WidthRequest = 20;
            CarouselProgressMoreContainer.HeightRequest = 15;
            CarouselProgressMoreContainer.MinimumHeightRequest = 15;
            CarouselProgressMoreContainer.VerticalOptions = LayoutOptions.Center;
            CarouselProgressMoreContainer.HasShadow = false;
            CarouselProgressMoreContainer.BorderColor = Resource<Color>("GalbelixBlue");

            CarouselProgressMoreText = new Label();
            CarouselProgressMoreText.Margin = OnPlatform(new Thickness(0, -15, 0, 0), new Thickness(0, -5, 0, 0));
            CarouselProgressMoreText.Style = Resource<Style>("GalbelixDataLabel");
            CarouselProgressMoreText.HorizontalOptions = LayoutOptions.Center;
            CarouselProgressMoreText.TextColor = Resource<Color>("GalbelixBlue");
            CarouselProgressMoreText.Text = "+";
            CarouselProgressMoreText.FontSize = 28;
            CarouselProgressMoreContainer.Content = CarouselProgressMoreText;
            progressLayout.Children.Add(CarouselProgressMoreContainer);
            carouselNavigation.Children.Add(progressLayout);

            var forwardButton = new ImageButton
            {
                Source = ImageSource.FromFile("arrow_back.png"),
                WidthRequest = 25,
                Rotation = 180,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0)
            };
            forwardButton.Clicked += Forward_Clicked;
            carouselNavigation.Children.Add(forwardButton);
            details.Children.Add(carouselNavigation);

            var captionLabel = new Label
            {
                FontFamily = "Raleway-SemiBold",
                FontSize = 22,
                TextColor = Resource<Color>("GalbelixBlack"),
                Margin = new Thickness(0, 15, 0, 0),
                BackgroundColor = Color.Transparent
            };
            captionLabel.SetBinding(Label.TextProperty, "Caption");
            details.Children.Add(captionLabel);

            var currencyLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 10),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var currencyTitle = new Label
            {
                FontSize = 17,
                TextColor = Resource<Color>("GalbelixBlack"),
                Text = "Валюта вклада",
                VerticalOptions = LayoutOptions.Center
            };
            currencyLayout.Children.Add(currencyTitle);

            var currencyButtons = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var rubFrame = new Frame
            {
                CornerRadius = 18f,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 36,
                Padding = new Thickness(0),
                HeightRequest = 36
            };
            rubFrame.SetBinding(VisualElement.BackgroundColorProperty, "RubColor");
            rubFrame.SetBinding(VisualElement.IsVisibleProperty, "IsRubButtonEnable");
            var rubTap = new TapGestureRecognizer();
            rubTap.Tapped += Rub_Tapped;
            rubFrame.GestureRecognizers.Add(rubTap);
            var rubLabel = new Label
            {
                FontSize = 16,
                Text = "₽",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            rubLabel.SetBinding(Label.TextColorProperty, "RubFontColor");
            rubFrame.Content = rubLabel;
            currencyButtons.Children.Add(rubFrame);

            var usdFrame = new Frame
            {
                CornerRadius = 18f,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 36,
                Padding = new Thickness(0),
                HeightRequest = 36,
                Margin = new Thickness(15, 0, 0, 0)
            };
            usdFrame.SetBinding(VisualElement.BackgroundColorProperty, "UsdColor");
            usdFrame.SetBinding(VisualElement.IsVisibleProperty, "IsUsdButtonEnable");
            var usdTap = new TapGestureRecognizer();
            usdTap.Tapped += Usd_Tapped;
            usdFrame.GestureRecognizers.Add(usdTap);
            var usdLabel = new Label
            {
                FontSize = 16,
                Text = "$",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            usdLabel.SetBinding(Label.TextColorProperty, "UsdFontColor");
            usdFrame.Content = usdLabel;
            currencyButtons.Children.Add(usdFrame);

            var eurFrame = new Frame
            {
                CornerRadius = 18f,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 36,
                Padding = new Thickness(0),
                HeightRequest = 36,
                Margin = new Thickness(15, 0, 0, 0)
            };
            eurFrame.SetBinding(VisualElement.BackgroundColorProperty, "EurColor");
            eurFrame.SetBinding(VisualElement.IsVisibleProperty, "IsEurButtonEnable");
            var eurTap = new TapGestureRecognizer();
            eurTap.Tapped += Eur_Tapped;
            eurFrame.GestureRecognizers.Add(eurTap);
            var eurLabel = new Label
            {
                FontSize = 16,
                Text = "€",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            eurLabel.SetBinding(Label.TextColorProperty, "EurFontColor");
            eurFrame.Content = eurLabel;
            currencyButtons.Children.Add(eurFrame);

            currencyLayout.Children.Add(currencyButtons);
            details.Children.Add(currencyLayout);

            var termOuter = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };

            var termLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var termKindLabel = new Label
            {
                FontSize = 17,
                TextColor = Resource<Color>("GalbelixBlack"),
                VerticalOptions = LayoutOptions.Center
            };
            termKindLabel.SetBinding(Label.TextProperty, "TermKindText");
            termLayout.Children.Add(termKindLabel);

            var termListContainer = new StackLayout
            {
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            TermStackLayoutList = new StackLayoutList();
            TermStackLayoutList.Orientation = StackOrientation.Horizontal;
            TermStackLayoutList.VerticalOptions = LayoutOptions.Start;
            TermStackLayoutList.Padding = new Thickness(0, 5);
            TermStackLayoutList.Margin = new Thickness(0);
            TermStackLayoutList.Spacing = 15;
            TermStackLayoutList.SetBinding(StackLayoutList.ItemsProperty, "CurrencyDeposits");
            TermStackLayoutList.SetValue(StackLayoutList.ItemDataTemplateProperty, CreateTermTemplate());
            termListContainer.Children.Add(TermStackLayoutList);
            termLayout.Children.Add(termListContainer);
            termOuter.Children.Add(termLayout);
            details.Children.Add(termOuter);

            var rateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 15, 0, 25),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var rateImage = new Image
            {
                Source = ImageSource.FromFile("interest_rate.png"),
                WidthRequest = 45,
                HeightRequest = 45,
                MinimumHeightRequest = 45,
                MinimumWidthRequest = 45,
                VerticalOptions = LayoutOptions.Center
            };
            rateLayout.Children.Add(rateImage);

            var rateLabel = new Label
            {
                Margin = new Thickness(20, 0, 0, 0),
                FontSize = 17,
                TextColor = Resource<Color>("GalbelixBlack"),
                VerticalOptions = LayoutOptions.Center
            };
            var rateText = new FormattedString();
            rateText.Spans.Add(new Span { Text = "Процентная ставка " });
            var rateValue = new Span();
            rateValue.SetBinding(Span.TextProperty, "PercenRate");
            rateText.Spans.Add(rateValue);
            rateText.Spans.Add(new Span { Text = "%" });
            rateLabel.FormattedText = rateText;
            rateLayout.Children.Add(rateLabel);
            details.Children.Add(rateLayout);

            var minSumLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var minSumImage = new Image
            {
                Source = ImageSource.FromFile("min_sum.png"),
                WidthRequest = 45,
                HeightRequest = 45,
                MinimumHeightRequest = 45,
                MinimumWidthRequest = 45,
                VerticalOptions = LayoutOptions.Center
            };
            minSumLayout.Children.Add(minSumImage);

            var minSumLabel = new Label
            {
                Margin = new Thickness(20, 0, 0, 0),
                FontSize = 17,
                TextColor = Resource<Color>("GalbelixBlack"),
                VerticalOptions = LayoutOptions.Center
            };
            var minSumText = new FormattedString();
            minSumText.Spans.Add(new Span { Text = "Минимальная сумма " });
            var minSumValue = new Span();
            minSumValue.SetBinding(Span.TextProperty, "MinSum");
            minSumText.Spans.Add(minSumValue);
            minSumText.Spans.Add(new Span { Text = " " });
            var currencySymbol = new Span();
            currencySymbol.SetBinding(Span.TextProperty, "CurrencySymbol");
            minSumText.Spans.Add(currencySymbol);
            minSumLabel.FormattedText = minSumText;
            minSumLayout.Children.Add(minSumLabel);
            details.Children.Add(minSumLayout);

            var conditionsLayout = new StackLayout
            {
                Margin = new Thickness(0, 25, 0, 10),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };

            var replenishmentLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var replenishmentLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 15,
                Text = "Пополнение",
                VerticalOptions = LayoutOptions.Center
            };
            replenishmentLayout.Children.Add(replenishmentLabel);
            var replenishmentImage = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                MinimumHeightRequest = 20,
                MinimumWidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            replenishmentImage.SetBinding(Image.SourceProperty, "ReplenishmentImage");
            replenishmentLayout.Children.Add(replenishmentImage);
            conditionsLayout.Children.Add(replenishmentLayout);

            var expOperationsLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var expOperationsLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 15,
                Text = "Расходные операции",
                VerticalOptions = LayoutOptions.Center
            };
            expOperationsLayout.Children.Add(expOperationsLabel);
            var expOperationsImage = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                MinimumHeightRequest = 20,
                MinimumWidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            expOperationsImage.SetBinding(Image.SourceProperty, "ExpOperationsImage");
            expOperationsLayout.Children.Add(expOperationsImage);
            conditionsLayout.Children.Add(expOperationsLayout);

            var earlyDissolutionLayout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var earlyDissolutionLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 15,
                Text = "Досрочное расторжение",
                VerticalOptions = LayoutOptions.Center
            };
            earlyDissolutionLayout.Children.Add(earlyDissolutionLabel);
            var earlyDissolutionImage = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                MinimumHeightRequest = 20,
                MinimumWidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            earlyDissolutionImage.SetBinding(Image.SourceProperty, "EarlyDissolutionImage");
            earlyDissolutionLayout.Children.Add(earlyDissolutionImage);
            conditionsLayout.Children.Add(earlyDissolutionLayout);
            details.Children.Add(conditionsLayout);

            var detailsButton = new Button
            {
                Style = Resource<Style>("GalbelixMainButton"),
                Text = "Подробные условия",
                Margin = new Thickness(0, 25),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            detailsButton.Clicked += OpenNewProduct_Clicked;
            details.Children.Add(detailsButton);

            scrollContent.Children.Add(details);
            scroll.Content = scrollContent;
            pageLayout.Children.Add(scroll);
            Content = pageLayout;
        }
    }
}
