/*
 * Builds the credit contract page in code: balance and payment buttons, an info/history switch, an
 * action list shown by IsDataMode, and an initially hidden date-filtered history list, with a
 * loading indicator overlaid.
 */
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CreditContractView : ContentPage, IBaseViewModelPage
    {
        private StackLayout SW;
        private BoxView TwoSwitchBW;
        private ScrollView SV;
        private StackLayout HistoryLayout;
        private CysalinDatePicker DP_Begin;
        private CysalinDatePicker DP_End;
        private ListView LV;

        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            Style = Resource<Style>("GalbelixPage");

            var rootLayout = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            var rootGrid = new Grid();
            var mainStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var navBar = new NavBar();
            navBar.SetBinding(NavBar.TextProperty, "Alias");
            navBar.Clicked += Back_Clicked;
            mainStack.Children.Add(navBar);

            SW = new StackLayout
            {
                Margin = new Thickness(16, 0, 16, 20),
                Spacing = 0,
                Padding = new Thickness(0)
            };
            SW.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");

            var restLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(0, 15),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start
            };
            restLayout.SetBinding(VisualElement.IsVisibleProperty, "IsOpen");
            restLayout.Children.Add(new Label
            {
                Text = "Остаток",
                Style = Resource<Style>("GalbelixEditLabel"),
                FontFamily = "Raleway-Medium",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(0)
            });
            var restSum = new SumLabel();
            restSum.SetBinding(SumLabel.SumProperty, "SumRest");
            restSum.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            restSum.SetValue(SumLabel.FontSizeProperty, "25");
            restSum.SetValue(SumLabel.FontFamilyProperty, "Raleway-SemiBold");
            restSum.VerticalOptions = LayoutOptions.Center;
            restSum.Margin = new Thickness(0);
            restLayout.Children.Add(restSum);
            SW.Children.Add(restLayout);

            var payDateLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 15),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start
            };
            payDateLayout.SetBinding(VisualElement.IsVisibleProperty, "IsOpen");
            payDateLayout.Children.Add(new Label
            {
                Text = "Дата ближайшего платежа",
                Style = Resource<Style>("GalbelixEditLabel"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = "Raleway-Medium",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(0)
            });
            var payDateLabel = new Label
            {
                Style = Resource<Style>("GalbelixDataLabel"),
                HorizontalOptions = LayoutOptions.Center
            };
            payDateLabel.SetBinding(Label.TextProperty, "MinPayDate", stringFormat: "{0:dd MMMM yyyy. HH:mm}");
            payDateLayout.Children.Add(payDateLabel);
            SW.Children.Add(payDateLayout);

            var paySumLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start
            };
            paySumLayout.SetBinding(VisualElement.IsVisibleProperty, "IsOpen");
            paySumLayout.Children.Add(new Label
            {
                Text = "Ближайший платёж",
                Style = Resource<Style>("GalbelixEditLabel"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = "Raleway-Medium",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(0)
            });
            var paySum = new SumLabel();
            paySum.SetBinding(SumLabel.SumProperty, "SumPaySum");
            paySum.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            paySum.SetValue(SumLabel.FontSizeProperty, "Medium");
            paySum.VerticalOptions = LayoutOptions.Center;
            paySum.Margin = new Thickness(0);
            paySumLayout.Children.Add(paySum);
            SW.Children.Add(paySumLayout);

            var buttonsGrid = new Grid { Margin = new Thickness(0, 25, 0, 0) };
            buttonsGrid.SetBinding(VisualElement.IsVisibleProperty, "BoolIsCanDepositOrWithdraw");
            buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

            var depositButton = new Button
            {
                Style = Resource<Style>("GalbelixMainButton"),
                Text = "Пополнить",
                Margin = new Thickness(0, 0, 12, 0)
            };
            depositButton.SetBinding(VisualElement.IsVisibleProperty, "BoolIsCanDeposit");
            depositButton.Clicked += OperationDeposit_Clicked;
            buttonsGrid.Children.Add(depositButton, 0, 0);

            var payButton = new Button
            {
                Style = Resource<Style>("GalbelixSecondButton"),
                Text = "Оплатить",
                Margin = new Thickness(12, 0, 0, 0)
            };
            payButton.SetBinding(VisualElement.IsVisibleProperty, "BoolIsCanWithdraw");
            payButton.Clicked += Catalog_Clicked;
            buttonsGrid.Children.Add(payButton, 1, 0);

            SW.Children.Add(buttonsGrid);
            mainStack.Children.Add(SW);

            var modeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            modeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            modeGrid.RowDefinitions.Add(new RowDefinition());

            TwoSwitchBW = new BoxView
            {
                CornerRadius = new CornerRadius(20, 20, 0, 0),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Resource<Color>("GalbelixWhiteWhiteGray")
            };
            modeGrid.Children.Add(TwoSwitchBW);

            var modeSwitch = new TwoSwitch();
            modeSwitch.SetValue(TwoSwitch.FirstTextProperty, "Информация");
            modeSwitch.SetValue(TwoSwitch.SecondTextProperty, "История");
            modeSwitch.SetBinding(TwoSwitch.IsSecondProperty, "IsHistoryMode");
            modeSwitch.PropertyChanged += DataModeArea_OnPropertyChanged;
            modeSwitch.Margin = new Thickness(0);
            modeGrid.Children.Add(modeSwitch);
            mainStack.Children.Add(modeGrid);

            SV = new ScrollView
            {
                Padding = PlatformThickness(new Thickness(0, 20), new Thickness(0, 15)),
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                BackgroundColor = Resource<Color>("GalbelixWhiteWhiteGray")
            };
            SV.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
            SV.SetBinding(VisualElement.IsVisibleProperty, "IsDataMode");

            var scrollStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            var dataStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 21),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var aliasFrame = new Frame
            {
                BackgroundColor = Resource<Color>("GalbelixWhite"),
                MinimumHeightRequest = 65,
                HeightRequest = 65,
                CornerRadius = 4,
                Padding = new Thickness(12, 0, 0, 0),
                Margin = PlatformThickness(new Thickness(16, 20, 16, 15), new Thickness(16, 15, 16, 15))
            };
            var aliasEditTap = new TapGestureRecognizer();
            aliasEditTap.SetBinding(TapGestureRecognizer.CommandProperty, "AliasEditCommand");
            aliasFrame.GestureRecognizers.Add(aliasEditTap);

            var aliasGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0)
            };
            aliasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(99, GridUnitType.Star) });
            aliasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            aliasGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var aliasContent = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            var aliasViewLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0
            };
            aliasViewLayout.SetBinding(VisualElement.IsVisibleProperty, "AliasViewMode");
            aliasViewLayout.Children.Add(new Label
            {
                Text = "Переименовать счёт",
                Style = Resource<Style>("GalbelixDataLabelLabel"),
                Margin = new Thickness(0, 0, 0, 5)
            });
            var aliasLabel = new Label
            {
                Style = Resource<Style>("GalbelixDataLabel"),
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0)
            };
            aliasLabel.SetBinding(Label.TextProperty, "TempAlias");
            aliasViewLayout.Children.Add(aliasLabel);
            aliasContent.Children.Add(aliasViewLayout);

            var aliasEditGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0)
            };
            aliasEditGrid.SetBinding(VisualElement.IsVisibleProperty, "AliasEditMode");
            aliasEditGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(99, GridUnitType.Star) });
            aliasEditGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            aliasEditGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var aliasEntry = new RoundedEntry();
            aliasEntry.SetBinding(RoundedEntry.TextProperty, "TempAlias");
            aliasEntry.SetValue(RoundedEntry.SpellCheckProperty, false);
            aliasEntry.SetValue(RoundedEntry.EntryMaxLengthProperty, 30);
            aliasEditGrid.Children.Add(aliasEntry);

            var aliasSaveButton = new ImageButton
            {
                Padding = PlatformThickness(new Thickness(6), new Thickness(10)),
                Source = "succes.png",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 5, 0)
            };
            aliasSaveButton.SetBinding(ImageButton.CommandProperty, "AliasSaveCommand");
            aliasEditGrid.Children.Add(aliasSaveButton, 1, 0);

            var aliasCancelButton = new ImageButton
            {
                Padding = PlatformThickness(new Thickness(6), new Thickness(10)),
                Source = "error.png",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            aliasCancelButton.SetBinding(ImageButton.CommandProperty, "AliasCancelCommand");
            aliasEditGrid.Children.Add(aliasCancelButton, 2, 0);

            aliasContent.Children.Add(aliasEditGrid);
            aliasGrid.Children.Add(aliasContent, 0, 0);

            var aliasEditButton = new ImageButton
            {
                Padding = PlatformThickness(new Thickness(4), new Thickness(7)),
                Source = "edit.png",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 12, 0)
            };
            aliasEditButton.SetBinding(ImageButton.CommandProperty, "AliasEditCommand");
            aliasEditButton.SetBinding(VisualElement.IsVisibleProperty, "AliasViewMode");
            aliasGrid.Children.Add(aliasEditButton, 2, 0);

            aliasFrame.Content = aliasGrid;
            dataStack.Children.Add(aliasFrame);

            var infoButton = new FrameButton
            {
                Padding = new Thickness(4, 4, 4, 0),
                Margin = new Thickness(12, 0, 12, 4)
            };
            infoButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            infoButton.SetValue(FrameButton.TitleProperty, "Информация");
            infoButton.SetValue(FrameButton.ImageSourceProperty, "info.png");
            infoButton.OnClick += Info_Clicked;
            dataStack.Children.Add(infoButton);

            var statementButton = new FrameButton
            {
                Padding = new Thickness(4, 4, 4, 0),
                Margin = new Thickness(12, 0, 12, 4)
            };
            statementButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            statementButton.SetValue(FrameButton.TitleProperty, "Выписка");
            statementButton.SetValue(FrameButton.ImageSourceProperty, "history.png");
            statementButton.OnClick += Statement_Clicked;
            dataStack.Children.Add(statementButton);

            var detailButton = new FrameButton
            {
                Padding = new Thickness(4, 4, 4, 0),
                Margin = new Thickness(12, 0, 12, 6)
            };
            detailButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            detailButton.SetValue(FrameButton.TitleProperty, "Реквизиты");
            detailButton.SetBinding(VisualElement.IsVisibleProperty, "IsViDetails");
            detailButton.SetValue(FrameButton.ImageSourceProperty, "requisites.png");
            detailButton.OnClick += Detail_Clicked;
            dataStack.Children.Add(detailButton);

            var scheduleButton = new FrameButton
            {
                Padding = new Thickness(4, 4, 4, 0),
                Margin = new Thickness(12, 0, 12, 6)
            };
            scheduleButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            scheduleButton.SetValue(FrameButton.TitleProperty, "График платежей");
            scheduleButton.SetValue(FrameButton.ImageSourceProperty, "history.png");
            scheduleButton.OnClick += CreditShedule_Clicked;
            dataStack.Children.Add(scheduleButton);

            var visibilityLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Padding = new Thickness(0)
            };
            var visibilityFrame = new Frame
            {
                BackgroundColor = Resource<Color>("GalbelixWhite"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10,
                Padding = new Thickness(6, 0, 8, 0),
                HeightRequest = 65,
                Margin = PlatformThickness(new Thickness(16, 10, 16, 10), new Thickness(16, 10, 16, 10)),
                HasShadow = false
            };
            var visibilityRow = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            visibilityRow.Children.Add(new Image
            {
                Source = "hide.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            });
            visibilityRow.Children.Add(new Label
            {
                Text = "Отображать",
                Style = Resource<Style>("GalbelixDataLabel"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(16, 0, 0, 0)
            });
            var visibilitySwitch = new GalbelixSwitch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            visibilitySwitch.SetBinding(GalbelixSwitch.IsToggledProperty, "IsVisible");
            visibilitySwitch.Toggled += IsVisible_Toggled;
            visibilityRow.Children.Add(visibilitySwitch);

            visibilityFrame.Content = visibilityRow;
            visibilityLayout.Children.Add(visibilityFrame);
            dataStack.Children.Add(visibilityLayout);
            scrollStack.Children.Add(dataStack);
            SV.Content = scrollStack;
            mainStack.Children.Add(SV);

            HistoryLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Resource<Color>("GalbelixWhiteWhiteGray")
            };

            var periodGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 5)
            };
            periodGrid.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
            periodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            periodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            periodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            periodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            periodGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var periodLabel = new Label
            {
                Text = "Период:",
                Style = Resource<Style>("GalbelixDataLabel"),
                VerticalOptions = LayoutOptions.Center,
                TextColor = Resource<Color>("GalbelixBlue"),
                Margin = new Thickness(0, 0, 10, 0)
            };
            var periodTap = new TapGestureRecognizer();
            periodTap.Tapped += Period_Clicked;
            periodLabel.GestureRecognizers.Add(periodTap);
            periodGrid.Children.Add(periodLabel, 0, 0);

            DP_Begin = new CysalinDatePicker
            {
                Margin = PlatformThickness(new Thickness(0), new Thickness(0, 4, 0, 4))
            };
            DP_Begin.SetBinding(DatePicker.DateProperty, "DateBegin");
            DP_Begin.DateSelected += OnChangePeriod;
            periodGrid.Children.Add(DP_Begin, 1, 0);

            var dashLabel = new Label
            {
                Text = " - ",
                Style = Resource<Style>("GalbelixDataLabel"),
                VerticalOptions = LayoutOptions.Center
            };
            periodGrid.Children.Add(dashLabel, 2, 0);

            DP_End = new CysalinDatePicker
            {
                Margin = PlatformThickness(new Thickness(0), new Thickness(0, 4, 0, 4))
            };
            DP_End.SetBinding(DatePicker.DateProperty, "DateEnd");
            DP_End.DateSelected += OnChangePeriod;
            periodGrid.Children.Add(DP_End, 3, 0);

            HistoryLayout.Children.Add(periodGrid);

            HistoryLayout.Children.Add(new BoxView
            {
                Style = Resource<Style>("GalbelixSeparatorBoxView"),
                Margin = new Thickness(0)
            });

            LV = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Resource<Color>("GalbelixWhiteWhiteGray"),
                SelectionMode = ListViewSelectionMode.None,
                IsPullToRefreshEnabled = true
            };
            LV.SetBinding(ListView.ItemsSourceProperty, "Operations");
            LV.ItemTapped += ListView_ItemTapped;
            LV.Scrolled += LV_OnScrolled;
            LV.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            LV.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");

            LV.GroupHeaderTemplate = CreateItemTemplate();
            LV.ItemTemplate = CreateContractItemTemplate();

            HistoryLayout.Children.Add(LV);
            mainStack.Children.Add(HistoryLayout);
            rootGrid.Children.Add(mainStack);

            var indicator = new ActivityIndicator
            {
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30
            };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsViIndicator");
            rootGrid.Children.Add(indicator);

            rootLayout.Children.Add(rootGrid,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));

            Content = rootLayout;
        }

        /// <summary>
        /// A missing key throws from the dictionary indexer, and a value of another type fails the
        /// cast.
        /// </summary>
        private static T Resource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Android gets the first value and iOS the second; any other platform gets zero.
        /// </summary>
        private static Thickness PlatformThickness(Thickness android, Thickness ios)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return ios;
                default:
                    return new Thickness(0);
            }
        }
    }
}
