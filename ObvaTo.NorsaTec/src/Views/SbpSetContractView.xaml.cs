/*
 * Page that creates its view model from a contract reference, alias and phone, binds to it, and
 * pops itself off the navigation stack on Back or OnClose.
 */
using System;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpSetContractView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
    {
        public SbpSetContractViewModel ViewModel
        {
            get;private set;
        }
        public SbpSetContractView(string contractRefId,string contractAlias,string phone)
        {
            InitializeComponent();
            // The view model gets this page, which implements both page interfaces.
            this.ViewModel = new SbpSetContractViewModel(this, contractRefId, contractAlias, phone);
            // Set only after the view model exists, so XAML bindings resolve against it.
            this.BindingContext = ViewModel;
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public async System.Threading.Tasks.Task OnClose()
        {
            await Navigation.PopAsync();
        }

    }
}
