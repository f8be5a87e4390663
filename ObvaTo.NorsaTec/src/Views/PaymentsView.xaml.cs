/*
 * Code-behind for the payments screen. It creates PaymentsViewModel and turns taps into
 * navigation: catalog search, QR payment, the template list, a template, a catalog folder or an
 * operation form. The _initData given at construction goes to each catalog or operation page it
 * opens, so prefilled values such as the debit account carry through. Only the non-modal instance
 * subscribes to login, template refresh and logout messages, and each of them refreshes the model.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    /// <summary>
    /// Платежи и переводы: поиск в каталоге, оплата по QR-коду, шаблоны и разделы каталога.
    /// Вкладка главной страницы, или отдельная страница (isModal) с данными для формы операции,
    /// например счётом списания "contract"
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentsView : ContentPage
    {
        /// <summary>
        /// Can be null; it is passed on as is, except that the QR path copies it.
        /// </summary>
        private readonly Dictionary<string, string> _initData;

        public PaymentsViewModel ViewModel { get; private set; }

        public PaymentsView() : this(false, null)
        {
        }

        public PaymentsView(bool isModal, Dictionary<string, string> initData)
        {
            InitializeComponent();
            _initData = initData;
            ViewModel = new PaymentsViewModel(this, isModal);
            BindingContext = ViewModel;

            if (!isModal)
            {
                // The subscriptions are registered for this page; modal instances never subscribe,
                // so they do not refresh on these messages.
                MessagingCenter.Subscribe<Page>(this, "OnLogin", (sender) => ViewModel.Refresh());
                MessagingCenter.Subscribe<Page>(this, "OnRefreshTemplates", (sender) => ViewModel.Refresh());
                MessagingCenter.Subscribe<Page>(this, "OnLogout", (sender) => ViewModel.Refresh());
            }
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void ChatClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NotifyView(), false);
        }

        async void FindInCatalog_Tapped(object sender, EventArgs e)
        {
            // Opens CatalogFolderView with id -1 and an empty caption and picture; Catalog_Tapped
            // uses the same constructor with a real folder id.
            await Navigation.PushAsync(new CatalogFolderView(-1, string.Empty, string.Empty, _initData), false);
        }

        async void QrScan_Clicked(object sender, EventArgs e)
        {
            // The QR form's catalog id comes from ApiState as text; if it is missing or not an
            // integer, the button does nothing.
            if (!int.TryParse(BankClientService.ApiState.OperationCodeOfBarcode, out int catalogId))
                return;
            BarCodeResult scan;
            try
            {
                scan = await PlatformService.ScanAsync();
            }
            catch (Exception ex)
            {
                // A scanner failure is shown and stops the flow.
                await DisplayAlert(null, ex.Message, "OK");
                return;
            }
            // A cancelled or empty scan returns without opening anything.
            if (string.IsNullOrWhiteSpace(scan?.Text))
                return;
            // Прочитанный код уходит в поле "barcode" формы оплаты, сервер заполняет по нему реквизиты
            var initData = _initData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(_initData);
            // Written into the copy, so _initData itself never holds a barcode, and any "barcode"
            // already in it is replaced.
            initData["barcode"] = scan.Text;
            await Navigation.PushAsync(new OperationView(catalogId, 0, 0, "Оплата по QR-коду", string.Empty, initData), false);
        }

        async void Templates_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TemplatesView(), false);
        }

        async void Template_Clicked(object sender, EventArgs e)
        {
            // Runs only when the tapped element's BindingContext is a template item; any other
            // sender is ignored.
            if (!((sender as BindableObject)?.BindingContext is ELTemplatesViewModel item))
                return;
            if (!item.IsActive)
            {
                await DisplayAlert(null, "Шаблон платежа устарел!", "OK");
                return;
            }
            // Catalog id 0 together with the template id opens the operation form from the
            // template.
            await Navigation.PushAsync(new OperationView(0, item.Id, 0, item.Name, item.Template.BigImage, _initData), false);
        }

        async void Catalog_Tapped(object sender, EventArgs e)
        {
            if (!((sender as BindableObject)?.BindingContext is ELCatalogViewModel item))
                return;
            // A folder opens a nested folder view; every other catalog type opens the operation
            // form directly.
            if (item.CatalogType == CatalogsTypes.Folder)
                await Navigation.PushAsync(new CatalogFolderView(item.Id, item.Caption, item.Picture, _initData), false);
            else
                await Navigation.PushAsync(new OperationView(item.Id, 0, 0, item.Caption, item.Data.BigImage, _initData), false);
        }
    }
}
