/*
 * A payment confirmation page that is stacked above an existing operation page and reuses that
 * page's view model through its own view model. After confirmation, it asks other pages to
 * refresh, may show a state page, and removes itself and the operation page from the navigation
 * stack.
 */
using System;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationConfirmView : ContentPage, IOperationViewModelPage
    {
        public OperationView OperationMainView { get; private set; }
        public OperationConfirmViewModel ViewModel { get; private set; }

        public OperationConfirmView(OperationView operationMainView)
        {
            InitializeComponent();

            ConfirmButton.On<iOS>().SetCanBecomeFirstResponder(true);
            OperationMainView = operationMainView;
            // The new view model gets this page and the operation page's view model, so the
            // operation page's ViewModel must already be set.
            ViewModel = new OperationConfirmViewModel(this, OperationMainView.ViewModel);

            Title = "Подтверждение платежа";
            BindingContext = ViewModel;
        }

        public async System.Threading.Tasks.Task OnNext()
        {
            // These messages are sent before navigation, using Page as the sender type that
            // subscribers must match.
            MessagingCenter.Send<Xamarin.Forms.Page>(this, "OnRefreshOperations");
            MessagingCenter.Send<Xamarin.Forms.Page>(this, "OnRefreshContracts");

            if (ViewModel.CurrentOperationData != null)
            {
                // The push comes before the two removals, so the stack ends on the state page, not
                // back on the operation page.
                await Navigation.PushAsync(new OperationStateView(ViewModel.CurrentOperationData, true), false);
            }
            
            Navigation.RemovePage(OperationMainView);
            Navigation.RemovePage(this);
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public async System.Threading.Tasks.Task OnClose()
        {
            await Navigation.PopAsync();
        }

        public async System.Threading.Tasks.Task OnCheckSbpAgree()
        {
            // This is forwarded to the operation page.
            await OperationMainView.OnCheckSbpAgree();
        }

        public void ReCreateVerifyCode()
        {
            ViewModel.ReCreateVerifyCode();
        }
    }
}
