/*
 * Shows the given credit contract through the page's XAML bindings and goes back to the previous
 * page when the back button is clicked.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditContractInfoView : ContentPage, IBaseViewModelPage {
        public CreditContractInfoView (CreditContractViewModel creditContract) {
            InitializeComponent ();

            BindingContext = creditContract;
        }

        private async void Back_Clicked (object sender, EventArgs e) {
            // Removes this page from the navigation stack it was pushed onto.
            await Navigation.PopAsync ();
        }
    }
}
