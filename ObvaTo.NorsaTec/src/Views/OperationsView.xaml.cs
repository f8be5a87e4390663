/*
 * Code-behind for the operations list page. It shows bank operations or card-statement operations
 * for a chosen date period and opens detail, repeat and fast-payment-settings pages. The
 * constructor builds the view model, wires the view model's change events, the messaging-center
 * messages and both date pickers, and each of these ends in ViewModel.Refresh. The date pickers,
 * the period action sheet and the view model's DateBegin/DateEnd together hold the period that
 * drives every reload.
 */
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OperationsView: ContentPage, IBaseViewModelPage
	{
		/// <summary>
		/// Built once in the constructor with this page passed in, and also set as the
		/// BindingContext, so the XAML bindings and the code-behind share one instance.
		/// </summary>
		public OperationsViewModel ViewModel { get; private set; }

		#region Creator

		public OperationsView()
		{
			InitializeComponent();

			ViewModel = new OperationsViewModel(this);
			BindingContext = ViewModel;
			// Переключение на операции по картам и выбор карты загружают список заново
			ViewModel.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(ViewModel.IsDbo) || e.PropertyName == nameof(ViewModel.SelectedCard))
					ViewModel.Refresh();
			};

			// Subscribing here, before the pickers are configured, means messages sent during the
			// rest of construction already reach the view model.
			Subscribe();

			DP_Begin.MinimumDate = new DateTime(1990, 1, 1);
			DP_Begin.MaximumDate = DateTime.Today;
			DP_Begin.DateSelected += OnChangePeriod;
			// The DateSelected handler is attached before Date is assigned, so an assigned date
			// that differs from the picker's current one already runs OnChangePeriod and a
			// Refresh.
			DP_Begin.Date = ViewModel.DateBegin;

			DP_End.MinimumDate = new DateTime(1990, 1, 1);
			DP_End.MaximumDate = DateTime.Today;
			DP_End.DateSelected += OnChangePeriod;
			DP_End.Date = ViewModel.DateEnd;

			CorrectingSizes();
		}

		private void CorrectingSizes()
		{
			// MainDisplayInfo.Width is in device pixels, so displays 520 pixels wide or narrower
			// get a smaller, Body-sized caption.
			if (DeviceDisplay.MainDisplayInfo.Width <= 520d)
			{
				Caption.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
			}
		}

		#endregion

		#region Xamarin override methods

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Before login the pickers are left untouched.
			if (!BankClientService.Session.HasAuth)
				return;

			// The page can stay alive past midnight, so the upper limit is moved to the new day
			// each time the page appears.
			if(DP_Begin.MaximumDate != DateTime.Today)
			{
				DP_Begin.MaximumDate = DateTime.Today;
			}

			if (DP_End.MaximumDate != DateTime.Today)
			{
				DP_End.MaximumDate = DateTime.Today;
			}
		}

		private void OnChangePeriod(object sender, DateChangedEventArgs e)
		{
			// Refresh runs before the clamp. For example, with begin on the 10th and end on the
			// 5th, end becomes the 10th, which raises DateSelected again and reloads a second time
			// with the corrected range.
			ViewModel.Refresh();

			if(DP_End.Date < DP_Begin.Date)
			{
				DP_End.Date = DP_Begin.Date;
			}
		}
		#endregion

		#region Subscribe

		private void Subscribe()
		{
			// Each message is accepted from any Page sender. Login, explicit refresh and
			// connectivity changes reload the list, while logout goes to ViewModel.OnLogout.
			MessagingCenter.Subscribe<Page>(this, "OnLogin", (sender) =>
			{
				ViewModel.Refresh();
			});

			MessagingCenter.Subscribe<Page>(this, "OnRefreshOperations", (sender) =>
			{
				ViewModel.Refresh();
			});

			MessagingCenter.Subscribe<Page>(this, "OnInternetConnectionChanged", (sender) =>
			{
				ViewModel.Refresh();
			});

			MessagingCenter.Subscribe<Page>(this, "OnRefresh", (sender) =>
			{
				ViewModel.Refresh();
			});

			MessagingCenter.Subscribe<Page>(this, "OnLogout", (sender) =>
			{
				ViewModel.OnLogout();
			});
		}

		#endregion

		#region EventHandlers

		private async void ListView_ItemTappedAndroid(object sender, ItemTappedEventArgs e)
		{
			// On iOS, taps are handled by the gesture recognizer added in
			// OnElementBindingContextChanged, so this handler ignores that platform.
			if (Device.RuntimePlatform == Device.iOS)
				return;

			ELOperationViewModel item = e.Item as ELOperationViewModel;
			if (item == null)
				return;

			await Navigation.PushAsync(new OperationStateView(item.Data), false);
		}

		private async void ListView_ItemTappedIOS(object sender, EventArgs e)
		{
			if (Device.RuntimePlatform != Device.iOS)
				return;

			BindableObject ite = sender as BindableObject;
			if (ite == null)
				return;

			ELOperationViewModel item = ite.BindingContext as ELOperationViewModel;
			if (item == null)
				return;

			await Navigation.PushAsync(new OperationStateView(item.Data), false);
		}

		private async void OnRepeatOperation(object sender, EventArgs e)
		{
			MenuItem ite = sender as MenuItem;
			if (ite == null)
				return;

			ELOperationViewModel item = ite.BindingContext as ELOperationViewModel;
			if (item == null)
				return;

			await Navigation.PushAsync(new OperationView(0, 0, item.Data.Id, string.Empty, item.Data.BigImage, null), false);
		}

		private void OnElementBindingContextChanged(object sender, EventArgs e)
		{
			OnBindingContextChanged();

			if (BindingContext == null)
				return;

			var se = sender as StackLayout;

			// The count check keeps a recycled cell from receiving a second recognizer, which
			// would otherwise push the detail page twice.
			if (Device.RuntimePlatform == Device.iOS && se.GestureRecognizers.Count == 0)
			{
				var taptaptapGestureRecognizer = new TapGestureRecognizer();
				taptaptapGestureRecognizer.Tapped += ListView_ItemTappedIOS;
				se.GestureRecognizers.Add(taptaptapGestureRecognizer);
			}


			// The cell is expected two levels above the StackLayout. Any other layout simply gets
			// no context actions.
			ViewCell cell = se.Parent.Parent as ViewCell;
			if (cell == null)
				return;

			var cellContext = cell.BindingContext as ELOperationViewModel;
			if (cellContext == null)
				return;

			// "Повторить" (Repeat) is offered only for an executed request with an active,
			// non-direct respondent. Otherwise, stale actions left on a reused cell are removed.
			if (!cellContext.Data.IsRespondentActive || cellContext.Data.IsRespondentDirect || cellContext.Data.RequestState != RequestsStates.Executed)
			{
				cell.ContextActions.Clear();
				return;
			}

			// The action is added only when none exists, so repeated context changes do not stack
			// duplicate menu items.
			if (cell.ContextActions.Count == 0)
			{
				var menuItem = new MenuItem { Text = "Повторить" };
				menuItem.Clicked += OnRepeatOperation;
				cell.ContextActions.Add(menuItem);

				return;
			}
		}

		private async void ListViewNotDbo_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e == null || e.Item == null)
				return;

			ELCardStatementOperationViewModel item = e.Item as ELCardStatementOperationViewModel;
			await Navigation.PushAsync(new ELCardStatementView(item), false);

			((ListView)sender).SelectedItem = null;
		}

		private async void Period_Clicked(object sender, EventArgs e)
		{
			string result = await DisplayActionSheet("Выбор периода", null, "Отмена", new string[] { "За текущий месяц", "За месяц", "За вчера и сегодня", "За неделю", "За квартал" , "За год" });

			if (result == "Отмена")
				return;

			// Detaching the picker handlers keeps DateSelected events raised while the dates
			// change from each triggering a reload. A single Refresh runs at the end.
			DP_Begin.DateSelected -= OnChangePeriod;
			DP_End.DateSelected -= OnChangePeriod;
			// If the sheet returns any other value, such as null, no case matches and the old
			// dates stay, but the notifications and the Refresh below still run.
			switch (result)
			{
				case "За текущий месяц":
					ViewModel.DateBegin = DateTime.Now.GetBeginingMonth();
					ViewModel.DateEnd = DateTime.Now;
					break;

				case "За месяц":
					ViewModel.DateBegin = DateTime.Now.AddMonths(-1); ;
					ViewModel.DateEnd = DateTime.Now;
					break;

				case "За вчера и сегодня":
					ViewModel.DateBegin = DateTime.Now.AddDays(-1);
					ViewModel.DateEnd = DateTime.Now;
					break;

				case "За неделю":
					ViewModel.DateBegin = DateTime.Now.AddDays(-7);
					ViewModel.DateEnd = DateTime.Now;
					break;

				case "За квартал":
					ViewModel.DateBegin = DateTime.Now.AddMonths(-3);
					ViewModel.DateEnd = DateTime.Now;
					break;
				
				case "За год":
					ViewModel.DateBegin = DateTime.Now.AddYears(-1);
					ViewModel.DateEnd = DateTime.Now;
					break;
			}

			ViewModel.OnPropertyChanged("DateBegin");
			ViewModel.OnPropertyChanged("DateEnd");
			DP_Begin.DateSelected += OnChangePeriod;
			DP_End.DateSelected += OnChangePeriod;
			ViewModel.Refresh();
		}

		#endregion

		#region Header menu
		private async void Back_Clicked(object sender, EventArgs e)
		{
			// Only the root of the navigation stack is inspected. If it is a MainView, its first
			// tab is selected instead of popping this page.
			var main = Navigation.NavigationStack[0] as MainView;
			if (!(main is null))
			{
				main.CurrentPage = main.Children[0];
			}
		}


		#endregion

		#region Agree
		public async Task OnCheckSbpAgree()
		{
			PersonInfoData data = await BankClientService.GetPersonInfoAsync();
			// Nothing happens when outgoing fast payments are already allowed. Otherwise, a
			// confirmation opens the settings page with both current incoming and outgoing flags.
			if (data.EnableSbpOut)
				return;

			bool result = await DisplayAlert(null, "Необходимо установить разрешение на исходящие переводы по системе быстрых платежей.\nНастроить сейчас?", "Да", "Нет");
			if(result)
				await Navigation.PushAsync(new SbpSetEnableView(null, data.EnableSbpIn, data.EnableSbpOut), false);
		}
		#endregion
	}
}
