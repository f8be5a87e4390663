/*
 * Shows a card contract's details on a XAML page bound to the given view model, and returns to the
 * previous page when Back is clicked.
 */
using System;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardContractInfoView : ContentPage, IBaseViewModelPage
    {
        public CardContractInfoView(CardContractViewModel cardContract)
        {
            InitializeComponent();

            // XAML bindings on this page read from the card contract view model passed in.
            BindingContext = cardContract;
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack it was pushed onto.
            await Navigation.PopAsync();
        }
    }
}
