/*
 * Shows a page built from server command data and lets a caller await its outcome, completing
 * Waiting with the view model's Response when the page closes.
 */
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.VelneLin.Data;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpMe2MeAcceptDraftView : ContentPage
    {
        public SbpMe2MeAcceptDraftViewModel ViewModel { get; }
        public TaskCompletionSource<string> Waiting { get; }
        public SbpMe2MeAcceptDraftView(ServerCommandData sc)
        {
            InitializeComponent();

            Waiting = new TaskCompletionSource<string>();
            BindingContext = ViewModel = new SbpMe2MeAcceptDraftViewModel(this, sc);
        }

        public async Task OnClose()
        {
            await Navigation.PopAsync();
            // TrySetResult ignores a second completion, so closing twice does not throw.
            Waiting.TrySetResult(ViewModel.Response);
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await OnClose();
        }


        protected override bool OnBackButtonPressed()
        {
            Waiting.TrySetResult(ViewModel.Response);
            // Returning false lets the platform pop the page itself.
            return false;
        }

    }
}
