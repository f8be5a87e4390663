/*
 * Shows a confirmation page for blocking or unblocking a card, bound to a view model built from
 * the card and contract models passed in. Both the back button and OnClose pop this page from the
 * navigation stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardBlockUnblockConfirmView : ContentPage, ICloseViewModelPage
    {
        private CardBlockUnblockConfirmViewModel ViewModel { get; } 

        public CardBlockUnblockConfirmView(ELCardViewModel elCard, ELContractViewModel elContract, CardViewModel card)
        {
            InitializeComponent();

            // On iOS, lets the confirm button become first responder.
            ConfirmButton.On<iOS>().SetCanBecomeFirstResponder(true);

            // The page hands itself to the view model, which is created before BindingContext is
            // set.
            ViewModel = new CardBlockUnblockConfirmViewModel(this, elCard, elContract, card);
            BindingContext = ViewModel;
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public async Task OnClose()
        {
            await Navigation.PopAsync();
        }

        public void ReCreateVerifyCode()
        {
            ViewModel.ReCreateVerifyCode();
        }
    }
}
