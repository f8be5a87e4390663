/*
 * Shows a credit contract's schedule page, passing the page itself to a new
 * CreditScheduleViewModel so the view model can raise alerts and set the title through
 * IBaseViewModelPage. Tapping a row opens that row's detail page.
 */
using System;
using System.Threading.Tasks;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.VelneLin.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditScheduleView : ContentPage, IBaseViewModelPage
    {
        public CreditScheduleViewModel ViewModel { get; private set; }
        public CreditScheduleView(ContractData contract)
        {
            InitializeComponent();
            ViewModel = new CreditScheduleViewModel(this, contract);
            BindingContext = ViewModel;
        }
        private void ScheduleElement_Tapped(object sender, EventArgs e)
        {
            // The item must be read before the selection is cleared below, or it would come back
            // null.
            var item = (sender as ListView).SelectedItem as ELCreditOperationScheduleViewModel;
            (sender as ListView).SelectedItem = null;
            // The detail page is pushed without animation.
            Navigation.PushAsync(new CreditScheduleDetailView(item), false);            
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        Task IBaseViewModelPage.DisplayAlert(String title, String message, String cancel)
        {
            return DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// The result is true when the accept button is chosen.
        /// </summary>
        Task<Boolean> IBaseViewModelPage.DisplayAlert(String title, String message, String accept, String cancel)
        {
            return DisplayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// Maps the interface title onto the page's own Title.
        /// </summary>
        string IBaseViewModelPage.Title
        {
            get => base.Title;
            set => base.Title = value;
        }
    }
}
