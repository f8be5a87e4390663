/*
 * Shows one C2B binding on a Xamarin.Forms page. The constructor builds a view model from this
 * page, the source list and the chosen binding, binds the page to it, and then initializes it with
 * the binding's contract. The back button pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;
using System.Collections.Generic;
using static ObvaTo.VelneLin.Services.BankClientService;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpC2BBindingsDetailView : ContentPage
    {
        public SbpC2BBindingsDetailViewModel ViewModel { get; }

        public PickerExtSelectPage List { get; }

        public SbpC2BBindingsDetailView(
            PickerExtSelectPage list,
            ICollection<ELKeyValueViewModel> source,
            ELKeyValueViewModel binding)
        {
            InitializeComponent();

            List = list;
            ViewModel = new SbpC2BBindingsDetailViewModel(this, source, binding);

            BindingContext = ViewModel;

            // Throws if binding or its Data is null, or if Data is not C2BBindingData.
            var contract = ((C2BBindingData)binding.Data).Contract;
            ViewModel.Initialize(contract);
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
