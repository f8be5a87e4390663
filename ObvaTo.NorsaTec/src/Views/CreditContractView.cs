/*
 * Code-behind for a credit contract page. The constructor builds a CreditContractViewModel from
 * the passed contract data, binds it, and limits the two period date pickers. Button handlers push
 * related pages built from the view model's contract data. Period changes from a picker or the
 * action sheet end in ViewModel.RefreshOperations. The history loads the first time the data
 * switch moves to its second state, which also swaps SW for HistoryLayout with an animation. The
 * visibility toggle sends the change to the server and rolls the switch back on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreditContractView : ContentPage, IBaseViewModelPage
	{
		#region Public Data

		/// <summary>
		/// Created once in the constructor and used as the BindingContext; every handler reads
		/// contract data through it.
		/// </summary>
		public CreditContractViewModel ViewModel { get; private set; }

		#endregion

		/// <summary>
		/// Флаг завершения инициализации страницы
		/// </summary>
		private bool _initComplete = false;
		/// <summary>
		/// Set after the first RefreshOperations run by the data switch, so later switches to the
		/// history do not reload it; period changes still refresh.
		/// </summary>
		public bool IsHistoryLoad = false;

		public CreditContractView(ELContractViewModel data)
		{
			InitializeComponent();

			// Связка данных
			ViewModel = new CreditContractViewModel(this, data);
			BindingContext = ViewModel;

			// выбор периода DatePicker
			DP_Begin.MinimumDate = new DateTime(1990, 1, 1);
			// Both pickers are limited to 1 January 1990 through today; each handler is attached
			// only after that picker's limits are set.
			DP_Begin.MaximumDate = DateTime.Today;
			DP_Begin.DateSelected += OnChangePeriod;
			DP_End.MinimumDate = new DateTime(1990, 1, 1);
			DP_End.MaximumDate = DateTime.Today;
			DP_End.DateSelected += OnChangePeriod;

			// Set last: until then OnChangePeriod ignores picker events, so no refresh runs before
			// construction completes.
			_initComplete = true;
		}

		private async void Back_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		#region Загрузка и отображение данных

		private async void Statement_Clicked(object sender, EventArgs e)
		{
			var page = new AccountStatementView(ViewModel.ElData.Data);
			await Navigation.PushAsync(page, false);
		}

		private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Real taps only clear the selection so rows don't stay highlighted; a tap has no
			// other effect.
			if (e == null || e.Item == null)
			{
				return;
			}
			((ListView)sender).SelectedItem = null;
		}

		private void LV_OnScrolled(object sender, ScrolledEventArgs e)
		{
			if (Device.RuntimePlatform == "Android")
			{
				// Android only: pull-to-refresh is on only near the top, e.g. ScrollY 30 enables
				// it and 120 disables it.
				LV.IsPullToRefreshEnabled = (e.ScrollY < 50);
			}
		}

		#endregion

		#region Отображение и действия с данными на странице

		private async void Detail_Clicked(object sender, EventArgs e)
		{
			var page = new AccountDetailView(ViewModel.ElData.Data);
			await Navigation.PushAsync(page, false);
		}

		private async void CreditShedule_Clicked(object sender, EventArgs e)
		{
			var page = new CreditScheduleView(ViewModel.ElData.Data);
			await Navigation.PushAsync(page, false);
		}

		private async void OperationDeposit_Clicked(object sender, EventArgs e)
		{
			// перевод в фин.состояние OperationView
			if (int.TryParse(BankClientService.ApiState.OperationCodeOfToContract, out var idCat) == false)
			{
				// The operation category comes from the API state as a string; if it is not an
				// integer the tap does nothing.
				return;
			}

			// найти текущий счёт
			var data = new Dictionary<string, string>();
			var filter = ContractsFilters.TypeCurrent;
			// Loads all current-type contracts to find the one whose MainAccount equals this
			// credit's LinkedDepositAccountNum; that contract receives the top-up.
			var allData = await BankClientService.GetContractsAsync(filter);
			var linkData = allData.Where(x => x.MainAccount == ViewModel.ElData.Data.LinkedDepositAccountNum);
			// Where never yields null, so the Count check decides; with several matches the first
			// is used.
			if (linkData == null || linkData.Count() == 0) {
				await DisplayAlert(null, "Не найден текущий счёт для пополнения!", "OK");
				return;
			}
			// The operation form starts with the target contract reference and this credit's
			// payment sum, formatted by SumFormat.
			data.Add("contractTo", linkData.First().ReferenceId);
			data.Add("sum", ViewModel.ElData.SumPaySum.SumFormat());

			var page = new OperationView(idCat, 0, 0, "Пополнить", string.Empty, data);
			await Navigation.PushAsync(page, false);
		}

		private async void Catalog_Clicked(object sender, EventArgs e)
		{
			var parms = new Dictionary<string, string>();
			// The payments catalog opens with this contract's ReferenceId under the "contract"
			// key.
			parms.Add("contract", ViewModel.ElData.Data.ReferenceId);
			var page = new PaymentsView(true, parms);
			await Navigation.PushAsync(page, false);
		}

		private async void Info_Clicked(object sender, EventArgs e)
		{
			var page = new CreditContractInfoView(ViewModel);
			await Navigation.PushAsync(page, false);
		}

		/// <summary>
		/// Изменения в компонентах выбора периода
		/// </summary>
		private void OnChangePeriod(object sender, DateChangedEventArgs e)
		{
			if (_initComplete)
			{
				ViewModel.RefreshOperations();
			}
		}

		private async void Period_Clicked(object sender, EventArgs e)
		{
			var resp = await this.DisplayActionSheet("Выбор периода", null, "Отмена",
				"За текущий месяц", "За месяц", "За вчера и сегодня", "За неделю", "За квартал", "За год");
			if (resp == "Отмена")
			{
				return;
			}

			// Handlers are detached while the dates change, so picker updates from the property
			// notifications below don't each start RefreshOperations; a single refresh runs at the
			// end.
			DP_Begin.DateSelected -= this.OnChangePeriod;
			DP_End.DateSelected -= this.OnChangePeriod;
			switch (resp)
			{
				// Each range ends at the current moment. Example: 15 March 14:00 with "За неделю"
				// gives 8 March 14:00 to 15 March 14:00. An answer matching no case leaves the
				// dates as they were but still refreshes.
				case "За текущий месяц": ViewModel.DateBegin = DateTime.Now.GetBeginingMonth(); ViewModel.DateEnd = DateTime.Now; break;
				case "За месяц": ViewModel.DateBegin = DateTime.Now.AddMonths(-1); ViewModel.DateEnd = DateTime.Now; break;
				case "За вчера и сегодня": ViewModel.DateBegin = DateTime.Now.AddDays(-1); ViewModel.DateEnd = DateTime.Now; break;
				case "За неделю": ViewModel.DateBegin = DateTime.Now.AddDays(-7); ViewModel.DateEnd = DateTime.Now; break;
				case "За квартал": ViewModel.DateBegin = DateTime.Now.AddMonths(-3); ViewModel.DateEnd = DateTime.Now; break;
				case "За год": ViewModel.DateBegin = DateTime.Now.AddYears(-1); ViewModel.DateEnd = DateTime.Now; break;
			}
			ViewModel.OnPropertyChanged(nameof(ViewModel.DateBegin));
			ViewModel.OnPropertyChanged(nameof(ViewModel.DateEnd));
			DP_Begin.DateSelected += this.OnChangePeriod;
			DP_End.DateSelected += this.OnChangePeriod;

			ViewModel.RefreshOperations();
		}

		private async void IsVisible_Toggled(object sender, EventArgs e)
		{
			if (ViewModel == null)
			{
				return;
			}
			// Не нужно изменять на сервере - это просто отображается
			if (ViewModel.IsVisible == ViewModel.ElData.IsVisible)
			{
				return;
			}

			try
			{
				// Hidden and the "OnRefreshVisibleContracts" message follow only after the server
				// call succeeds.
				await BankClientService.SetContractVisibility(ViewModel.ElData.Data.Id.Value, ViewModel.ElData.IsVisible);
				ViewModel.ElData.Data.Hidden = !ViewModel.IsVisible;
				MessagingCenter.Send(this as Page, "OnRefreshVisibleContracts");
			}
			catch (Exception ex)
			{
				// On failure the switch goes back to the stored value; the error is shown only
				// while the session is still authorised.
				ViewModel.IsVisible = ViewModel.ElData.IsVisible;

				if (BankClientService.Session.HasAuth)
				{
					await DisplayAlert(null, ex.GetBaseException().Message, "OK");
				}
			}
		}

		#endregion

		#region Отображение истории операций/статистики

		// Анимация переключения данных
		private void DataModeArea_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Reacts only to IsSecond changes of the TwoSwitch.
			if (e.PropertyName == nameof(TwoSwitch.IsSecond))
			{
				// состояние переключателя
				var switcher = ((TwoSwitch)sender);
				if (switcher.IsSecond == false)
				{
					// отображение данные
					HistoryLayoutHeight = HistoryLayout.Height;
					var animationSet = new Animation();

					var showSw = new Animation(
						v => SW.HeightRequest = v, 0, SwHeight, Easing.Linear);
					var widthSw = new Animation(
						v => SW.Opacity = v, 0, 1, Easing.Linear);
					var hideHistory = new Animation(
						v => HistoryLayout.Opacity = v, 1, 0, Easing.Linear);
					var historyHeight = new Animation(
						v => HistoryLayout.HeightRequest = v, HistoryLayoutHeight, 0, Easing.Linear);
					animationSet.Add(0d, 1d, showSw);
					animationSet.Add(0d, 1d, widthSw);
					animationSet.Add(0d, 1d, hideHistory);
					animationSet.Add(0d, 1d, historyHeight);

					animationSet.Commit(this, "Show", 4, 250, Easing.CubicOut);
				}
				else
				{
					// отображение история операций - статистика
					if (IsHistoryLoad == false)
					{
						ViewModel.RefreshOperations();
						IsHistoryLoad = true;
					}
					// отображение графика
					if (HistoryLayout.IsVisible == false)
					{
						HistoryLayout.IsVisible = true;
					}
					// SW's measured height is saved before it collapses so the reverse animation
					// can restore it. HistoryLayout expands to the height saved when it was last
					// collapsed.
					SwHeight = SW.Height;
					var animationSet = new Animation();

					var hideSw = new Animation(
						v => SW.HeightRequest = v, SwHeight, 0, Easing.Linear);
					var widthSw = new Animation(
						v => SW.Opacity = v, 1, 0, Easing.Linear);
					var showHistory = new Animation(
						v => HistoryLayout.Opacity = v, 0, 1, Easing.Linear);
					var historyHeight = new Animation(
						v => HistoryLayout.HeightRequest = v, 0, HistoryLayoutHeight, Easing.Linear);
					animationSet.Add(0d, 1d, hideSw);
					animationSet.Add(0d, 1d, widthSw);
					animationSet.Add(0d, 1d, showHistory);
					animationSet.Add(0d, 1d, historyHeight);

					animationSet.Commit(this, "Hide", 16, 250, Easing.SinIn);
				}
			}
		}

		#endregion
	}
}
