/*
 * Main tabbed page that routes the user by session state: when it appears it either opens the
 * login view or starts server command work. It also turns authorization errors and connectivity
 * changes into MessagingCenter messages sent from this page.
 */
using ObvaTo.VelneLin.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : TabbedPage
    {
        public MainView()
        {
            // The bank client service calls this handler on authorization errors; it is set before
            // the page builds its content.
            BankClientService.AutorizationError = OnAutorizationError;
            InitializeComponent();
            this.BindingContext = this;
            Connectivity.ConnectivityChanged += OnInternetConnectionChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                // Without a session the login view is shown instead of starting server commands,
                // and the API check runs in either case.
                if (!BankClientService.Session.HasAuth)
                    LoginView.StartLoginView(this.Navigation);
                else
                    BankClientService.StartWorkServerCommands();
                App.CheckApiAndSendClientDeviceInfo();
            });
        }

        private void OnAutorizationError()
        {
            OnAutorizationErrorAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Every path returns true, so the system never handles Back itself. The first tab
            // defers to the app's handler, and other tabs switch to the first tab.
            if (this.CurrentPage == this.Children[0])
            {
                if (App.Current is App app && app.OnBackLoginPressed != null)
                    app.OnBackLoginPressed();
                else
                    return true;
            }
            else
            {
                this.CurrentPage = this.Children[0];
            }
            return true;
        }

        private async void OnAutorizationErrorAsync()
        {
            // Subscribers get "OnLogout" before the login view is opened.
            MessagingCenter.Send((Page)this, "OnLogout");
            await LoginView.StartLoginViewAsync(this.Navigation);
        }

        private void OnInternetConnectionChanged(object sender, ConnectivityChangedEventArgs e)
        {
            MessagingCenter.Send((Page)this, "OnInternetConnectionChanged");
        }
    }
}
