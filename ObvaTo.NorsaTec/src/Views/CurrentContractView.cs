/*
 * A page for one contract, with its view model built from the contract passed in and set as its
 * binding context. Most buttons push another page, built either from the view model or from the
 * contract's ReferenceId in a key/value dictionary. Choosing a period writes the view model's date
 * range and reloads operations. A two-position switch animates between the SW area and the history
 * layout, and loads operations the first time history is shown. The visibility toggle sends the
 * change to BankClientService and broadcasts "OnRefreshVisibleContracts" through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ItemTappedEventArgs = Xamarin.Forms.ItemTappedEventArgs;

namespace ObvaTo.NorsaTec.Views
{
    /// <summary>
    /// Страница Доходных договоров
    /// </summary>
    [XamlFilePath("Views\\-Contract\\CurrentContractView.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentContractView : ContentPage, IBaseViewModelPage
    {
        #region Загружен ли уже лэйаут

        /// <summary>
        /// Guards PeriodChanged: it stays false until the view model exists and is bound, so a
        /// period event raised while the layout loads does not call RefreshOperations on a null
        /// ViewModel.
        /// </summary>
        private bool _initComplete;

        #endregion

        #region Инициализация страницы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="data">Договор</param>
        public CurrentContractView( ELContractViewModel data)
        {

            InitializeComponent();

            // Must come after InitializeComponent and before BindingContext, so bindings resolve
            // against a ready view model.
            ViewModel = new CurrentContractViewModel(this, data);
            

            BindingContext = ViewModel;

            _initComplete = true;


        }

        public CurrentContractViewModel ViewModel { get; private set; }


        #endregion

        #region Действия - свойства


        /// <summary>
        /// Показать информацию о свойствах договора
        /// </summary>
        private async void Info_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new CurrentContractInfoView(ViewModel), false);
        }

        /// <summary>
        /// Кнопка назад
        /// </summary>
        private async void Back_Clicked(object sender, System.EventArgs e)
        {

            
            await Navigation.PopAsync();
        }


        /// <summary>
        /// Кнопка - выписка по счёту
        /// </summary>
        private async void Statement_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new AccountStatementView(ViewModel.ElData.Data), false);
        }


        /// <summary>
        /// Детализация операций у выбранного счёта
        /// </summary>
        private async void Detail_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AccountDetailView(ViewModel.ElData.Data), false);
        }

        /// <summary>
        /// Закрытие вклада
        /// </summary>
        private async void Close_Clicked(object sender, EventArgs e)
        {
            // The close-deposit operation code comes from the API state as a string; if it does
            // not parse as an integer, the tap does nothing and no message is shown.
            var isValid = int.TryParse(BankClientService.ApiState.OperationCodeOfCloseDeposit, out var transCode);
            if (!isValid)
            {
                return;
            }

            // The contract goes to the operation page under the key "contract", whereas top-up
            // uses "contractTo".
            var addInfo = new Dictionary<string, string>
            {
                { "contract", ViewModel.ElData.Data.ReferenceId }
            };
            await Navigation.PushAsync(new OperationView(transCode, 0, 0, "Закрыть счёт", string.Empty, addInfo, ""), false);
        }

        /// <summary>
        /// Кнопка - пополнить счёт
        /// </summary>
        private async void OperationDeposit_Clicked(object sender, EventArgs e)
        {

            var isValid = int.TryParse(BankClientService.ApiState.OperationCodeOfToContract, out var transCode);
            if (!isValid)
            {
                return;
            }

            var addInfo = new Dictionary<string, string>
            {
                {"contractTo", ViewModel.ElData.Data.ReferenceId }
            };
            await Navigation.PushAsync(new OperationView(transCode, 0, 0, "Пополнить счёт", string.Empty,  addInfo, ""), false);
        }

        /// <summary>
        /// По всем операциям
        /// </summary>
        private async void Catalog_Clicked(object sender, EventArgs e)
        {

            var addInfo = new Dictionary<string, string>
            {
                {"contract", ViewModel.ElData.Data.ReferenceId }
            };
            await Navigation.PushAsync(new PaymentsView(true, addInfo), false);
        }
        #endregion

        #region Действия - период

        /// <summary>
        /// Вызвать события о необходимости обновить список операций
        /// </summary>
        private void PeriodChanged(DateTime datebegin, DateTime dateend)
        {
            if (_initComplete)
            {
                ViewModel.RefreshOperations();
            }
        }

        /// <summary>
        /// Изменился период начислений
        /// </summary>
        private async void Period_Clicked(object sender, EventArgs e)
        {

            // A title that matches no case below leaves DateBegin and DateEnd unchanged, but the
            // notifications and refresh after the switch still run.
            string action = await DisplayActionSheet("Выбор периода", null, "Отмена", "За текущий месяц", "За месяц", "За вчера и сегодня", "За неделю", "За квартал", "За год");

            if (action == "Отмена")
            {
                return;
            }

            switch (action)
            {
                case "За текущий месяц":
                    // The range runs from the result of GetBeginingMonth to the present moment;
                    // the other choices subtract a fixed span from now, so picking "За неделю" at
                    // 14:00 starts exactly seven days earlier, at 14:00.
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

            // These notifications are raised here so that bound date views pick up the new range
            // before operations reload.
            ViewModel.OnPropertyChanged(nameof(ViewModel.DateBegin));
            ViewModel.OnPropertyChanged(nameof(ViewModel.DateEnd));
            ViewModel.RefreshOperations();
        }

        #endregion

        /// <summary>
        /// Зашли на страницу информации об операции
        /// </summary>
        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e is null || e.Item is null)
            {
                return;
            }

            // The tapped row's alias is copied from the view model before the detail page opens.
            var item = e.Item as ELAccountStatementOperationViewModel;
            item.Alias = ViewModel.Alias;
            await Navigation.PushAsync(new ELAccountStatementView(item), false);
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Изменили выбранную категорию
        /// </summary>
        /// <param name="selecteditem">Новая выбранная категория</param>
        private async void SelectedCategoryChanged(ICategory selecteditem)
        {
            // Resetting SelectedItem below re-enters this handler with null, which this check
            // ignores; the reset also lets the same category be chosen again.
            if (selecteditem != null)
            {
                await Navigation.PushAsync(new ContractOperationsView(selecteditem.Name, ViewModel.FilterOperationsByCategory(selecteditem), ViewModel.Alias), false);
                ExpensesAnalysis.SelectedItem = null;
            }
        }

        /// <summary>
        /// Изменилась видимость элемента
        /// </summary>
        private async void IsVisible_Toggled(object sender, EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            // If the switch already matches the stored state, there is nothing to send; this also
            // stops the revert in the catch block from starting another request.
            if (ViewModel.IsVisible == ViewModel.ElData.IsVisible)
            {
                return;
            }

            try
            {
                await BankClientService.SetContractVisibility(ViewModel.ElData.Data.Id.Value, ViewModel.ElData.IsVisible);
                // Hidden is the inverse of the new visibility; the message lets other pages reload
                // their lists of visible contracts.
                ViewModel.ElData.Data.Hidden = !ViewModel.IsVisible;
                MessagingCenter.Send(this as Page, "OnRefreshVisibleContracts");
            }
            catch (Exception ex) {
                // On failure the switch is put back to the stored state; the error is shown only
                // while the session is authenticated.
                ViewModel.IsVisible = ViewModel.ElData.IsVisible;
                if (BankClientService.Session.HasAuth) { 
                    await DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
        }

        /// <summary>
        /// Set after the first switch to history, so operations load only once that way; later
        /// switches just animate.
        /// </summary>
        public bool IsHistoryLoad = false;

        private void DataModeArea_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes of the switch are ignored.
            if (e.PropertyName != nameof(TwoSwitch.IsSecond))
            {
                return;
            }
         
            if (((TwoSwitch)sender).IsSecond)
            {
                if (!IsHistoryLoad)
                {
                    this.ViewModel.RefreshOperations();
                    IsHistoryLoad = true;
                }

                if (!HistoryLayout.IsVisible)
                    HistoryLayout.IsVisible = true;
                
                // SW's current height is saved so the reverse animation can restore it; for
                // example, a 300-unit area shrinks 300 to 0 and later grows 0 to 300.
                SwHeight = SW.Height;

                var animation = new Animation();

                var a = new Animation(v => SW.HeightRequest = v, SwHeight, 0);
                var a1 = new Animation(v => SW.Opacity = v, 1, 0);
                var b = new Animation(v => HistoryLayout.Opacity = v, 0, 1);
                var b1 = new Animation(v => HistoryLayout.HeightRequest = v, 0, HistoryLayoutHeight);



                // All four child animations span the whole 0 to 1 range, so SW collapses and fades
                // while the history layout grows and appears over the same 250 ms.
                animation.Add(0, 1, a);
                animation.Add(0, 1, a1);
                animation.Add(0, 1, b);
                animation.Add(0, 1, b1);
                animation.Commit(this, "Hide", 16, 250, Easing.SinIn);
            }
            else
            {
                // The history layout's current height is saved before it collapses, to serve as
                // the target the next time history expands.
                HistoryLayoutHeight = HistoryLayout.Height;
                var animation = new Animation();


                var a = new Animation(v => SW.HeightRequest = v, 0, SwHeight);
                var a1 = new Animation(v => SW.Opacity = v, 0, 1);
                var b = new Animation(v => HistoryLayout.Opacity = v, 1, 0);
                var b1 = new Animation(v => HistoryLayout.HeightRequest = v, HistoryLayoutHeight, 0);
                animation.Add(0, 1, a);
                animation.Add(0, 1, a1);
                animation.Add(0, 1, b);
                animation.Add(0, 1, b1);

                // The reverse runs as a separately named animation, with a 4 ms step instead of 16
                // ms and CubicOut easing.
                animation.Commit(this, "Show", 4, 250, Easing.CubicOut);

            }
                        

        }

        private async void SetSbpAccount_Toggled(object sender, EventArgs e)
        {
            // The account is set with an SMS code on its own page; on leaving it, person info is
            // reloaded so that the default-account flag reflects the server state.
            var page = new SbpSetContractView(ViewModel.ReferenceId, ViewModel.Alias, (await BankClientService.GetPersonInfoAsync()).MobileTel);
            page.Disappearing += (s, a) => ViewModel.LoadPersonInfo();
            await Navigation.PushAsync(page, false);
        }
    }
}
