/*
 * Shows a page of new products whose bindings resolve against a view model built from the page
 * itself. Button taps and catalog item taps each push another page without animation, and tapped
 * catalog items choose their target page by catalog type.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.VelneLin.Services;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductsView : ContentPage
    {
        public NewProductsViewModel ViewModel { get; }
        public NewProductsView()
        {
            InitializeComponent();
            ViewModel = new NewProductsViewModel(this);
            // Set after the view model exists so that bindings resolve against it.
            BindingContext = ViewModel;
        }
        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void ChatClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NotifyView(), false);
        }
        private async void OpenDeposit_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProductsView(ViewModel.DepositsData), false);
        }
        private async void CatalogListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            ELCatalogViewModel elc = e.Item as ELCatalogViewModel;
            if (elc.CatalogType == CatalogsTypes.Operation)
            {
                // An Id of 0 falls back to the operation code held in the shared API state, parsed
                // as an integer, while any other Id, such as 15, is used as it is.
                int id_to = elc.Id == 0 ? int.Parse(BankClientService.ApiState.OperationCodeOfToExt) : elc.Id;
                // The alert is not awaited, so the operation page opens while the notice is still
                // shown.
                _ = DisplayAlert(null, "Рекомендуем перед проведением операции сверить реквизиты счета с реквизитами на Вашей квитанции.", "OK");
                await Navigation.PushAsync(new OperationView(id_to, 0, 0, elc.Caption, elc.Data.BigImage, elc.AdditionalInitData, ""), false);
            }
            else if (elc.CatalogType == CatalogsTypes.Folder)
            {
                await Navigation.PushAsync(new CatalogFolderView(elc.Id, elc.Caption, elc.Picture, null), false);
            }
            else
            {
                // Any type other than operation or folder opens the operation page with the item's
                // own Id and no extra init data.
                await Navigation.PushAsync(new OperationView(elc.Id, 0, 0, elc.Caption, elc.Data.BigImage, null, ""), false);
            }
            // Clear selection
            ((ListView)sender).SelectedItem = null;
        }
    }

}
