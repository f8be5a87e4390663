/*
 * Code-behind for a page about one card and its contract. The constructor builds a CardViewModel
 * from the card's Id and the contract, fills in the list templates and binds the page. Most
 * handlers read the card or contract from that view model and push another page. The visibility
 * toggle saves the change through BankClientService and then broadcasts a refresh message. A
 * two-state switch animates between two areas and keeps their heights in fields so that the
 * opposite animation can restore them.
 */
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.NorsaTec.Helpers;
using ObvaTo.NorsaTec.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Created once in the constructor; handlers read the card and contract from here rather
        /// than from the private fields.
        /// </summary>
        public CardViewModel ViewModel { get; private set; }

        ELContractViewModel _elContract;
        ELCardViewModel _elCard;

        /// <summary>
        /// Set only at the end of the constructor, so PeriodChanged does nothing while the page is
        /// still being built.
        /// </summary>
        bool _initComplete;

        public CardView(ELCardViewModel elCard, ELContractViewModel elContract, CardContractViewModel cardContract = null)
        {
            InitializeComponent();            
            // The header cell template gets this page through its root property.
            LV.GroupHeaderTemplate = new DataTemplate(() => new NameCellTemplate { root = this }.LoadDataTemplate());
            LV.ItemTemplate = new DataTemplate(CreateTransactionCell);
            // The view model receives the page itself and only the card's Id, not the whole card
            // wrapper.
            ViewModel = new CardViewModel(this, elCard.Data.Id, elContract, cardContract);
            _elContract = elContract;
            _elCard = elCard;
            BindingContext = ViewModel;

            // Runs here and again after every period refresh.
            OneCardCarousel();
            _initComplete = true;
        }

        /// <summary>
        /// With a single card, the carousel loses its peek insets and swiping. Nothing here turns
        /// these back on if later there is more than one card.
        /// </summary>
        void OneCardCarousel()
        {
            if (ViewModel.IsOneCard)
            {
                Carousel.PeekAreaInsets = 0;
                Carousel.IsSwipeEnabled = false;
                Carousel.Margin = new Thickness(16, 0, 0, 0);
            }
        }

        /// <summary>
        /// The dates are ignored; the view model reloads operations by itself.
        /// </summary>
        private void PeriodChanged(DateTime datebegin, DateTime dateend)
        {
            if (_initComplete)
            {
                ViewModel.RefreshOperations();
                OneCardCarousel();
            }
        }

        async void CardStatement_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CardStatementView(ViewModel.ELCard.Data), false);
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OperationDeposit_Clicked(object sender, EventArgs e)
        {
            // The operation code is kept as a string in the API state; if it does not parse as an
            // int, the tap does nothing.
            if (!int.TryParse(BankClientService.ApiState.OperationCodeOfToContract, out int operationCodeOfToContract))
            {
                return;
            }
            Dictionary<string, string> paymentVariables = new Dictionary<string, string>();
            // The contract reference goes to the operation page under the "contractTo" key.
            paymentVariables.Add("contractTo", ViewModel.ELContract.Data.ReferenceId);
            await Navigation.PushAsync(new OperationView(operationCodeOfToContract, 0, 0, "Пополнить счёт", string.Empty, paymentVariables, ""), false);
        }

        async void Catalog_Clicked(object sender, EventArgs e)
        {
            Dictionary<string, string> paymentVariables = new Dictionary<string, string>();
            // This uses the key "contract", unlike the "contractTo" key in the deposit handler.
            paymentVariables.Add("contract", ViewModel.ELContract.Data.ReferenceId);
            await Navigation.PushAsync(new PaymentsView(true, paymentVariables), false);
        }

        async void ListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e == null || e.Item == null)
            {
                return;
            }
            // The as-cast yields null for an item of another type, and that null is passed on to
            // the statement page.
            ELCardStatementOperationViewModel elCardStatementOperation = e.Item as ELCardStatementOperationViewModel;
            await Navigation.PushAsync(new ELCardStatementView(elCardStatementOperation), false);
            ((ListView)sender).SelectedItem = null;
        }


        async void BlockCard_Clicked(object sender, EventArgs e)
        {
            // Unlike the other pushes, this one uses the default animation, and it passes the view
            // model to the confirm page.
            await Navigation.PushAsync(new CardBlockUnblockConfirmView(ViewModel.ELCard, ViewModel.ELContract, ViewModel));            
        }

        async void AccountManagement_Clicked(object sender, EventArgs e)
        {
        }

        async void Info_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CardInfoView(ViewModel), false);
        }
        
        async void Tariff_Clicked(object sender, EventArgs e)
        {
            // A null, empty or whitespace tariff URL leaves the tap with no effect.
            if (string.IsNullOrWhiteSpace(ViewModel.ELCard.Data.TariffUrl))
            {
                return;
            }
            // An exception from building the Uri or from launching it is swallowed.
            try
            {
                await Launcher.OpenAsync(new Uri(ViewModel.ELCard.Data.TariffUrl));
            }
            catch (Exception)
            {
            }
        }

        async void ChangePinCode_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CardPinCodeView(ViewModel.ELCard), false);
        }        

        async void IsVisible_Toggled(object sender, EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            // No service call is made when the view-model flag already matches the card's
            // visibility.
            if (ViewModel.IsVisible == ViewModel.ELCard.IsVisible)
            {
                return;
            }
            try
            {
                await BankClientService.SetCardVisibility(ViewModel.ELCard.Data.Id, ViewModel.ELCard.IsVisible);
                // Hidden is updated locally only after the service call returns, and subscribers
                // to the message refresh their contract lists.
                ViewModel.ELCard.Data.Hidden = !ViewModel.IsVisible;
                MessagingCenter.Send(this as Page, "OnRefreshVisibleContracts");
            }
            catch (Exception ex)
            {
                // On failure the view-model flag goes back to the card's visibility, and the error
                // is shown only while the session is authorised.
                ViewModel.IsVisible = ViewModel.ELCard.IsVisible;
                if (BankClientService.Session.HasAuth)
                {
                    await DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
        }

        /// <summary>
        /// A null selection is ignored. After navigation the selection is cleared.
        /// </summary>
        private async void SelectedCategoryChanged(ICategory selecteditem)
        {
            if (selecteditem != null)
            {
                await Navigation.PushAsync(new CardOperationsView(selecteditem.Name, ViewModel.FilterOperationsByCategory(selecteditem)), false);
                ExpensesAnalysis.SelectedItem = null;
            }
        }

        /// <summary>
        /// Example: at ScrollY 30 pull-to-refresh is on, and at ScrollY 80 it is off.
        /// </summary>
        private void LV_OnScrolled(object sender, ScrolledEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Предотвращаем возможность обновления вверх при скроле
                LV.IsPullToRefreshEnabled = e.ScrollY < 50;
            }
        }

        /// <summary>
        /// Reacts only to changes of IsSecond. The first switch to the second state loads
        /// operations once and then sets IsHistoryLoad so this is not repeated.
        /// </summary>
        private void DataModeArea_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSecond")
            {
                return;
            }

            if (((TwoSwitch)sender).IsSecond)
            {
                // Animation to Хронология
                if (!ViewModel.IsHistoryLoad)
                {
                    ViewModel.RefreshOperations();
                    ViewModel.IsHistoryLoad = true;
                }
                if (!HistoryLayout.IsVisible)
                {
                    HistoryLayout.IsVisible = true;
                }
                // The current height is saved so that the reverse animation can grow back to it.
                // Example: with a height of 300, the hide animation moves HeightRequest from 300
                // to 0 over 250 ms.
                SwHeight = SW.Height;
                Animation animation = new Animation();

                Animation HidePart1 = new Animation(v => SW.HeightRequest = v, SwHeight, 0);
                Animation HidePart2 = new Animation(v => SW.Opacity = v, 1, 0);
                Animation HidePart3 = new Animation(v => HistoryLayout.Opacity = v, 0, 1);
                // HistoryLayoutHeight is only saved by the other branch, so the first time it
                // holds whatever value the field started with.
                Animation HidePart4 = new Animation(v => HistoryLayout.HeightRequest = v, 0, HistoryLayoutHeight);

                animation.Add(0, 1, HidePart1);
                animation.Add(0, 1, HidePart2);
                animation.Add(0, 1, HidePart3);
                animation.Add(0, 1, HidePart4);
                // Four parts run together over the whole span, with a 16 ms step and a 250 ms
                // length.
                animation.Commit(this, "Hide", 16, 250, Easing.SinIn);
            }
            else
            {
                // Animation to Обзор
                HistoryLayoutHeight = HistoryLayout.Height;
                // The history height was saved just before this so that the next hide animation
                // can grow back to it.
                Animation animation = new Animation();

                Animation ShowPart1 = new Animation(v => SW.HeightRequest = v, 0, SwHeight);
                Animation ShowPart2 = new Animation(v => SW.Opacity = v, 0, 1);
                Animation ShowPart3 = new Animation(v => HistoryLayout.Opacity = v, 1, 0);
                Animation ShowPart4 = new Animation(v => HistoryLayout.HeightRequest = v, HistoryLayoutHeight, 0);

                animation.Add(0, 1, ShowPart1);
                animation.Add(0, 1, ShowPart2);
                animation.Add(0, 1, ShowPart3);
                animation.Add(0, 1, ShowPart4);
                // The same 250 ms length as the hide animation, but with a 4 ms step and CubicOut
                // easing.
                animation.Commit(this, "Show", 4, 250, Easing.CubicOut);
            }
        }
    }
}
