/*
 * Shows a time contract's details by binding the page to the given view model, and returns to the
 * previous page when its back button is clicked.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeContractInfoView : ContentPage, IBaseViewModelPage
    {
        public TimeContractInfoView(TimeContractViewModel timeContract)
        {
            InitializeComponent();

            // The page's XAML bindings resolve against this view model.
            BindingContext = timeContract;
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
