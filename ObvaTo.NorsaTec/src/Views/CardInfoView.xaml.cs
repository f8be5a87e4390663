/*
 * Displays a card's details by binding the page's XAML to the given CardViewModel, and returns to
 * the previous page when the back control is clicked.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardInfoView : ContentPage, IBaseViewModelPage
    {
        public CardInfoView(CardViewModel card)
        {
            InitializeComponent();
            BindingContext = card;
        }
        /// <summary>
        /// Removes this page from the navigation stack.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e) => await Navigation.PopAsync();
    }
}
