/*
 * Hosts the token registration screen, binding it to a view model built from the page and the
 * given intent. Back actions first await the view model's decline, then pop the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SBPayTokenRegistrationView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
    {
        public TaskCompletionSource<string> TaskView;
        public SBPayTokenRegistrationViewModel ViewModel { get; }

        public SBPayTokenRegistrationView(string intent)
        {
            InitializeComponent();

            // Created before the view model, so it already exists when the view model receives
            // this page.
            TaskView = new TaskCompletionSource<string>();

            BindingContext = ViewModel = new SBPayTokenRegistrationViewModel(this, intent);
        }

        public async Task OnClose()
        {
            await Navigation.PopAsync();
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await ViewModel.Decline();

            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // The arguments are passed as null because the handler ignores them. Returning true
            // cancels the default back navigation, so the page pops only after Decline finishes.
            Back_Clicked(null, null);
            return true;
        }

    }
}
