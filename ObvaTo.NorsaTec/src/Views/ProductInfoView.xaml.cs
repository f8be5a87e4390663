/*
 * Code-behind for a page showing one product: it binds the passed view model, goes back on
 * request, and opens the deposit-opening operation page when the product has an operation id.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductInfoView : ContentPage, IBaseViewModelPage
    {
        public ProductViewModel ViewModel;
        public ProductInfoView(ProductViewModel product)
        {
            InitializeComponent();

            this.ViewModel = product;
            this.BindingContext = ViewModel;
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void ProductOpen_Clicked(object sender, EventArgs e)
        {
            // OperId is nullable, and reading .Value below would throw when it is null, so the
            // user gets an alert and stays on this page.
            if (ViewModel.CurrentDeposit.OperId == null)
            {
                await DisplayAlert(null, "Операция временно не доступна", "OK");
                return;
            }
            // The false argument pushes the page without animation.
            await Navigation.PushAsync(new OperationView(ViewModel.CurrentDeposit.OperId.Value, 0, 0, "Заявка на открытие вклада", string.Empty, ViewModel.InitData, ""), false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.iOS)
            {
                var st = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
                // Only the bottom inset is zeroed, so the content reaches the bottom edge while
                // the top and sides keep the safe-area padding.
                st.Bottom = 0;
                Padding = st;
            }
        }
    }
}
