/*
 * A Xamarin.Forms page for one contract: the constructor builds its view model from the page and
 * contract and binds it, sharing goes to the view model, and back pops this page.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountDetailView : ContentPage, IBaseViewModelPage
    {
        public AccountDetailViewModel ViewModel;

        private ContractData _contract;

        public AccountDetailView(ContractData contract)
        {
            InitializeComponent();

            _contract = contract;

            ViewModel = new AccountDetailViewModel(this, contract);
            // Set after the view model exists, so XAML bindings resolve against it.
            BindingContext = ViewModel;
        }

        private void ShareClick(object sender, System.EventArgs e)
        {
            ViewModel.ShareAccountDetail();
        }

        /// <summary>
        /// Event handlers must return void, so the pop is awaited inside async void.
        /// </summary>
        private async void Back_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
