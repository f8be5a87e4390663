/*
 * Builds in code the whole visual tree of a page: a custom navigation bar, a header with a sum and
 * two operation buttons, a two-segment mode switch, and two bodies stacked below it. The bodies
 * are a scrollable data panel with alias editing and action buttons, and a history panel with an
 * expenses analysis control and a grouped operations list. Nearly every element takes its text,
 * visibility or command from binding paths resolved against the page's BindingContext, so that
 * object must expose those property names; an unknown path leaves the default value without an
 * error. The constructor runs InitializeComponent once, and only the containers needed after
 * construction are kept in fields.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using OxyPlot;
using OxyPlot.Xamarin.Forms;

using ExpensesAnalysisView = ObvaTo.NorsaTec.ExpensesAnalysis.ExpensesAnalysis;

namespace ObvaTo.NorsaTec.Views
{
	public partial class TimeContractView : ContentPage, IBaseViewModelPage
	{
		/// <summary>
		/// Kept as fields rather than locals so they stay reachable after InitializeComponent
		/// returns; every other element built below is a local, reachable afterwards only through
		/// the tree.
		/// </summary>
		private StackLayout SW;
		private ScrollView SV;
		private StackLayout HistoryLayout;
		private ExpensesAnalysisView ExpensesAnalysis;
		private ListView LV;

		/// <summary>
		/// The BindingContext is not assigned here, so none of the bindings set up below resolve
		/// until a caller assigns one.
		/// </summary>
		public TimeContractView ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Looks only in the application-wide resource dictionary, so keys defined on the page
		/// itself are not found; the indexer throws KeyNotFoundException for a missing key, and
		/// callers cast the result straight to Style or Color.
		/// </summary>
		private static object FindResource (string key)
		{
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Chooses a margin or padding per platform; any platform other than Android or iOS gets
		/// default(Thickness), which is zero on all four sides. For example, the alias frame margin
		/// is (16,20,16,15) on Android, (16,15,16,15) on iOS and 0 elsewhere.
		/// </summary>
		private static Thickness PlatformThickness (Thickness android, Thickness iOS)
		{
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return android;
				case Device.iOS:
					return iOS;
				default:
					return default (Thickness);
			}
		}

		/// <summary>
		/// Builds the tree top-down and assigns Content only at the end, so the page receives the
		/// finished hierarchy in one step. A StackLayout shows children in the order of its Add
		/// calls, so moving an Add call moves the element on screen.
		/// </summary>
		private void InitializeComponent ()
		{
			// Keeps iOS content inside the safe area; the system navigation bar and back button
			// are hidden because the NavBar below is added as the first row instead.
			SetValue (Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			NavigationPage.SetHasNavigationBar (this, false);
			NavigationPage.SetHasBackButton (this, false);
			Style = (Style)FindResource ("GalbelixPage");

			var rootLayout = new RelativeLayout ();
			var rootGrid = new Grid ();

			var mainLayout = new StackLayout
			{
				Margin = new Thickness (0),
				Padding = new Thickness (0),
				Spacing = 0
			};

			// The title binds to Alias, whereas the alias editor further down binds to TempAlias,
			// a separate property of the context.
			var navBar = new NavBar ();
			navBar.SetBinding (NavBar.TextProperty, "Alias");
			navBar.Clicked += Back_Clicked;
			mainLayout.Children.Add (navBar);

			// The 16-unit side margins inset the sum and buttons, while the mode switch and both
			// bodies below run edge to edge.
			SW = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness (16, 0, 16, 20)
			};

			var sumLayout = new StackLayout ();
			var sumLabel = new SumLabel ();
			sumLabel.SetBinding (SumLabel.SumProperty, "SumDisposableLimit");
			sumLabel.SetBinding (SumLabel.CurrencySymbolProperty, "CurrencySymbol");
			sumLabel.SetBinding (VisualElement.IsVisibleProperty, "IsOpen");
			sumLabel.SetValue (SumLabel.FontSizeProperty, "24");
			sumLabel.SetValue (SumLabel.FontFamilyProperty, "Raleway-SemiBold");
			sumLabel.VerticalOptions = LayoutOptions.Center;
			sumLabel.Margin = new Thickness (0, 20, 0, 0);
			sumLayout.Children.Add (sumLabel);
			SW.Children.Add (sumLayout);

			var operationsGrid = new Grid
			{
				Margin = new Thickness (0, 25, 0, 0)
			};
			// The whole button row hides when BoolIsCanDepositOrWithdraw is false, and each button
			// also has its own flag. The two 50-star columns split the width evenly even when one
			// button is hidden, so a lone button keeps to its half. On a 375-wide screen SW is 343
			// wide, each column is 171.5, and the two 12-unit inner margins leave a 24-unit gap.
			operationsGrid.SetBinding (VisualElement.IsVisibleProperty, "BoolIsCanDepositOrWithdraw");
			operationsGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			operationsGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50, GridUnitType.Star) });
			operationsGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50, GridUnitType.Star) });

			var depositButton = new Button
			{
				Style = (Style)FindResource ("GalbelixMainButton"),
				Text = "Пополнить",
				Margin = new Thickness (0, 10, 12, 0)
			};
			Grid.SetColumn (depositButton, 0);
			depositButton.SetBinding (VisualElement.IsVisibleProperty, "BoolIsCanDeposit");
			depositButton.Clicked += OperationDeposit_Clicked;
			operationsGrid.Children.Add (depositButton);

			var payButton = new Button
			{
				Style = (Style)FindResource ("GalbelixSecondButton"),
				Text = "Оплатить",
				Margin = new Thickness (12, 10, 0, 0)
			};
			Grid.SetColumn (payButton, 1);
			payButton.SetBinding (VisualElement.IsVisibleProperty, "BoolIsCanWithdraw");
			// The pay button raises Catalog_Clicked, while its visibility follows
			// BoolIsCanWithdraw.
			payButton.Clicked += Catalog_Clicked;
			operationsGrid.Children.Add (payButton);

			SW.Children.Add (operationsGrid);
			mainLayout.Children.Add (SW);

			var modeGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (0, 0, 0, 0),
				Padding = new Thickness (0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			// Neither child calls Grid.SetRow, so both land in row 0. The rounded BoxView, added
			// first, is drawn under the switch, and the star-sized second row has no children.
			modeGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			modeGrid.RowDefinitions.Add (new RowDefinition ());

			// Only the top corners are rounded, and the fill matches the background of both bodies
			// below, so the strip joins onto whichever body is showing.
			var modeBackground = new BoxView
			{
				CornerRadius = new CornerRadius (20, 20, 0, 0),
				BackgroundColor = (Color)FindResource ("GalbelixWhiteWhiteGray"),
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			modeGrid.Children.Add (modeBackground);

			var modeSwitch = new TwoSwitch ();
			modeSwitch.SetValue (TwoSwitch.FirstTextProperty, "Информация");
			modeSwitch.SetValue (TwoSwitch.SecondTextProperty, "История");
			modeSwitch.SetBinding (TwoSwitch.IsSecondProperty, "IsHistoryMode");
			modeSwitch.Margin = new Thickness (0, 0, 0, 0);
			// PropertyChanged fires for every property change on the switch, layout ones included,
			// so DataModeArea_OnPropertyChanged receives each change with its PropertyName, not
			// only changes to IsSecond.
			modeSwitch.PropertyChanged += DataModeArea_OnPropertyChanged;
			modeGrid.Children.Add (modeSwitch);

			mainLayout.Children.Add (modeGrid);

			SV = new ScrollView
			{
				Orientation = ScrollOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (0, 0, 0, 0),
				BackgroundColor = (Color)FindResource ("GalbelixWhiteWhiteGray")
			};
			// The data body is visible while IsDataMode is true and disabled whenever IsEditable
			// is false, which blocks input to everything inside it.
			SV.SetBinding (VisualElement.IsEnabledProperty, "IsEditable");
			SV.SetBinding (VisualElement.IsVisibleProperty, "IsDataMode");

			var dataOuterLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (0),
				Padding = new Thickness (0)
			};

			var dataLayout = new StackLayout
			{
				Margin = new Thickness (0),
				Padding = new Thickness (0),
				Spacing = 0
			};

			// The frame has a fixed height of 65. Tapping anywhere on it runs AliasEditCommand,
			// the same command the pencil button uses.
			var aliasFrame = new Frame
			{
				BackgroundColor = (Color)FindResource ("GalbelixWhite"),
				MinimumHeightRequest = 65,
				HeightRequest = 65,
				CornerRadius = 4f,
				Padding = new Thickness (12, 0, 0, 0),
				Margin = PlatformThickness (new Thickness (16, 20, 16, 15), new Thickness (16, 15, 16, 15))
			};
			var aliasTap = new TapGestureRecognizer ();
			aliasTap.SetBinding (TapGestureRecognizer.CommandProperty, "AliasEditCommand");
			aliasFrame.GestureRecognizers.Add (aliasTap);

			var aliasGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness (0)
			};
			// Column 0 (99 star) takes all the width the two Auto columns leave. Column 1 has no
			// child in this grid, so it sizes to zero and the pencil in column 2 sits at the right
			// edge.
			aliasGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (99, GridUnitType.Star) });
			aliasGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			aliasGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			var aliasContentLayout = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (0),
				Padding = new Thickness (0)
			};
			// The content stack holds the read-only view and the editor, each with its own flag
			// (AliasViewMode, AliasEditMode); if both flags were true, both would show, one above
			// the other.
			Grid.SetColumn (aliasContentLayout, 0);

			var aliasViewLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0
			};
			aliasViewLayout.SetBinding (VisualElement.IsVisibleProperty, "AliasViewMode");

			var renameLabel = new Label
			{
				Text = "Переименовать счёт",
				Style = (Style)FindResource ("GalbelixDataLabelLabel"),
				Margin = new Thickness (0, 0, 0, 5)
			};
			aliasViewLayout.Children.Add (renameLabel);

			var aliasLabel = new Label
			{
				Style = (Style)FindResource ("GalbelixDataLabel"),
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness (0, 0, 0, 5),
				Padding = new Thickness (0)
			};
			// Shows TempAlias, the same property the entry edits, so it displays the pending value
			// rather than Alias.
			aliasLabel.SetBinding (Label.TextProperty, "TempAlias");
			aliasViewLayout.Children.Add (aliasLabel);

			aliasContentLayout.Children.Add (aliasViewLayout);

			var aliasEditGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness (0)
			};
			aliasEditGrid.SetBinding (VisualElement.IsVisibleProperty, "AliasEditMode");
			aliasEditGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (99, GridUnitType.Star) });
			aliasEditGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			aliasEditGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			var aliasEntry = new RoundedEntry ();
			aliasEntry.SetBinding (RoundedEntry.TextProperty, "TempAlias");
			aliasEntry.SetValue (RoundedEntry.SpellCheckProperty, false);
			// Input is capped at 30 characters, and spell checking is off for the alias.
			aliasEntry.SetValue (RoundedEntry.EntryMaxLengthProperty, 30);
			aliasEditGrid.Children.Add (aliasEntry);

			// Save and cancel fill the Auto columns 1 and 2 of the editor grid. Their padding is 6
			// on Android, 10 on iOS and zero elsewhere.
			var aliasSaveButton = new ImageButton
			{
				Padding = PlatformThickness (new Thickness (6), new Thickness (10)),
				Source = ImageSource.FromFile ("succes.png"),
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (10, 0, 5, 0)
			};
			Grid.SetColumn (aliasSaveButton, 1);
			aliasSaveButton.SetBinding (ImageButton.CommandProperty, "AliasSaveCommand");
			aliasEditGrid.Children.Add (aliasSaveButton);

			var aliasCancelButton = new ImageButton
			{
				Padding = PlatformThickness (new Thickness (6), new Thickness (10)),
				Source = ImageSource.FromFile ("error.png"),
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (0, 0, 10, 0)
			};
			Grid.SetColumn (aliasCancelButton, 2);
			aliasCancelButton.SetBinding (ImageButton.CommandProperty, "AliasCancelCommand");
			aliasEditGrid.Children.Add (aliasCancelButton);

			aliasContentLayout.Children.Add (aliasEditGrid);
			aliasGrid.Children.Add (aliasContentLayout);

			var aliasEditButton = new ImageButton
			{
				Padding = PlatformThickness (new Thickness (4), new Thickness (7)),
				Source = ImageSource.FromFile ("edit.png"),
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (10, 0, 12, 0)
			};
			// The pencil fills column 2 of aliasGrid and shows only in AliasViewMode, so it
			// disappears while the editor's own save and cancel buttons occupy the row.
			Grid.SetColumn (aliasEditButton, 2);
			aliasEditButton.SetBinding (ImageButton.CommandProperty, "AliasEditCommand");
			aliasEditButton.SetBinding (VisualElement.IsVisibleProperty, "AliasViewMode");
			aliasGrid.Children.Add (aliasEditButton);

			aliasFrame.Content = aliasGrid;
			dataLayout.Children.Add (aliasFrame);

			// The action buttons stack in add order and are wired through OnClick events to page
			// handlers, not through commands on the context.
			var infoButton = new FrameButton
			{
				Padding = new Thickness (4, 4, 4, 0),
				Margin = new Thickness (12, 0, 12, 4)
			};
			infoButton.SetValue (FrameButton.CornerRadiusProperty, 10f);
			infoButton.SetValue (FrameButton.TitleProperty, "Информация");
			infoButton.SetValue (FrameButton.ImageSourceProperty, "info.png");
			infoButton.OnClick += Info_Clicked;
			dataLayout.Children.Add (infoButton);

			var statementButton = new FrameButton
			{
				Padding = new Thickness (4, 4, 4, 0),
				Margin = new Thickness (12, 0, 12, 4)
			};
			statementButton.SetValue (FrameButton.CornerRadiusProperty, 10f);
			statementButton.SetValue (FrameButton.TitleProperty, "Выписка");
			statementButton.SetValue (FrameButton.ImageSourceProperty, "history.png");
			statementButton.OnClick += Statement_Clicked;
			dataLayout.Children.Add (statementButton);

			var detailButton = new FrameButton
			{
				Padding = new Thickness (4, 4, 4, 0),
				Margin = new Thickness (12, 0, 12, 6)
			};
			detailButton.SetValue (FrameButton.CornerRadiusProperty, 10f);
			detailButton.SetValue (FrameButton.TitleProperty, "Реквизиты");
			// Only detailButton and closeButton have visibility bindings (IsViDetails,
			// IsCloseDepositVisible); the other three buttons always show.
			detailButton.SetBinding (VisualElement.IsVisibleProperty, "IsViDetails");
			detailButton.SetValue (FrameButton.ImageSourceProperty, "requisites.png");
			detailButton.OnClick += Detail_Clicked;
			dataLayout.Children.Add (detailButton);

			var forecastButton = new FrameButton
			{
				Padding = new Thickness (4, 4, 4, 0),
				Margin = new Thickness (12, 0, 12, 6)
			};
			forecastButton.SetValue (FrameButton.CornerRadiusProperty, 10f);
			forecastButton.SetValue (FrameButton.TitleProperty, "Прогноз доходности");
			forecastButton.SetValue (FrameButton.ImageSourceProperty, "interest_rate.png");
			forecastButton.OnClick += ContractForecast_Clicked;
			dataLayout.Children.Add (forecastButton);

			var closeButton = new FrameButton
			{
				Padding = new Thickness (4, 4, 4, 0),
				Margin = new Thickness (12, 0, 12, 6)
			};
			closeButton.SetValue (FrameButton.CornerRadiusProperty, 10f);
			closeButton.SetValue (FrameButton.TitleProperty, "Закрыть договор");
			closeButton.SetBinding (VisualElement.IsVisibleProperty, "IsCloseDepositVisible");
			closeButton.SetValue (FrameButton.ImageSourceProperty, "close.png");
			closeButton.OnClick += Close_Clicked;
			dataLayout.Children.Add (closeButton);

			var visibilityLayout = new StackLayout
			{
				Margin = new Thickness (0),
				Spacing = 0,
				Padding = new Thickness (0)
			};

			// Unlike the alias frame, this one has no shadow, uses radius 10 and gives both
			// platforms the same margin, so PlatformThickness only changes the result on other
			// platforms, where it gives zero.
			var visibilityFrame = new Frame
			{
				BackgroundColor = (Color)FindResource ("GalbelixWhite"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 10f,
				Padding = new Thickness (6, 0, 8, 0),
				HeightRequest = 65,
				Margin = PlatformThickness (new Thickness (16, 10, 16, 10), new Thickness (16, 10, 16, 10)),
				HasShadow = false
			};

			var visibilityRow = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness (0),
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var hideImage = new Image
			{
				Source = ImageSource.FromFile ("hide.png"),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (10, 0, 0, 0)
			};
			visibilityRow.Children.Add (hideImage);

			var visibilityLabel = new Label
			{
				Text = "Отображать",
				Style = (Style)FindResource ("GalbelixDataLabel"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (16, 0, 0, 0)
			};
			visibilityRow.Children.Add (visibilityLabel);

			var visibilitySwitch = new GalbelixSwitch
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			// The path IsVisible resolves on the binding context, not on the page's own
			// VisualElement.IsVisible. The switch is both bound and handled through
			// IsVisible_Toggled.
			visibilitySwitch.SetBinding (GalbelixSwitch.IsToggledProperty, "IsVisible");
			visibilitySwitch.Toggled += IsVisible_Toggled;
			visibilityRow.Children.Add (visibilitySwitch);

			visibilityFrame.Content = visibilityRow;
			visibilityLayout.Children.Add (visibilityFrame);
			dataLayout.Children.Add (visibilityLayout);
			dataOuterLayout.Children.Add (dataLayout);
			SV.Content = dataOuterLayout;
			mainLayout.Children.Add (SV);

			// The history body starts hidden and has no visibility binding, unlike SV, which
			// follows IsDataMode; a direct assignment through this field is what can show it.
			HistoryLayout = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness (0),
				Padding = new Thickness (0),
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = (Color)FindResource ("GalbelixWhiteWhiteGray")
			};
			HistoryLayout.SetBinding (VisualElement.IsEnabledProperty, "IsEditable");

			// Receives categories, the period bounds and the currency from the context, and
			// reports category selection and period changes through events rather than bindings.
			ExpensesAnalysis = new ExpensesAnalysisView ();
			ExpensesAnalysis.SetBinding (ExpensesAnalysisView.ItemsSourceProperty, "Categories");
			ExpensesAnalysis.SetBinding (ExpensesAnalysisView.DateBeginProperty, "DateBegin");
			ExpensesAnalysis.SetBinding (ExpensesAnalysisView.DateEndProperty, "DateEnd");
			ExpensesAnalysis.SetBinding (ExpensesAnalysisView.CurrencySymbolProperty, "CurrencySymbol");
			ExpensesAnalysis.SelectedItemChanged += SelectedCategoryChanged;
			ExpensesAnalysis.PeriodChanged += PeriodChanged;
			ExpensesAnalysis.Margin = new Thickness (16, 10, 16, 20);
			HistoryLayout.Children.Add (ExpensesAnalysis);

			// RecycleElement reuses cell views while scrolling, so the item template must take all
			// per-item content from bindings, not set it once when the cell is created.
			LV = new ListView (ListViewCachingStrategy.RecycleElement)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness (0, 20, 0, 0),
				HasUnevenRows = true,
				IsGroupingEnabled = true,
				SeparatorVisibility = SeparatorVisibility.None,
				BackgroundColor = (Color)FindResource ("GalbelixWhiteWhiteGray"),
				SelectionMode = ListViewSelectionMode.None,
				IsPullToRefreshEnabled = true
			};
			// With grouping on, Operations is read as a collection of groups, each of them an
			// enumerable of items; the group headers come from CreateNameItemTemplate.
			LV.SetBinding (ListView.ItemsSourceProperty, "Operations");
			// Selection mode is None, so taps give no highlight, but ItemTapped still fires.
			LV.ItemTapped += ListView_ItemTapped;
			LV.SetBinding (ListView.RefreshCommandProperty, "RefreshCommand");
			// A pull runs RefreshCommand and sets IsRefreshing to true (the property binds two-way
			// by default); the spinner stays until the context sets it back to false.
			LV.SetBinding (ListView.IsRefreshingProperty, "IsRefreshing");
			LV.GroupHeaderTemplate = CreateNameItemTemplate ();
			// The factory overload calls LoadOperationTemplate whenever the list needs a new cell
			// view; with recycling, existing views are reused instead.
			LV.ItemTemplate = new DataTemplate (LoadOperationTemplate);
			HistoryLayout.Children.Add (LV);

			mainLayout.Children.Add (HistoryLayout);
			// mainLayout and the indicator share the single cell of rootGrid; the indicator, added
			// later, is drawn on top of it and centered horizontally.
			rootGrid.Children.Add (mainLayout);

			var indicator = new ActivityIndicator
			{
				IsVisible = true,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 30,
				HeightRequest = 30
			};
			// The indicator's visibility is fixed at true; only its running state follows
			// IsViIndicator.
			indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsViIndicator");
			rootGrid.Children.Add (indicator);

			// Pins rootGrid at (0,0) and sizes it to the parent's full width and height, so the
			// grid covers the whole page.
			rootLayout.Children.Add (rootGrid,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height));

			Content = rootLayout;
		}
	}
}
