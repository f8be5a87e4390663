/*
 * Login page that builds its LoginViewModel around itself, binds it, and alerts when the bank
 * client service reports an API failure or no internet. When it appears as the root page, it slips
 * MainView and GreetingView beneath itself. Menu, back-button and entry handlers switch login
 * modes or move focus through the view model's flags and commands. The static StartLoginViewAsync
 * places a LoginView on a navigation stack, using a lock-guarded flag so overlapping calls return
 * early.
 */
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ObvaTo.VelneLin.Services;
using System.Threading.Tasks;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
    {
        public LoginView()
        {
            InitializeComponent();

            ConfirmButton.On<iOS>().SetCanBecomeFirstResponder(true);

            // The view model receives this page, so the page must exist before the view model is
            // bound.
            ViewModel = new LoginViewModel(this);
            BindingContext = ViewModel;

            if (BankClientService.ApiStateFailed || !BankClientService.HasInternetConnection)
            {
                ShowInternetConnectionMessage();
            }
        }
        public LoginViewModel ViewModel { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Example: with the stack [LoginView], this inserts GreetingView and then MainView
            // below it, giving [MainView, GreetingView, LoginView], so popping the login page
            // lands on GreetingView.
            if (Navigation.NavigationStack[0] is LoginView)
            {
                var gv = new GreetingView();
                Navigation.InsertPageBefore(gv, this);
                Navigation.InsertPageBefore(new MainView(), gv);
            }

            App.CheckApiAndSendClientDeviceInfo();
        }

        private async void Menu_Clicked(object sender, System.EventArgs e)
        {
            // While the busy indicator is shown the menu is ignored, so the mode cannot change
            // during a request.
            if (ViewModel.IsVisibleIndicator)
            {
                return;
            }
            string action;
            // PIN mode offers a switch to login, and login mode offers PIN only when IsViSwitch is
            // set; otherwise only the about page and cancel are listed.
            if (ViewModel.IsViAuthPin)
            {
                action = await DisplayActionSheet(null, null, "Отмена", "О приложении", "Вход по логину");
            }
            else
            {
                if (ViewModel.IsViAuthLogin && ViewModel.IsViSwitch)
                {
                    action = await DisplayActionSheet(null, null, "Отмена", "О приложении", "Вход по ПИН");
                }
                else
                {
                    action = await DisplayActionSheet(null, null, "Отмена", "О приложении");
                }
            }

            // Cancel or dismissing the sheet yields a value that matches no case, so nothing
            // happens.
            switch (action)
            {
                case "Вход по логину":
                    ViewModel.SetModeCommand.Execute("L");
                    break;
                case "Вход по ПИН":
                    ViewModel.SetModeCommand.Execute("P");
                    break;
                case "О приложении":
                    await Navigation.PushAsync(new AboutView(), false);
                    break;
            }
            return;
        }

        private void Recovery_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new RecoveryAccountView(ViewModel), false);
        }

        public async Task OnClose()
        {
            // The OnLogin message is sent before the page is popped, so subscribers run while this
            // page is still on the stack.
            MessagingCenter.Send<Xamarin.Forms.Page>(this, "OnLogin");

            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // In one-time-password or DFA mode, back returns to login mode instead of leaving the
            // page. Every path returns true, so the platform never handles back itself.
            if (ViewModel.IsViAuthOneTimePassword || ViewModel.IsViDFA)
            {
                ViewModel.BackToLoginModeCommand.Execute(null);
                return true;
            }

            var app = Xamarin.Forms.Application.Current as App;
            if (app?.OnBackLoginPressed == null)
                return true;
            app.OnBackLoginPressed();

            return true;
        }

        private void Entry_Completed(object sender, System.EventArgs e)
        {
            // Pressing return moves focus to the next entry. In registration mode any completed
            // entry jumps to ePan.
            if (ViewModel.IsViAuthLogin)
            {
                if (ViewModel.IsRegistration)
                {
                    ePan.Focus();
                    return;
                }
                if (sender == eLogin)
                {
                    ePassw.Focus();
                    return;
                }
            }
            else if (ViewModel.IsViAuthOneTimePassword)
            {
                if (sender == eLoginOP)
                {
                    ePasswOP.EntryElement.Focus();
                    return;
                }
                if (sender == ePasswOP)
                {
                    ePasswOP2.EntryElement.Focus();
                    return;
                }
                if (sender == ePasswOP2)
                {
                    ePasswOP3.EntryElement.Focus();
                    return;
                }
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper for callers that cannot await.
        /// </summary>
        public static async void StartLoginView(INavigation nav)
        {
            await StartLoginViewAsync(nav);
        }

        public static async Task StartLoginViewAsync(INavigation nav)
        {
            // The flag makes a second call return at once while one is still placing the page.
            lock (_lockerStartInit)
            {
                if (_isStartInit)
                {
                    return;
                }
                _isStartInit = true;
            }

            // With at most one page, LoginView is pushed on top. If the page after the root is
            // already a LoginView or GreetingView, nothing is done.
            if (nav.NavigationStack.Count <= 1)
            {
                await nav.PushAsync(new LoginView(), false);
            }
            else if (!(nav.NavigationStack[1] is LoginView) && !(nav.NavigationStack[1] is GreetingView))
            {
                // Inserting before the root makes LoginView the new root, and PopToRootAsync then
                // removes every other page, so its OnAppearing rebuilds the stack beneath it.
                nav.InsertPageBefore(new LoginView(), nav.NavigationStack[0]);
                await nav.PopToRootAsync(false);
            }

            // The flag is cleared only after navigation has been awaited, so later calls can run
            // again.
            lock (_lockerStartInit)
            {
                _isStartInit = false;
            }
        }
        private void ConnectionWithBank_Clicked(object sender, System.EventArgs e)
        {
            Xamarin.Essentials.PhoneDialer.Open("88000000000");
        }
        public async void ShowInternetConnectionMessage()
        {
            await DisplayAlert(null, "Нет подключения", "OK");
        }

        public async void ShowHelpAlert(object sender, System.EventArgs args)
        {
            await DisplayAlert(null, "Для граждан РФ - паспорт РФ, для иностранных граждан - документ, удостоверяющий личность.", "OK");
        }

        public void ReCreateVerifyCode()
        {
            ViewModel.ReCreateVerifyCode();
        }
    }
}
