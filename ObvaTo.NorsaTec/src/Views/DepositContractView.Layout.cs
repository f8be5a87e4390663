/*
 * Builds the deposit contract page in code, binding its controls to view-model properties by name
 * and wiring their events to handlers elsewhere in this partial class.
 */
using Xamarin.Forms;
using ExpensesAnalysisControl = ObvaTo.NorsaTec.ExpensesAnalysis.ExpensesAnalysis;

namespace ObvaTo.NorsaTec.Views
{
    public partial class DepositContractView : ContentPage, ViewModels.IBaseViewModelPage
    {
        private StackLayout SW;
        private ScrollView SV;
        private StackLayout HistoryLayout;
        private ExpensesAnalysisControl ExpensesAnalysis;

        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            Style = (Style)Application.Current.Resources["GalbelixPage"];

            var relativeLayout = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            var mainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };

            var pageStack = new StackLayout { Margin = new Thickness(0), Padding = new Thickness(0), Spacing = 0 };

            var navBar = new NavBar();
            navBar.SetBinding(NavBar.TextProperty, "Alias");
            navBar.Clicked += Back_Clicked;
            pageStack.Children.Add(navBar);

            // Balance, rate and operation buttons
            SW = new StackLayout { Spacing = 0, Padding = new Thickness(0), Margin = new Thickness(16, 0, 16, 20) };
            SW.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");

