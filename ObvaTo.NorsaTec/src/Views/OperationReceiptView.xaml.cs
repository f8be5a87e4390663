/*
 * Shows the receipt for one operation on a page that is its own binding source. The constructor
 * stores the operation and calls Refresh, which fetches the receipt text by the operation's Id
 * from BankClientService into Text. Save_Clicked sends that text and the Id to a service call and
 * passes the resulting file to FileDownloadAndShare as Receipt.pdf. Both async paths set
 * IsVisibleIndicator before the service calls and clear it in finally. A failure is shown as an
 * alert only while the session still has authorization.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationReceiptView : ContentPage, IBaseViewModelPage
    {
        private OperationData _operation;
        private string _text;
        private bool _isVisibleIndicator;        
        //-----------------------------------------------------------------------------------
        public OperationReceiptView(OperationData operation)
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML read Text and IsVisibleIndicator directly
            // from these properties.
            BindingContext = this;

            _operation = operation;
            IsVisibleIndicator = false;

            // Refresh is async void, so the constructor returns before the receipt arrives; Text
            // fills in later and notifies the bound view.
            Refresh();
        }
        //-----------------------------------------------------------------------------------
        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        //-----------------------------------------------------------------------------------
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Change notification is raised only when the value actually differs, so assigning
                // the same text twice does not refresh the bindings.
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }
        }
        //-----------------------------------------------------------------------------------
        public bool IsVisibleIndicator
        {
            get
            {
                return _isVisibleIndicator;
            }
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged("IsVisibleIndicator");
                }
            }
        }
        //-----------------------------------------------------------------------------------
        public async void Refresh()
        {
            try
            {
                // An Id of zero or below leaves Text null, which also makes Save_Clicked return
                // early.
                if (_operation.Id <= 0)
                {
                    return;
                }
                // Если потеряли сессию, вернемся на страницу авторизации
                if (!BankClientService.HasInternetConnection)
                {
                    // OnLogout does not end this method; the fetch below still runs, and any
                    // exception falls to the catch.
                    BankClientService.OnLogout();
                }

                IsVisibleIndicator = true;

                Text = await BankClientService.GetOperationReceipt(_operation.Id);

            }
            catch (Exception ex)
            {
                // After a logout the session lacks authorization, so the resulting error is
                // swallowed instead of shown over the login flow.
                if (BankClientService.Session.HasAuth)
                {
                    await DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
        //-----------------------------------------------------------------------------------
        async void Save_Clicked(object sender, EventArgs e)
        {
            // This blocks saving when no receipt was loaded, such as after a failed fetch or a
            // non-positive Id.
            if (string.IsNullOrWhiteSpace(Text))
            {
                return;
            }
            try
            {
                // Если потеряли сессию, вернемся на страницу авторизации
                if (!BankClientService.HasInternetConnection)
                {
                    BankClientService.OnLogout();
                }

                IsVisibleIndicator = true;                

                var file = await BankClientService.GetPdfFromHtmlAsync(Text, _operation.Id.ToString());

                await BankClientService.FileDownloadAndShare(file, "Receipt.pdf", "Квитанция");

            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
        //-----------------------------------------------------------------------------------
    }
}
