/*
 * Code-behind page that builds its view model from the info view model and the two earlier flags,
 * binds to it, and hands back navigation and code regeneration on.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpSetEnableView : ContentPage
    {
        public SbpSetEnableViewModel ViewModel { get; }

        public SbpSetEnableView(InfoViewModel infoVM, bool bOldSbpEnableIn, bool bOldSbpEnableOut)
        {
            InitializeComponent();
           
            // On iOS the button may become first responder, taking focus when tapped.
            EnterButton.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetCanBecomeFirstResponder(true);
           
            // One instance serves as binding context and ViewModel; the page passes itself in.
            BindingContext = ViewModel = new SbpSetEnableViewModel(this, infoVM, bOldSbpEnableIn, bOldSbpEnableOut);
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack.
            await Navigation.PopAsync();
        }

        private async void ReCreateVerifyCode()
        {
            // The view model does the regeneration.
            await ViewModel.ReCreateVerifyCode();
        }


    }
}
