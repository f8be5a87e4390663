/*
 * Hosts the default-bank selection screen for a phone number and passes itself to its view model,
 * so the view model can close the page or ask it to check the incoming fast-payment permission.
 * Both closing and the back button pop this page off the navigation stack.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SbpSetDefaultBankView: ContentPage, ICloseViewModelPage
	{
		public SbpSetDefaultBankViewModel ViewModel { get; private set; }

		private async void Back_Clicked(object sender, EventArgs e)
		{
			await this.Navigation.PopAsync();
		}

		public SbpSetDefaultBankView(string phone)
		{
			InitializeComponent();
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.VisualElement.SetCanBecomeFirstResponder(this.ContinueButton.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
			// The view model is created before BindingContext is set so that bindings resolve
			// against it.
			this.ViewModel = new SbpSetDefaultBankViewModel(this, phone);
			this.BindingContext = this.ViewModel;
		}

		public async System.Threading.Tasks.Task OnClose()
		{
			await this.Navigation.PopAsync();
		}

		public async System.Threading.Tasks.Task<bool> OnCheckSbpAgree()
		{
			var personInfo = await ObvaTo.VelneLin.Services.BankClientService.GetPersonInfoAsync();
            // If incoming transfers are already enabled, the check passes without prompting.
            if (personInfo.EnableSbpIn)
            {
                return true;
            }

			var res = await this.DisplayAlert(null, "Необходимо установить разрешение на входящие переводы по системе быстрых платежей.\nНастроить сейчас?", "Да", "Нет");
			if (res)
            {
				// Opens the permission setup screen, without animation, with the current incoming
				// and outgoing flags. Once the prompt has been shown, the method returns false
				// whether or not the user agreed.
				await this.Navigation.PushAsync(new SbpSetEnableView(null, personInfo.EnableSbpIn, personInfo.EnableSbpOut), false);
			}

			return false;
		}
	}
}
