/*
 * Shows a deposit contract by binding this page to the given view model, and pops back to the
 * previous page when Back is clicked.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepositContractInfoView : ContentPage, IBaseViewModelPage
    {
        public DepositContractInfoView(DepositContractViewModel depositContract)
        {
            InitializeComponent();

            // XAML bindings on this page read their values from this view model.
            BindingContext = depositContract;
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
