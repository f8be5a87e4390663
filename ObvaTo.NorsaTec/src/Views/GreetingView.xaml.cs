/*
 * Shows a greeting page whose picture fades in while a one-shot three-second timer runs, after
 * which the page pops itself off the navigation stack; an "OnLogin" message from any Page
 * refreshes the Greeting binding.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GreetingView : ContentPage
	{
		public GreetingViewModel ViewModel
		{
			get;
		}

		public GreetingView()
		{
			this.InitializeComponent();

			ViewModel = new GreetingViewModel();
			this.BindingContext = ViewModel;

            MessagingCenter.Subscribe<Xamarin.Forms.Page>(this, "OnLogin", sender => {
                ViewModel.OnPropertyChanged("Greeting");
            });
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

			GreetingPicture.FadeTo(1, 3000);

			var closeTimer = new System.Timers.Timer(3000); // 3 seconds
			closeTimer.Elapsed += CloseTimer_Elapsed;
			// Fires once, so the page is popped only once.
			closeTimer.AutoReset = false;
			closeTimer.Start();
		}

		private void CloseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Elapsed runs off the UI thread, so navigation is marshalled to the main thread.
			Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
		}
	}
}
