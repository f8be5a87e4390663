/*
 * Shows one deposit contract as a Xamarin.Forms page. The constructor wraps the passed contract
 * data in a DepositContractViewModel and binds the page to it. Button handlers push further pages
 * and take their parameters from ViewModel.ElData.Data.ReferenceId. A period sheet, date events
 * and a TwoSwitch drive the view model's operation list. The switch loads history once and
 * cross-fades SW against HistoryLayout, saving each one's measured height so the opposite
 * animation can restore it. Visibility toggles go to BankClientService and are broadcast through
 * MessagingCenter.
 */
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepositContractView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Becomes true only after ViewModel and BindingContext are assigned; PeriodChanged
        /// refreshes operations only once this is set.
        /// </summary>
        private bool _initComplete = false;
        public DepositContractViewModel ViewModel { get; private set; }
        /// <summary>
        /// Set on the first switch to the history side, so operations are fetched there only once;
        /// later period changes refresh through their own handlers.
        /// </summary>
        public bool IsHistoryLoad;
        public DepositContractView(ELContractViewModel data)
        {
            InitializeComponent();
            ViewModel = new DepositContractViewModel(this, data);
            BindingContext = ViewModel;
            _initComplete = true;
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        #region -=Кнопки страницы счёта=-
        private async void Statement_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AccountStatementView(ViewModel.ElData.Data), false);
        }

        private async void Detail_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AccountDetailView(ViewModel.ElData.Data), false);
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            // The operation code arrives from ApiState as a string; if it does not parse as an
            // int, the tap does nothing.
            if (!int.TryParse(BankClientService.ApiState.OperationCodeOfCloseDeposit, out int opcode))
                return;

            // Closing passes the contract reference under "contract", while the top-up handler
            // passes it under "contractTo".
            var parameters = new Dictionary<string, string>
            {
                { "contract", ViewModel.ElData.Data.ReferenceId }
            };
            await Navigation.PushAsync(new OperationView(opcode, 0, 0, "Закрыть вклад", string.Empty, parameters, ""), false);
        }

        private async void OperationDeposit_Clicked(object sender, EventArgs e)
        {
            if (!int.TryParse(BankClientService.ApiState.OperationCodeOfToContract, out int opcode))
                return;

            var parameters = new Dictionary<string, string>
            {
                { "contractTo", ViewModel.ElData.Data.ReferenceId }
            };
            await Navigation.PushAsync(new OperationView(opcode, 0, 0, "Пополнить счёт", string.Empty, parameters, ""), false);
        }

        private async void Catalog_Clicked(object sender, EventArgs e)
        {
            var parameters = new Dictionary<string, string>
            {
                { "contract", ViewModel.ElData.Data.ReferenceId }
            };
            // Opens the payments catalog with the same "contract" parameter that closing uses.
            await Navigation.PushAsync(new PaymentsView(true, parameters), false);
        }
        #endregion // Кнопки страницы счёта

        private async void Info_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DepositContractInfoView(ViewModel), false);
        }

        private void OnChangePeriod(object sender, DateChangedEventArgs e)
        {
            // Any date change reloads operations for the range now held in the view model.
            ViewModel.RefreshOperations();
        }

        private async void Period_Clicked(object sender, EventArgs e)
        {
            // A choice that matches no case below leaves both dates unchanged but still reaches
            // the notifications and refresh.
            string action = await DisplayActionSheet("Выбор периода", null, "Отмена", "За текущий месяц", "За месяц", "За вчера и сегодня", "За неделю", "За квартал", "За год");
            if (action == "Отмена")
            {
                return;
            }

            switch (action)
            {
                case "За текущий месяц":
                    // Only this option snaps to the month start; the others subtract from now,
                    // e.g. on 15 March "За квартал" gives 15 December to 15 March. Each end date
                    // is DateTime.Now, time of day included.
                    ViewModel.DateBegin = DateTime.Now.GetBeginingMonth();
                    ViewModel.DateEnd = DateTime.Now;
                    break;
                case "За месяц":
                    ViewModel.DateBegin = DateTime.Now.AddMonths(-1);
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

            // Raised explicitly after both dates are set, so bound controls show the new range
            // before the single refresh.
            ViewModel.OnPropertyChanged(nameof(ViewModel.DateBegin));
            ViewModel.OnPropertyChanged(nameof(ViewModel.DateEnd));

            ViewModel.RefreshOperations();
        }

        private async void IsVisible_Toggled(object sender, EventArgs e)
        {
            // Returns early when the switch already matches the stored state, for example after
            // the rollback in the catch block resets it.
            if (ViewModel == null) return;
            if (ViewModel.IsVisible == ViewModel.ElData.IsVisible) return;

            try
            {
                // The id is cast to long for the service call; Hidden is updated and other pages
                // are told to refresh only after the call succeeds.
                await BankClientService.SetContractVisibility(
                    (long)ViewModel.ElData.Data.Id,
                    ViewModel.ElData.IsVisible);
                ViewModel.ElData.Data.Hidden = !ViewModel.IsVisible;
                MessagingCenter.Send<Page>(this, "OnRefreshVisibleContracts");
            }
            catch (Exception ex)
            {
                // On failure the switch goes back to the stored state, and the error is shown only
                // while the session is still authorized.
                ViewModel.IsVisible = ViewModel.ElData.IsVisible;

                if (BankClientService.Session.HasAuth)
                    await DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }

        private void DataModeArea_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes of the TwoSwitch's IsSecond side matter here; other property
            // notifications are ignored.
            if (e.PropertyName != "IsSecond")
                return;

            if (((TwoSwitch)sender).IsSecond)
            {
                if (!IsHistoryLoad)
                {
                    ViewModel.RefreshOperations();
                    IsHistoryLoad = true;
                }

                if (!HistoryLayout.IsVisible)
                    HistoryLayout.IsVisible = true;

                // SW's measured height is saved before it is collapsed to 0, and the show branch
                // animates back to it. HistoryLayout expands to HistoryLayoutHeight, which the
                // show branch captures before collapsing it.
                SwHeight = this.SW.Height;

                var animation = new Animation();
                var swHeight = new Animation(v => this.SW.HeightRequest = v, SwHeight, 0);
                var swOpacity = new Animation(v => this.SW.Opacity = v, 1, 0);
                var swHistOpacity = new Animation(v => this.HistoryLayout.Opacity = v, 0, 1);
                var histSwHeight = new Animation(v => this.HistoryLayout.HeightRequest = v, 0, HistoryLayoutHeight);

                animation.Add(0.0, 1.0, swHeight);
                animation.Add(0.0, 1.0, swOpacity);
                animation.Add(0.0, 1.0, swHistOpacity);
                animation.Add(0.0, 1.0, histSwHeight);

                // Runs the four parallel sub-animations once for 250 ms with a 16 ms step, because
                // the repeat callback returns false; the show branch uses the name "Show" and a 4
                // ms step.
                animation.Commit(this, "Hide", 16, 250, Easing.SinIn, null, () => false);
            }
            else
            {
                HistoryLayoutHeight = this.HistoryLayout.Height;

                var animation = new Animation();
                var swHeight = new Animation(v => this.SW.HeightRequest = v, 0, SwHeight);
                var swOpacity = new Animation(v => this.SW.Opacity = v, 0, 1);
                var swHistOpacity = new Animation(v => this.HistoryLayout.Opacity = v, 1, 0);
                var histSwHeight = new Animation(v => this.HistoryLayout.HeightRequest = v, HistoryLayoutHeight, 0);

                animation.Add(0.0, 1.0, swHeight);
                animation.Add(0.0, 1.0, swOpacity);
                animation.Add(0.0, 1.0, swHistOpacity);
                animation.Add(0.0, 1.0, histSwHeight);

                animation.Commit(this, "Show", 4, 250, Easing.CubicOut, null, () => false);
            }
        }

        private void PeriodChanged(DateTime datebegin, DateTime dateend)
        {
            if (_initComplete)
            {
                ViewModel.RefreshOperations();
            }
        }
        private async void SelectedCategoryChanged(ICategory selecteditem)
        {
            if (selecteditem != null)
            {
                // The category's operations are filtered by the view model and passed together
                // with the account alias.
                await Navigation.PushAsync(new ContractOperationsView(
                    selecteditem.Name,
                    ViewModel.FilterOperationsByCategory(selecteditem),
                    ViewModel.Alias), false);
                // Clearing the selection lets the same category be chosen again; the resulting
                // null callback is ignored by the check above.
                this.ExpensesAnalysis.SelectedItem = null;
            }
        }
        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null) return;
            if (e.Item == null) return;

            var item = e.Item as ELAccountStatementOperationViewModel;
            // The account alias is copied onto the tapped operation before its detail page is
            // built.
            item.Alias = ViewModel.Alias;
            await Navigation.PushAsync(new ELAccountStatementView(item), false);
            ((ListView)sender).SelectedItem = null;
        }

        private async void SetSbpAccount_Toggled(object sender, EventArgs e)
        {
            // The account for fast payments is set with an SMS code on its own page; on leaving
            // it, person info is reloaded, which disables the switch once the account is default.
            var page = new SbpSetContractView(ViewModel.ReferenceId, ViewModel.Alias, (await BankClientService.GetPersonInfoAsync()).MobileTel);
            // Subscribed before the push, so person info is reloaded whenever the user leaves that
            // page. The mobile number passed in comes from a person-info request made before the
            // page is created.
            page.Disappearing += (s, a) => ViewModel.LoadPersonInfo();
            await Navigation.PushAsync(page, false);
        }
    }
}
