/*
 * Runs a chat page that creates its view model, binds to it, and hands page events and button
 * clicks to it. Message subscriptions for connection changes and logout are registered once at
 * construction. The view model connects every time the page appears. It disconnects on the back
 * button, and again when the page loses its parent, which is also when the subscriptions are
 * removed.
 */
using System;
using Xamarin.Forms;
using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    public partial class ChatView : ContentPage
    {
        public ChatViewModel ViewModel { get; }
        public ChatView()
        {
            InitializeComponent();
            ViewModel = new ChatViewModel(this);
            BindingContext = ViewModel;

            Subscribe();
        }

        void Subscribe()
        {
            // Any connection-change message triggers a reconnect, whichever page sent it.
            MessagingCenter.Subscribe<Page>(this, "OnInternetConnectionChanged", async (sender) => await ViewModel.Connect());
            MessagingCenter.Subscribe<Page>(this, "OnLogout", (sender) => ViewModel.OnLogout());
        }

        protected override async void OnParentSet()
        {
            base.OnParentSet();

            // A null parent means the page has been removed, so subscriptions are dropped here to
            // stop messages reaching this page.
            if (Parent == null)
            {
                MessagingCenter.Unsubscribe<Page>(this, "OnInternetConnectionChanged");
                MessagingCenter.Unsubscribe<Page>(this, "OnRefresh");
                MessagingCenter.Unsubscribe<Page>(this, "OnLogout");        
                await ViewModel.Disconnect();
            }
        }

        async void SendMessage_Clicked(object sender, EventArgs e)
        {
            await ViewModel.SendMessage();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await ViewModel.Connect();
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            // The view model disconnects before the page is popped, so the pop waits for the
            // disconnect to finish.
            await ViewModel.Disconnect();
            await Navigation.PopAsync();
        }

        async void SendFile(object sender, EventArgs e)
        {
        }
    }
}
