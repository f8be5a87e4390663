/*
 * Hosts the card PIN entry screen: the page builds a CardPinCodeViewModel from the given card,
 * handing it the page itself, and binds to it. Both the back button and OnClose pop this page off
 * the navigation stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardPinCodeView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
	{
		CardPinCodeViewModel ViewModel { get; }

		public CardPinCodeView (ELCardViewModel elCard)
		{
			InitializeComponent();

            // On iOS, lets the confirm button take first-responder status.
            this.ConfirmButton.On<iOS>().SetCanBecomeFirstResponder(true);

            // Passes this page to the view model, which receives its ICloseViewModelPage and
            // IBaseViewModelPage members.
            ViewModel = new CardPinCodeViewModel(this, elCard);

            this.BindingContext = ViewModel;
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Implements ICloseViewModelPage by popping the page, the same as pressing back.
        /// </summary>
        public async System.Threading.Tasks.Task OnClose()
        {
            await Navigation.PopAsync();
        }
    }
}
