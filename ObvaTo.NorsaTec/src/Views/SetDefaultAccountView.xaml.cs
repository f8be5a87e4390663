/*
 * Shows a page bound to a view model built from an info view model and a credit flag, and pops
 * itself off the navigation stack when closed through ICloseViewModelPage or by its back handler.
 */
using System;
using System.Threading.Tasks;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetDefaultAccountView : ContentPage, ICloseViewModelPage
    {
        public SetDefaultAccountViewModel ViewModel { get; private set; }
        public SetDefaultAccountView(InfoViewModel infoVM, bool credit)
        {
            InitializeComponent();
            // The page hands itself to its view model before becoming the binding context.
            ViewModel = new SetDefaultAccountViewModel(this, infoVM, credit);
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Does the same pop as the back handler.
        /// </summary>
        public async Task OnClose()
        {
            await Navigation.PopAsync();
        }
        async void Back_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

    }
}
