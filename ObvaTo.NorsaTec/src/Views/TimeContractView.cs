using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.NorsaTec.ViewModels;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
	/// <summary>
	/// The time contract view.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimeContractView : ContentPage, IBaseViewModelPage
	{
		/// <summary>
		/// Gets or sets the view model.
		/// </summary>
		/// <value>The view model.</value>
		public TimeContractViewModel ViewModel { get; private set; }

		/// <summary>
		/// The initialize complete.
		/// </summary>
		private bool _initComplete = false;

		/// <summary>
		/// The is history load.
		/// </summary>
		public bool IsHistoryLoad = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeContractView"/> class.
		/// </summary>
		/// <param name="data">Data.</param>
		public TimeContractView(ELContractViewModel data)
		{
			InitializeComponent();

			ViewModel = new TimeContractViewModel(this, data);

			BindingContext = ViewModel;

			// This flag is set last, so period-change callbacks raised while the XAML and view
			// model are being built do not refresh operations.
			_initComplete = true;
		}

		/// <summary>
		/// Info the clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		async void Info_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new TimeContractInfoView(ViewModel), false);
		}

		/// <summary>
		/// Backs the clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		async void Back_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		/// <summary>
		/// Contracts the forecast clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void ContractForecast_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ContractForecastView(ViewModel.ElData.Data), false);
		}

		/// <summary>
		/// Statements the clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void Statement_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new AccountStatementView(ViewModel.ElData.Data), false);
		}

		/// <summary>
		/// Details the clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void Detail_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new AccountDetailView(ViewModel.ElData.Data), false);
		}

		/// <summary>
		/// Close_s the clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void Close_Clicked(object sender, EventArgs e)
		{
			// If the configured operation code is not an integer, the button does nothing.
			if (!int.TryParse(BankClientService.ApiState.OperationCodeOfCloseDeposit, out int OperationCode))
				return;

			Dictionary<string, string> operationParameters = new Dictionary<string, string>();
			// The operation screen reads the deposit under the key "contract".
			operationParameters.Add("contract", ViewModel.ElData.Data.ReferenceId);

			await Navigation.PushAsync(new OperationView(OperationCode, 0, 0, "Закрыть вклад", string.Empty, operationParameters, ""), false);
		}

		/// <summary>
		/// Operations the deposit clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void OperationDeposit_Clicked(object sender, EventArgs e)
		{
			if (!int.TryParse(BankClientService.ApiState.OperationCodeOfToContract, out int OperationCode))
				return;

			Dictionary<string, string> operationParameters = new Dictionary<string, string>();
			// For a top-up, the deposit is passed as the destination under "contractTo".
			operationParameters.Add("contractTo", ViewModel.ElData.Data.ReferenceId);

			await Navigation.PushAsync(new OperationView(OperationCode, 0, 0, "Пополнить счёт", string.Empty, operationParameters, ""), false);
		}

		/// <summary>
		/// Catalogs the clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void Catalog_Clicked(object sender, EventArgs e)
		{
			if (!int.TryParse(BankClientService.ApiState.OperationCodeOfToContract, out int OperationCode))
				return;

			Dictionary<string, string> operationParameters = new Dictionary<string, string>();
			operationParameters.Add("contract", ViewModel.ElData.Data.ReferenceId);

			await Navigation.PushAsync(new OperationView(OperationCode, 0, 0, "Списать со счёта", string.Empty, operationParameters, ""), false);
		}

		/// <summary>
		/// Changeds the date.
		/// </summary>
		/// <param name="datebegin">Datebegin.</param>
		/// <param name="dateend">Dateend.</param>
		private void PeriodChanged(DateTime datebegin,DateTime dateend)
		{
			// Before construction finishes, the view model may not exist yet, so the refresh is
			// skipped.
			if (_initComplete) {
				ViewModel.RefreshOperations ();
			}
		}

		/// <summary>
		/// Period_s the clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void Period_Clicked (object sender, EventArgs e)
		{
			string action = await DisplayActionSheet("Выбор периода", null, "Отмена", new string[] { "За текущий месяц", "За месяц", "За вчера и сегодня", "За неделю", "За квартал", "За год" });
			if (action == "Отмена")
			{
				return;
			}

			switch (action)
			{
				case "За текущий месяц":
					{
						// Here the range starts on the first day of this month. "За месяц" instead
						// goes back one calendar month from now: on the 15th, it starts on the
						// 15th of the previous month.
						ViewModel.DateBegin = DateTime.Now.GetBeginingMonth();
						ViewModel.DateEnd = DateTime.Now;
						break;
					}
				case "За месяц":
					{
						ViewModel.DateBegin = DateTime.Now.AddMonths(-1);
						ViewModel.DateEnd = DateTime.Now;
						break;
					}
				case "За вчера и сегодня":
					{
						ViewModel.DateBegin = DateTime.Now.AddDays(-1);
						ViewModel.DateEnd = DateTime.Now;
						break;
					}
				case "За неделю":
					{
						ViewModel.DateBegin = DateTime.Now.AddDays(-7);
						ViewModel.DateEnd = DateTime.Now;
						break;
					}
				case "За квартал":
					{
						ViewModel.DateBegin = DateTime.Now.AddMonths(-3);
						ViewModel.DateEnd = DateTime.Now;
						break;
					}
				case "За год":
					{
						ViewModel.DateBegin = DateTime.Now.AddYears(-1);
						ViewModel.DateEnd = DateTime.Now;
						break;
					}
			}

			// Notifications are raised explicitly so the bound period labels show the new range.
			ViewModel.OnPropertyChanged("DateBegin");
			ViewModel.OnPropertyChanged("DateEnd");

			ViewModel.RefreshOperations();
		}

		/// <summary>
		/// Selecteds the category changed.
		/// </summary>
		/// <param name="selecteditem">Selecteditem.</param>
		private async void SelectedCategoryChanged(ICategory selecteditem)
		{
			if (selecteditem != null)
			{
				await Navigation.PushAsync(new ContractOperationsView(selecteditem.Name, ViewModel.FilterOperationsByCategory(selecteditem), ViewModel.Alias), false);

				// Clearing the selection lets the same category be opened again. The null it
				// raises is ignored by the check above.
				this.ExpensesAnalysis.SelectedItem = null;
			}
		}

		/// <summary>
		/// Determines whether this instance is visible toggled the specified sender e.
		/// </summary>
		/// <returns>The visible toggled.</returns>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		async void IsVisible_Toggled (object sender, EventArgs e)
		{
			if (ViewModel == null)
				return;

			// Nothing is sent when the switch already matches the stored state. This also stops
			// the reset in the error handler from triggering a second server call.
			if (ViewModel.IsVisible == ViewModel.ElData.IsVisible)
				return;

			try
			{
				await BankClientService.SetContractVisibility(ViewModel.ElData.Data.Id.Value, ViewModel.ElData.IsVisible);
				// The local model stores the inverse flag, so a visible deposit has Hidden set to
				// false.
				ViewModel.ElData.Data.Hidden = !ViewModel.IsVisible;
				// Other pages listening for this message rebuild their lists of visible contracts.
				MessagingCenter.Send<Page>(this, "OnRefreshVisibleContracts");
			}
			catch (Exception err)
			{
				// On failure the switch returns to the stored state. The error is shown only while
				// the session is still authenticated.
				ViewModel.IsVisible = ViewModel.ElData.IsVisible;
				if (BankClientService.Session.HasAuth)
				{
					await DisplayAlert(null, err.GetBaseException().Message, "OK");
				}
			}
		}

		/// <summary>
		/// Datas the mode area on property changed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		private void DataModeArea_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to the switch position drive the transition.
			if (e.PropertyName != nameof(TwoSwitch.IsSecond)) return;

			if (((TwoSwitch)sender).IsSecond)
			{
				// Operations load only on the first switch to history. Later switches reuse the
				// loaded list until the period changes.
				if (!IsHistoryLoad)
				{
					ViewModel.RefreshOperations();
					IsHistoryLoad = true;
				}

				// The history layout must be visible before the animation starts, or its fade-in
				// from opacity 0 would not be seen.
				if (!HistoryLayout.IsVisible)
				{
					HistoryLayout.IsVisible = true;
				}

				// The summary block's height is stored before it collapses to zero, because the
				// reverse animation restores it to exactly this value.
				SwHeight = SW.Height;

				Animation maxAnim = new Animation();

				var SWheightUpAnim = new Animation(v => SW.HeightRequest = v, SwHeight, 00);
				var SWopacityDownAnim = new Animation(v => SW.Opacity = v, 1, 0);
				var HLopacityUpAnim = new Animation(v => HistoryLayout.Opacity = v, 0, 1);
				var HLheightUpAnim = new Animation(v => HistoryLayout.HeightRequest = v, 0, HistoryLayoutHeight);

				maxAnim.Add(0, 1, SWheightUpAnim);
				maxAnim.Add(0, 1, SWopacityDownAnim);
				maxAnim.Add(0, 1, HLopacityUpAnim);
				maxAnim.Add(0, 1, HLheightUpAnim);

				// This runs for 250 ms with a 16 ms frame rate. All four parts span the full 0 to
				// 1 range, so the collapse and the expand happen together.
				maxAnim.Commit(this, "Hide", 16, 250, Easing.SinIn);
			}
			else
			{
				// The history height is stored before it shrinks to zero, so the next expand can
				// grow the history back to the same height.
				HistoryLayoutHeight = HistoryLayout.Height;

				Animation minAnim = new Animation();

				var SWheightUpAnim = new Animation(v => SW.HeightRequest = v, 0, SwHeight);
				var SWopacityDownAnim = new Animation(v => SW.Opacity = v, 0, 1);
				var HLopacityUpAnim = new Animation(v => HistoryLayout.Opacity = v, 1, 0);
				var HLheightUpAnim = new Animation(v => HistoryLayout.HeightRequest = v, HistoryLayoutHeight, 0);

				minAnim.Add(0, 1, SWheightUpAnim);
				minAnim.Add(0, 1, SWopacityDownAnim);
				minAnim.Add(0, 1, HLopacityUpAnim);
				minAnim.Add(0, 1, HLheightUpAnim);

				// The reverse transition uses a separate animation name and eases out instead of
				// in.
				minAnim.Commit(this, "Show", 4, 250, Easing.CubicOut);
			}
		}

		/// <summary>
		/// List the view item tapped.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event argument.</param>
		private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e == null || e.Item == null)
				return;

			var item = (e.Item as ELAccountStatementOperationViewModel);

			// The statement item receives the deposit alias, which the detail page opened next is
			// given with it.
			item.Alias = ViewModel.Alias;

			await Navigation.PushAsync(new ELAccountStatementView(item), false);

			((ListView)sender).SelectedItem = null;
		}
	}
}
