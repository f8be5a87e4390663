/*
 * Hosts a password-change form: the constructor builds the view model from this page and the given
 * info view model, then binds to it. Alerts and the title reach the page through explicit
 * interface members. Both OnClose and the back button pop the page off the navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;
using System.Threading.Tasks;
using System;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
    {
        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
            => DisplayAlert(title, message, cancel);

        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
            => DisplayAlert(title, message, accept, cancel);

        string IBaseViewModelPage.Title { get => Title; set => Title = value; }

        public ChangePasswordViewModel ViewModel {get;private set;}

        public ChangePasswordView(InfoViewModel infoVM)
        {
            InitializeComponent();
            Title = "Смена пароля";

            // The view model gets this page so it can show alerts and close it through OnClose.
            ViewModel = new ChangePasswordViewModel(this,infoVM);
            BindingContext = ViewModel;
        }

        public async Task OnClose()
        {
            await Navigation.PopAsync();
        }

        private void Entry_Completed(object sender, EventArgs e)
        {
            // Enter moves focus forward from the current password to the new one, then to the
            // confirmation; completing the last entry does nothing.
            if(sender==ePassw)
                ePasswNew.EntryElement.Focus();
            else if(sender==ePasswNew)
                ePasswNew2.EntryElement.Focus();
        }            

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
