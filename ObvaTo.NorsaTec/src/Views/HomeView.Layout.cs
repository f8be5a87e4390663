/*
 * Builds the home page in code: a header with avatar, search area and chat counter, a bound
 * favourites strip, and a grouped pull-to-refresh contracts list whose footer holds a button and
 * looping carousel.
 */
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ObvaTo.NorsaTec.Views
{
    public partial class HomeView : ContentPage, IBaseViewModelPage
    {
        private ImageButton Chat;
        private ListView ContrList;
        private CarouselView AdCarousel;

        private void InitializeComponent()
        {
            // Header: avatar, search box, chat with notification counter
            var avatarButton = new ImageButton
            {
                WidthRequest = 32,
                HeightRequest = 32,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                CornerRadius = 16,
                Aspect = Aspect.AspectFill
            };
            avatarButton.SetBinding(ImageButton.SourceProperty, "PersonAvatar");
            avatarButton.Clicked += ProfileClick;

            var avatarLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 32,
                HeightRequest = 32,
                Padding = PlatformValue(new Thickness(0, 4), new Thickness(0))
            };
            avatarLayout.Children.Add(avatarButton);

            var searchLabel = new Label
            {
                Text = "Поиск",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = (Color)GetStaticResource("GalbelixDarkMiddleGray"),
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var searchContent = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            searchContent.Children.Add(searchLabel);

            var searchFrame = new Frame
            {
                CornerRadius = 4,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)GetStaticResource("SyroraBackground"),
                HasShadow = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = searchContent
            };
            var searchTap = new TapGestureRecognizer();
            searchTap.Tapped += FindInCatalog_Tapped;
            searchFrame.GestureRecognizers.Add(searchTap);

            var searchLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = PlatformValue(new Thickness(10, 5), new Thickness(10, 0))
            };
            searchLayout.Children.Add(searchFrame);

            var chatButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Padding = PlatformValue(new Thickness(5), new Thickness(0))
            };
            chatButton.SetBinding(ImageButton.SourceProperty, "ChatImage");
            chatButton.Clicked += ChatClick;

            var notifyCountLabel = new Label
            {
                Style = (Style)GetStaticResource("GalbelixNotifyCountLabel")
            };
            notifyCountLabel.SetBinding(Label.TextProperty, "NotifyCount");
            notifyCountLabel.SetBinding(VisualElement.IsVisibleProperty, "NotifyCountVisible");
            AbsoluteLayout.SetLayoutBounds(notifyCountLabel, PlatformValue(
                new Rectangle(22, 2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                new Rectangle(18, -2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)));

            var chatLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.End
            };
            chatLayout.Children.Add(chatButton);
            chatLayout.Children.Add(notifyCountLabel);

            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                Spacing = 0,
                Margin = PlatformValue(new Thickness(10), new Thickness(14))
            };
            headerLayout.Children.Add(avatarLayout);
            headerLayout.Children.Add(searchLayout);
            headerLayout.Children.Add(chatLayout);

            var headerContainer = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                Margin = new Thickness(0)
            };
            Grid.SetRow(headerContainer, 0);
            headerContainer.Children.Add(headerLayout);

            // Favourite templates
            var favouritesLabel = new Label
            {
                Text = "Избранное",
                TextColor = (Color)GetStaticResource("GalbelixBlack"),
                FontFamily = "Raleway-Medium",
                FontSize = 19,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var allTemplatesButton = new Button
            {
                Text = "Все",
                Padding = new Thickness(4),
                HeightRequest = 35,
                WidthRequest = PlatformValue(60d, 58d),
                TextColor = (Color)GetStaticResource("GalbelixDarkGray"),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            allTemplatesButton.Clicked += Templates_Clicked;

            var favouritesHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Spacing = 0
            };
            favouritesHeader.Children.Add(favouritesLabel);
            favouritesHeader.Children.Add(allTemplatesButton);

            var templatesList = new StackLayoutList
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Padding = new Thickness(0, 10),
                Spacing = 5
            };
            templatesList.SetBinding(StackLayoutList.ItemsProperty, "Templates");
            templatesList.SetValue(StackLayoutList.ItemDataTemplateProperty, ActionButtonTemplate);

            var templatesScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(0, 0, 10, 0),
                Padding = new Thickness(0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Start,
                Content = templatesList
            };

            var favouritesContent = new StackLayout();
            favouritesContent.Children.Add(favouritesHeader);
            favouritesContent.Children.Add(templatesScroll);

            var favouritesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill
            };
            favouritesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            favouritesGrid.Children.Add(favouritesContent);

            var favouritesLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Spacing = 10,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(favouritesLayout, 1);
            favouritesLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAnyTemplates");
            favouritesLayout.Children.Add(favouritesGrid);

            // Contracts list with footer
            var newProductButton = new Button
            {
                Text = "+ Новый продукт",
                Style = (Style)GetStaticResource("GalbelixMainButton"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(16, 50, 16, 0)
            };
            newProductButton.Clicked += OpenProduct_Clicked;

            var adItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                ItemSpacing = 0,
                SnapPointsType = SnapPointsType.Mandatory,
                SnapPointsAlignment = SnapPointsAlignment.Center
            };

            var adCarousel = new CarouselView
            {
                Loop = true,
                Margin = new Thickness(16, 20, 16, 30),
                HeightRequest = 80,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemsLayout = adItemsLayout,
                ItemTemplate = new DataTemplate(CreateProductTemplate)
            };

            var listFooter = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };
            listFooter.Children.Add(newProductButton);
            listFooter.Children.Add(adCarousel);

            var contractsList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HorizontalOptions = LayoutOptions.Fill,
                HasUnevenRows = true,
                Margin = new Thickness(0),
                IsGroupingEnabled = true,
                SelectionMode = ListViewSelectionMode.None,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = PlatformValue((Color)GetStaticResource("GalbelixWhite"), Color.Transparent),
                GroupHeaderTemplate = GroupHeaderTemplate,
                ItemTemplate = new DataTemplate(CreateAccountCell),
                Footer = listFooter
            };
            contractsList.SetBinding(ListView.ItemsSourceProperty, "VisibleContracts");
            contractsList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            contractsList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            contractsList.SetValue(iOSSpecific.ListView.GroupHeaderStyleProperty, iOSSpecific.GroupHeaderStyle.Grouped);
            contractsList.ItemTapped += ContractsList_TappedAndroid;
            contractsList.Scrolled += ContrList_OnScrolled;

            var contractsScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Neither,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = contractsList
            };

            var busyIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 30,
                HeightRequest = 30
            };
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsViIndicator");

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(headerContainer);
            rootLayout.Children.Add(favouritesLayout);
            rootLayout.Children.Add(contractsScroll);
            rootLayout.Children.Add(busyIndicator);

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Chat", chatButton);
            if (chatButton.StyleId == null)
                chatButton.StyleId = "Chat";
            nameScope.RegisterName("ContrList", contractsList);
            if (contractsList.StyleId == null)
                contractsList.StyleId = "ContrList";
            nameScope.RegisterName("AdCarousel", adCarousel);
            if (adCarousel.StyleId == null)
                adCarousel.StyleId = "AdCarousel";

            Chat = chatButton;
            ContrList = contractsList;
            AdCarousel = adCarousel;

            SetValue(iOSSpecific.Page.UseSafeAreaProperty, true);
            Style = (Style)GetStaticResource("GalbelixPage");
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            Content = rootLayout;
        }

        private object GetStaticResource(string key)
        {
            // Page resources take precedence over application ones; a key missing from both makes
            // the indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static T PlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                // Other platforms get default(T), for example a zero Thickness.
                default:
                    return default(T);
            }
        }
    }
}
