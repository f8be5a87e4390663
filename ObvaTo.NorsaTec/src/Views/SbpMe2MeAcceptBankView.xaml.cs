/*
 * Builds a page whose view model receives the page itself, a bank id, a bank name and a draft
 * flag; the back handler pops the page from navigation.
 */
using System;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpMe2MeAcceptBankView : ContentPage {
        public SbpMe2MeAcceptBankViewModel ViewModel { get; }

        public SbpMe2MeAcceptBankView(string bankId, string bankName, bool isAfterAcceptedDraft = false) {
            InitializeComponent();
            // One instance serves both XAML bindings and code that reads ViewModel.
            BindingContext = ViewModel = new SbpMe2MeAcceptBankViewModel(this, bankId, bankName, isAfterAcceptedDraft);
        }

        /// <summary>
        /// async void suits an event handler.
        /// </summary>
        private async void Back_Clicked(object sender,EventArgs e) {
            await Navigation.PopAsync();
        }

    }
}
