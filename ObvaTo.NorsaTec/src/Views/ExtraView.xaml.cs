/*
 * Shows a page that creates its own view model, uses it as the binding context and refreshes it
 * when other pages broadcast messages. Button taps switch the root tab, push pages without
 * animation, or open an external link or the phone dialer.
 */
using ObvaTo.NorsaTec.ViewModels;

using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtraView : ContentPage
    {
        public ExtraViewModel ViewModel { get; private set; }

        public ExtraView()
        {
            InitializeComponent();

            ViewModel = new ExtraViewModel();

            // Binding is set only after the view model exists, so bindings resolve against it from
            // the start.
            BindingContext = ViewModel;

            Subscribe();
        }

        private void Subscribe()
        {
            // Any Page sender triggers this; the "OnLogin" message awaits a full Refresh.
            MessagingCenter.Subscribe<Page>(this, "OnLogin", async (sender) =>
            {
                await ViewModel.Refresh();
            });

            MessagingCenter.Subscribe<Page>(this, "OnRefreshAvatar", (sender) =>
            {
                ViewModel.RefreshVoid();
            });
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            // This only acts when the stack's root is a MainView, and then it selects that page's
            // first tab.
            if (Navigation.NavigationStack[0] is MainView mainView)
            {
                mainView.CurrentPage = mainView.Children[0];
            }
        }

        private async void Profile_Clicked(object sender, EventArgs e)
        {
            // Passing false pushes the page without animation.
            await Navigation.PushAsync(new InfoView(), false);
        }

        private async void atmsAndOffices_Clicked(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri("https://bank.example/about/branches/"));
        }

        private void ConnectionWithBank_Clicked(object sender, EventArgs e)
        {
            PhoneDialer.Open("88000000000");
        }

        private async void Chat_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChatView(), false);
        }

        private async void About_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutView(), false);
        }
    }
}
