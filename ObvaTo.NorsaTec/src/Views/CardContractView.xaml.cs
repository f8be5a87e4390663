/*
 * Code-behind for a page that shows one card contract. The constructor sets the list templates,
 * creates the view model as the binding context and subscribes to card alias refresh messages.
 * Button and tap handlers open other pages and pass along the contract's reference id, the card
 * view model or the contract alias. A two-state switch swaps the cards area (SW) for the history
 * layout with an animation, and it loads operations the first time history is shown. The
 * visibility toggle saves its value through the bank service and then broadcasts a refresh
 * message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.ExpensesAnalysis;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardContractView : ContentPage, IBaseViewModelPage
	{
		/// <summary>
		/// Set only at the end of the constructor, so PeriodChanged ignores period events raised
		/// while the XAML and bindings are being set up.
		/// </summary>
		private bool _initComplete = false;

		/// <summary>
		/// Ensures that operations are fetched only on the first switch to the history state.
		/// </summary>
		public bool IsHistoryLoad = false;

		public CardContractViewModel ViewModel { get; }

		public CardContractView(ELContractViewModel data)
		{
			InitializeComponent();
			CardsList.ItemDataTemplate = new DataTemplate(LoadCardTemplate);
			LV.ItemTemplate = (DataTemplate)LoadDataTemplate();

			ViewModel = new CardContractViewModel(this, data);
			ViewModel.RefreshCommand = new Command(ViewModel.RefreshOperations);
			BindingContext = ViewModel;
			// Any Page that sends "RefreshCardAlias" with a card id makes this page's view model
			// refresh that card's alias.
			MessagingCenter.Subscribe<Page, int>(this, "RefreshCardAlias", (sender, id) =>
			{
				ViewModel.RefreshCardAlias(id);
			});

			// The history area starts visible or hidden according to the view model's mode.
			this.HistoryLayout.IsVisible = ViewModel.IsHistoryMode;

			_initComplete = true;
		}

		/// <summary>
		/// Removes the message subscription when the page is finalized.
		/// </summary>
		~CardContractView()
		{
			MessagingCenter.Unsubscribe<Page, int>(this, "RefreshCardAlias");
		}
		
		private void CardTapped(object sender, ItemTappedEventArgs e)
		{
			// Taps on items that are not card view models are ignored.
			if (!(e.Item is ELCardViewModel data))
			{
				return;
			}

			Navigation.PushAsync(new CardView(data, ViewModel.ElData, ViewModel));
		}

		private async void Info_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new CardContractInfoView(ViewModel), false);
		}

		private async void Back_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private async void Statement_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new AccountStatementView(ViewModel.ElData.Data), false);
		}

		private async void Detail_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new AccountDetailView(ViewModel.ElData.Data), false);
		}
		private async void OperationDeposit_Clicked(object sender, EventArgs e)
		{
			// The operation code is kept in the API state as a string, and if it does not parse as
			// an integer the button does nothing.
			if (!int.TryParse(BankClientService.ApiState.OperationCodeOfToContract, out int operationscodincontract))
			{
				return;
			}
			var datadep = new Dictionary<string, string>();
			// The target contract goes to the operation page as a parameter, for example
			// "contractTo" mapped to this contract's ReferenceId.
			datadep.Add("contractTo", ViewModel.ElData.Data.ReferenceId);
			await Navigation.PushAsync(new OperationView(operationscodincontract, 0, 0, "Пополнить счёт", string.Empty, datadep, ""), false);
		}

		private async void Catalog_Clicked(object sender, EventArgs e)
		{
			var currentclient = new Dictionary<string, string>();
			currentclient.Add("contract", ViewModel.ElData.Data.ReferenceId);
			await Navigation.PushAsync(new PaymentsView(true, currentclient), false);
		}

		private void Card_Clicked(object sender, EventArgs e)
		{
			if (!(sender is VisualElement view))
			{
				return;
			}

			// The card comes from the sender's binding context, so this handler works for a
			// control placed inside a card template.
			if (!(view.BindingContext is ELCardViewModel data))
			{
				return;
			}

			Navigation.PushAsync(new CardView(data, ViewModel.ElData, ViewModel), false);
		}

		private void PeriodChanged(DateTime datebegin, DateTime dateend)
		{
			if (_initComplete)
				ViewModel.RefreshOperations();
		}

		private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e == null || e.Item == null)
				return;

			var item = e.Item as ELAccountStatementOperationViewModel;

			// Copies the contract alias into the operation before its detail page opens.
			item.Alias = ViewModel.Alias;

			await Navigation.PushAsync(new ELAccountStatementView(item), false);
			((ListView)sender).SelectedItem = null;
		}

		private async void SelectedCategoryChanged(ICategory selecteditem)
		{
			if (selecteditem != null)
			{
				await Navigation.PushAsync(new ContractOperationsView(selecteditem.Name, ViewModel.FilterOperationsByCategory(selecteditem), ViewModel.Alias), false);
				// Clearing the selection lets the same category be picked again later.
				ExpensesAnalysis.SelectedItem = null;
			}
		}

		private async void CreateCard_Clicked(object sender, EventArgs e)
		{
			if (!int.TryParse(BankClientService.ApiState.OperationCodeOfCreateVirtualCard, out int operationscodincontract))
			{
				return;
			}
			var datadep = new Dictionary<string, string>();
			datadep.Add("contract", ViewModel.ElData.Data.ReferenceId);

			await Navigation.PushAsync(new OperationView(operationscodincontract, 0, 0, "Выпустить виртуальную карту", string.Empty, datadep, "CreateVirtualCard"), false);
		}

		#region Для карточек

		private async void SetSbpAccount_Toggled(object sender, EventArgs e)
		{
			// The account is set with an SMS code on its own page; on leaving it, person info is
			// reloaded so that the default-account flag reflects the server state.
			var page = new SbpSetContractView(ViewModel.ReferenceId, ViewModel.Alias, (await BankClientService.GetPersonInfoAsync()).MobileTel);
			// When the setup page closes, person info is reloaded.
			page.Disappearing += (s, a) => ViewModel.LoadPersonInfo();
			await Navigation.PushAsync(page, false);
		}

		private void LV_OnScrolled(object sender, ScrolledEventArgs e)
		{
            if (Device.RuntimePlatform == Device.Android)
            {
				// On Android, pull-to-refresh is allowed only near the top: ScrollY 30 enables it
				// and 80 disables it.
				LV.IsPullToRefreshEnabled = e.ScrollY < 50;
			}			
		}

		private void DataModeArea_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes of IsSecond start the switch between cards and history.
			if (e.PropertyName != nameof(TwoSwitch.IsSecond)) return;

			if ((sender as TwoSwitch).IsSecond)
			{

				if (!IsHistoryLoad)
				{
					ViewModel.RefreshOperations();
					IsHistoryLoad = true;
				}

				if (!this.HistoryLayout.IsVisible) this.HistoryLayout.IsVisible = true;

				// Keeps the cards area's current height so the reverse animation can restore it.
				SwHeight = this.SW.Height;

				var parentAnimation = new Animation();
				var SwHeightAnimation = new Animation(v => this.SW.HeightRequest = v, SwHeight, 0, null, null);
				var SwOpacityAnimation = new Animation(v => this.SW.Opacity = v, 1f, 0f);
				var HistoryLayoutOpacityAnimation = new Animation(v => this.HistoryLayout.Opacity = v, 0f, 1f);
				var HistoryLayoutAnimation = new Animation(v => this.HistoryLayout.HeightRequest = v, 0, HistoryLayoutHeight);

				// All four child animations span the whole 0 to 1 range, so they run at the same
				// time.
				parentAnimation.Add(0f, 1f, SwHeightAnimation);
				parentAnimation.Add(0f, 1f, SwOpacityAnimation);
				parentAnimation.Add(0f, 1f, HistoryLayoutOpacityAnimation);
				parentAnimation.Add(0f, 1f, HistoryLayoutAnimation);

				// Runs as "Hide" at a 16 ms rate for 250 ms.
				parentAnimation.Commit(this, "Hide", 16, 250, Easing.SinIn);
			} else
            {
				// Saves the history height before collapsing it, so the next expansion animates
				// back to it.
				HistoryLayoutHeight = this.HistoryLayout.Height;

				var parentAnimation = new Animation();
				var SwHeightAnimation = new Animation(v => this.SW.HeightRequest = v, 0, SwHeight, null, null);
				var SwOpacityAnimation = new Animation(v => this.SW.Opacity = v, 0f, 1f);
				var HistoryLayoutOpacityAnimation = new Animation(v => this.HistoryLayout.Opacity = v, 1f, 0f);
				var HistoryLayoutAnimation = new Animation(v => this.HistoryLayout.HeightRequest = v, HistoryLayoutHeight, 0);

				parentAnimation.Add(0f, 1f, SwHeightAnimation);
				parentAnimation.Add(0f, 1f, SwOpacityAnimation);
				parentAnimation.Add(0f, 1f, HistoryLayoutOpacityAnimation);
				parentAnimation.Add(0f, 1f, HistoryLayoutAnimation);

				// Runs as "Show" at a 4 ms rate for 250 ms.
				parentAnimation.Commit(this, "Show", 4, 250, Easing.CubicOut);
			}
		}
		#endregion

		private async void IsVisible_Toggled(object sender, EventArgs e)
		{
			if (ViewModel == null)
				return;

			// Nothing happens when the toggle already matches the stored visibility, which also
			// covers the value restored in the catch block.
			if (ViewModel.IsVisible == ViewModel.ElData.IsVisible)
				return;

			try
			{
				await BankClientService.SetContractVisibility((long)ViewModel.ElData.Data.Id, ViewModel.ElData.IsVisible);
				// The local Hidden flag is the inverse of the toggle and is set only after the
				// service call succeeds.
				ViewModel.ElData.Data.Hidden = !ViewModel.IsVisible;

				// Tells other pages that the set of visible contracts has changed.
				MessagingCenter.Send<Page>(this, "OnRefreshVisibleContracts");
			}
			catch (Exception ex)
			{

				// On failure, the toggle goes back to the stored visibility.
				ViewModel.IsVisible = ViewModel.ElData.IsVisible;

				// The error is shown only while the session is authenticated.
				if (BankClientService.Session.HasAuth == true)
					await DisplayAlert(null, ex.GetBaseException().Message, "OK");


			}
		}
	}
}
