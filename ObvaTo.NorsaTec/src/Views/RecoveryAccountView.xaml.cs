/*
 * Account-recovery page that builds its controls, creates a RecoveryAccountViewModel from itself
 * and the given LoginViewModel, and binds it. The page hands itself to the view model through
 * interfaces, so code holding it can show alerts, set the title and close it; OnClose pops the
 * navigation stack. The menu button opens AboutView; the back button closes the page.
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
    public partial class RecoveryAccountView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
    {
        /// <summary>
        /// Explicit interface members forward to ContentPage, so callers holding only the interface
        /// can show alerts.
        /// </summary>
        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }

        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }

        string IBaseViewModelPage.Title { get => base.Title; set => base.Title = value; }

        public RecoveryAccountViewModel ViewModel { get; private set; }

        public RecoveryAccountView(LoginViewModel loginViewModel)
        {
            InitializeComponent();

            ReestablishButton.On<iOS>().SetCanBecomeFirstResponder(true);  // иначе зумит

            // заголовок (title) не получается задать через xaml из resx, хз почему
            Title = "Восстановление доступа";

            // Created after InitializeComponent and then set as BindingContext, so the XAML
            // bindings resolve against this instance.
            ViewModel = new RecoveryAccountViewModel(this, loginViewModel);
            BindingContext = ViewModel;
        }

        public async Task OnClose()
        {
            await Navigation.PopAsync();
        }

        // кнопка справа
        private async void Menu_Clicked(object sender, EventArgs e)
        {
            string action = await DisplayActionSheet("Меню", null, "Отмена", new string[] {
                "О приложении"
            });

            // Cancelling or dismissing the sheet returns a different value, so nothing happens.
            if (action == "О приложении")
            {
                await this.Navigation.PushAsync(new AboutView(), false);
            }
        }
        // кнопка назад
        private async void Back_Clicked(object sender, EventArgs e)
        {
            await OnClose();
        }

        /// <summary>
        /// Forwards to the view model, which is set in the constructor.
        /// </summary>
        public void ReCreateVerifyCode()
        {
            ViewModel.ReCreateVerifyCode();
        }
    }
}