            var balanceStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start
            };
            balanceStack.SetBinding(VisualElement.IsVisibleProperty, "IsOpen");

            var sumLabel = new SumLabel();
            sumLabel.SetValue(SumLabel.FontSizeProperty, "25");
            sumLabel.SetValue(SumLabel.FontFamilyProperty, "Raleway-SemiBold");
            sumLabel.SetBinding(SumLabel.SumProperty, "SumDisposableLimit");
            sumLabel.Margin = new Thickness(0, 0, 0, 0);
            sumLabel.SetBinding(SumLabel.CurrencySymbolProperty, "CurrencySymbol");
            balanceStack.Children.Add(sumLabel);

            var rateStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0)
            };
            rateStack.Children.Add(new Label
            {
                Text = "Процентная ставка: ",
                FontFamily = "Raleway-Medium",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 0)
            });
            var rateLabel = new Label
            {
                FontFamily = "Raleway-Medium",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            rateLabel.SetBinding(Label.TextProperty, "PercentRate");
            rateStack.Children.Add(rateLabel);
            balanceStack.Children.Add(rateStack);
            SW.Children.Add(balanceStack);

            var operationButtonsGrid = new Grid { Margin = new Thickness(0, 25, 0, 0) };
            operationButtonsGrid.SetBinding(VisualElement.IsVisibleProperty, "BoolIsCanDepositOrWithdraw");
            operationButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            operationButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            operationButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

            var depositButton = new Button
            {
                Style = (Style)Application.Current.Resources["GalbelixMainButton"],
                Text = "Пополнить",
                Margin = new Thickness(0, 0, 12, 0)
            };
            Grid.SetColumn(depositButton, 0);
            depositButton.SetBinding(VisualElement.IsVisibleProperty, "BoolIsCanDeposit");
            depositButton.Clicked += OperationDeposit_Clicked;
            operationButtonsGrid.Children.Add(depositButton);

            var payButton = new Button
            {
                Style = (Style)Application.Current.Resources["GalbelixSecondButton"],
                Text = "Оплатить",
                Margin = new Thickness(12, 0, 0, 0)
            };
            Grid.SetColumn(payButton, 1);
            payButton.SetBinding(VisualElement.IsVisibleProperty, "BoolIsCanWithdraw");
            payButton.Clicked += Catalog_Clicked;
            operationButtonsGrid.Children.Add(payButton);

            SW.Children.Add(operationButtonsGrid);
            pageStack.Children.Add(SW);

            // Info / history switch
            var modeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            modeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            modeGrid.RowDefinitions.Add(new RowDefinition());

            modeGrid.Children.Add(new BoxView
            {
                CornerRadius = new CornerRadius(20, 20, 0, 0),
                BackgroundColor = (Color)Application.Current.Resources["GalbelixWhiteWhiteGray"],
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });

            var dataModeSwitch = new TwoSwitch();
            dataModeSwitch.SetValue(TwoSwitch.FirstTextProperty, "Информация");
            dataModeSwitch.SetValue(TwoSwitch.SecondTextProperty, "История");
            dataModeSwitch.SetBinding(TwoSwitch.IsSecondProperty, "IsHistoryMode");
            dataModeSwitch.PropertyChanged += DataModeArea_OnPropertyChanged;
            dataModeSwitch.Margin = new Thickness(0);
            modeGrid.Children.Add(dataModeSwitch);
            pageStack.Children.Add(modeGrid);

            // Contract data
            SV = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)Application.Current.Resources["GalbelixWhiteWhiteGray"]
            };
            SV.SetBinding(VisualElement.IsEnabledProperty, "IsEditable");
            SV.SetBinding(VisualElement.IsVisibleProperty, "IsDataMode");

            var scrollContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            var dataStack = new StackLayout { Margin = new Thickness(0), Padding = new Thickness(0), Spacing = 0 };

            var aliasFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GalbelixWhite"],
                MinimumHeightRequest = 65,
                HeightRequest = 65,
                CornerRadius = 4f,
                Padding = new Thickness(12, 0, 0, 0),
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(16, 20, 16, 15) : new Thickness(16, 15, 16, 15)
            };
            var aliasTap = new TapGestureRecognizer();
            aliasTap.SetBinding(TapGestureRecognizer.CommandProperty, "AliasEditCommand");
            aliasFrame.GestureRecognizers.Add(aliasTap);

            var aliasGrid = new Grid { HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(0) };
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
            Grid.SetColumn(aliasContent, 0);

            var aliasViewStack = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Spacing = 0 };
            aliasViewStack.SetBinding(VisualElement.IsVisibleProperty, "AliasViewMode");
            aliasViewStack.Children.Add(new Label
            {
                Text = "Переименовать счёт",
                Style = (Style)Application.Current.Resources["GalbelixDataLabelLabel"],
                Margin = new Thickness(0, 0, 0, 5)
            });
            var aliasLabel = new Label
            {
                Style = (Style)Application.Current.Resources["GalbelixDataLabel"],
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0)
            };
            aliasLabel.SetBinding(Label.TextProperty, "TempAlias");
            aliasViewStack.Children.Add(aliasLabel);
            aliasContent.Children.Add(aliasViewStack);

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
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(6) : new Thickness(10),
                Source = "succes.png",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 5, 0)
            };
            Grid.SetColumn(aliasSaveButton, 1);
            aliasSaveButton.SetBinding(ImageButton.CommandProperty, "AliasSaveCommand");
            aliasEditGrid.Children.Add(aliasSaveButton);

            var aliasCancelButton = new ImageButton
            {
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(6) : new Thickness(10),
                Source = "error.png",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(aliasCancelButton, 2);
            aliasCancelButton.SetBinding(ImageButton.CommandProperty, "AliasCancelCommand");
            aliasEditGrid.Children.Add(aliasCancelButton);

            aliasContent.Children.Add(aliasEditGrid);
            aliasGrid.Children.Add(aliasContent);

            var aliasEditButton = new ImageButton
            {
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(4) : new Thickness(7),
                Source = "edit.png",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 12, 0)
            };
            Grid.SetColumn(aliasEditButton, 2);
            aliasEditButton.SetBinding(ImageButton.CommandProperty, "AliasEditCommand");
            aliasEditButton.SetBinding(VisualElement.IsVisibleProperty, "AliasViewMode");
            aliasGrid.Children.Add(aliasEditButton);

            aliasFrame.Content = aliasGrid;
            dataStack.Children.Add(aliasFrame);

            var infoButton = new FrameButton { Margin = new Thickness(16, 10, 16, 5) };
            infoButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            infoButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 4, 0, 6));
            infoButton.SetValue(FrameButton.TitleProperty, "Информация");
            infoButton.SetValue(FrameButton.ImageSourceProperty, "info.png");
            infoButton.OnClick += Info_Clicked;
            dataStack.Children.Add(infoButton);

            var statementButton = new FrameButton { Margin = new Thickness(16, 0, 16, 5) };
            statementButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            statementButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 4, 0, 6));
            statementButton.SetValue(FrameButton.TitleProperty, "Выписка");
            statementButton.SetValue(FrameButton.ImageSourceProperty, "history.png");
            statementButton.OnClick += Statement_Clicked;
            dataStack.Children.Add(statementButton);

            var detailButton = new FrameButton { Margin = new Thickness(16, 0, 16, 5) };
            detailButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            detailButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 4, 0, 6));
            detailButton.SetValue(FrameButton.TitleProperty, "Реквизиты");
            detailButton.SetBinding(VisualElement.IsVisibleProperty, "IsViDetails");
            detailButton.SetValue(FrameButton.ImageSourceProperty, "requisites.png");
            detailButton.OnClick += Detail_Clicked;
            dataStack.Children.Add(detailButton);

            var closeButton = new FrameButton { Margin = new Thickness(12, 0, 12, 6) };
            closeButton.SetValue(FrameButton.CornerRadiusProperty, 10f);
            closeButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(4, 4, 4, 0));
            closeButton.SetValue(FrameButton.TitleProperty, "Закрыть договор");
            closeButton.SetBinding(VisualElement.IsVisibleProperty, "IsCloseDepositVisible");
            closeButton.SetValue(FrameButton.ImageSourceProperty, "close.png");
            closeButton.OnClick += Close_Clicked;
            dataStack.Children.Add(closeButton);

            // Visibility switch
            var visibilityStack = new StackLayout { Margin = new Thickness(0, 0, 0, 15), Spacing = 0, Padding = new Thickness(0) };
            var visibilityFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GalbelixWhite"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10f,
                Padding = new Thickness(6, 0, 8, 0),
                HeightRequest = 65,
                Margin = new Thickness(16, 10, 16, 10),
                HasShadow = false
            };
            var visibilityContent = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            visibilityContent.Children.Add(new Image
            {
                Source = "hide.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            });
            visibilityContent.Children.Add(new Label
            {
                Text = "Отображать",
                Style = (Style)Application.Current.Resources["GalbelixDataLabel"],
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
            visibilityContent.Children.Add(visibilitySwitch);
            visibilityFrame.Content = visibilityContent;
            visibilityStack.Children.Add(visibilityFrame);
            dataStack.Children.Add(visibilityStack);

            // Phone number transfers switch
            var sbpStack = new StackLayout { Margin = new Thickness(0), Spacing = 0, Padding = new Thickness(0) };
            sbpStack.SetBinding(VisualElement.IsVisibleProperty, "IsViSetSbpContract");
            var sbpFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GalbelixWhite"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10f,
                Padding = new Thickness(6, 0, 8, 0),
                HeightRequest = 65,
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(16, 0, 16, 20) : new Thickness(16, 0, 16, 15),
                HasShadow = false
            };
            var sbpContent = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var sbpImage = new Image
            {
                Source = "mobile_phone_transparent.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            sbpImage.SetBinding(VisualElement.OpacityProperty, "Opacity");
            sbpContent.Children.Add(sbpImage);
            var sbpLabel = new Label
            {
                Text = "Получать переводы по номеру телефона на счет",
                Style = (Style)Application.Current.Resources["GalbelixDataLabel"],
                Margin = new Thickness(16, 0, 0, 0),
                Padding = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            sbpLabel.SetBinding(VisualElement.OpacityProperty, "Opacity");
            sbpContent.Children.Add(sbpLabel);
            var sbpSwitch = new GalbelixSwitch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            sbpSwitch.SetBinding(GalbelixSwitch.IsDisabledProperty, "IsDefaultAccount");
            sbpSwitch.SetBinding(VisualElement.IsEnabledProperty, "IsNotDefaultAccount");
            sbpSwitch.Toggled += SetSbpAccount_Toggled;
            sbpContent.Children.Add(sbpSwitch);
            sbpFrame.Content = sbpContent;
            sbpStack.Children.Add(sbpFrame);
            dataStack.Children.Add(sbpStack);

            scrollContent.Children.Add(dataStack);
            SV.Content = scrollContent;
            pageStack.Children.Add(SV);

            // History
            HistoryLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = (Color)Application.Current.Resources["GalbelixWhiteWhiteGray"]
            };

            ExpensesAnalysis = new ExpensesAnalysisControl();
            ExpensesAnalysis.SetBinding(ExpensesAnalysisControl.ItemsSourceProperty, "Categories");
            ExpensesAnalysis.SetBinding(ExpensesAnalysisControl.DateBeginProperty, "DateBegin");
            ExpensesAnalysis.SetBinding(ExpensesAnalysisControl.DateEndProperty, "DateEnd");
            ExpensesAnalysis.SetBinding(ExpensesAnalysisControl.CurrencySymbolProperty, "CurrencySymbol");
            ExpensesAnalysis.SelectedItemChanged += SelectedCategoryChanged;
            ExpensesAnalysis.PeriodChanged += PeriodChanged;
            ExpensesAnalysis.Margin = new Thickness(16, 10, 16, 20);
            HistoryLayout.Children.Add(ExpensesAnalysis);

            var operationsList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SelectionMode = ListViewSelectionMode.None,
                IsPullToRefreshEnabled = true
            };
            operationsList.SetBinding(ListView.ItemsSourceProperty, "Operations");
            operationsList.ItemTapped += ListView_ItemTapped;
            operationsList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            operationsList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");

            operationsList.GroupHeaderTemplate = CreateNameCellTemplate();
            operationsList.ItemTemplate = new DataTemplate(LoadContractCell);

            HistoryLayout.Children.Add(operationsList);
            pageStack.Children.Add(HistoryLayout);
            mainGrid.Children.Add(pageStack);

            var indicator = new ActivityIndicator
            {
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30
            };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsViIndicator");
            mainGrid.Children.Add(indicator);

            relativeLayout.Children.Add(
                mainGrid,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));

            Content = relativeLayout;
        }
    }
}
