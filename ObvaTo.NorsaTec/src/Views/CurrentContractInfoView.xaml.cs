/*
 * Shows a page whose XAML bindings read from the contract view model handed in by the caller; its
 * back button removes the page from the navigation stack.
 */
using ObvaTo.NorsaTec.ViewModels;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentContractInfoView : ContentPage, IBaseViewModelPage
    {

        
        public CurrentContractInfoView(CurrentContractViewModel currentContract)
        {
            InitializeComponent();

            // The XAML bindings on this page read from this view model.
            BindingContext = currentContract;
        }


        private async void Back_Clicked(object sender, EventArgs e)
        {
            // Returns to the page below this one.
            await Navigation.PopAsync();
        }
    }
}
