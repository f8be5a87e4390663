/*
 * Shows one notification on a page bound to a NotifyDetailViewModel, which is built from this
 * page, the parent NotifyViewModel and the notification. Both OnClose and the back button pop this
 * page off the navigation stack.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotifyDetailView : ContentPage, ICloseViewModelPage
	{
        public NotifyDetailViewModel ViewModel { get; private set; }

		public NotifyDetailView (NotifyViewModel VM, ELNotifyViewModel notify)
		{
			InitializeComponent ();
            Title = "Уведомление";

            // Passing this gives the view model the page as its ICloseViewModelPage.
            ViewModel = new NotifyDetailViewModel(this, VM, notify);
            BindingContext = ViewModel;
		}

        public async Task OnClose()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Same pop as OnClose.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

    }
}
