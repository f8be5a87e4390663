/*
 * Shows one card statement operation and, when its id matches a bank-client operation, loads that
 * operation's data into the view model for the receipt, repeat and template actions. The
 * constructor binds the view model, then starts a lookup that sets IsDboOperation and fills
 * OperationData. The click handlers later read OperationData or fetch the operation again by the
 * same UniqueID.
 */
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ELCardStatementView : ContentPage, IBaseViewModelPage
    {
        ELCardStatementOperationViewModel ViewModel;

        public ELCardStatementView(ELCardStatementOperationViewModel viewModel)
        {
            InitializeComponent();
            this.BindingContext = viewModel;
            ViewModel = viewModel;
            // CheckDboOperation is async void, so the constructor returns before the lookup
            // completes, and OperationData is only filled once the awaited service call finishes.
            CheckDboOperation();
        }

        private async void CheckDboOperation()
        {
            // An empty id or the literal "0" means there is nothing to look up, so the service
            // call is skipped.
            if (string.IsNullOrEmpty(ViewModel.UniqueID) || ViewModel.UniqueID == "0")
            {
                ViewModel.IsDboOperation = false;
                return;
            }

            var od = await ObvaTo.VelneLin.Services.BankClientService.GetOperationAsync(0, ViewModel.UniqueID);
            // An OperationId of zero or less means no matching operation came back; IsDboOperation
            // becomes false and OperationData is not touched.
            if (od.OperationId > 0)
            {
                ViewModel.IsDboOperation = true;
                FillOperationData(od);
            }
            else
            {
                ViewModel.IsDboOperation = false;
            }
        }

        private void FillOperationData(ObvaTo.VelneLin.Data.OperationRequestData ord)
        {
            ViewModel.OperationData = new ObvaTo.VelneLin.Data.OperationData();
            ViewModel.OperationData.Id = ord.OperationId;
            ViewModel.OperationData.RequestState = ord.RequestState;
            ViewModel.OperationData.ContractAlias = ord.GetPropertyValue("contract");
            // A missing or unparseable flag string, such as "yes", falls back to false instead of
            // throwing.
            if (!bool.TryParse(ord.GetPropertyValue("IsRespondentActive"), out var val))
            {
                val = false;
            }
            ViewModel.OperationData.IsRespondentActive = val;
            if (!bool.TryParse(ord.GetPropertyValue("IsRespondentDirect"), out val))
            {
                val = false;
            }
            ViewModel.OperationData.IsRespondentDirect = val;

            // OperationData is replaced rather than changed through bound properties, so these
            // names are raised by hand for bindings to re-read their values.
            ViewModel.OnPropertyChanged("IsViReceipt");
            ViewModel.OnPropertyChanged("IsEnMenu");
            ViewModel.OnPropertyChanged("Alias");
        }

        // ------------ OnClick-------------
        async void Back_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void PrintCheck(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new OperationReceiptView(ViewModel.OperationData), false);
        }

        async void Repeat_Clicked(object sender, System.EventArgs e)
        {
            // The operation found by the card operation's id is repeated: a new payment prefilled from it.
            var od = await ObvaTo.VelneLin.Services.BankClientService.GetOperationAsync(0, ViewModel.UniqueID);
            await Navigation.PushAsync(new OperationView(0, 0, od.OperationId, string.Empty, od.BigImage, null), false);
        }

        async void SaveAsTemplate_Clicked(object sender, System.EventArgs e)
        {
            var od = ViewModel.OperationData;
            // Details come from a fresh service call, while od is the OperationData filled when
            // the page loaded.
            var ord = await ObvaTo.VelneLin.Services.BankClientService.GetOperationAsync(0, ViewModel.UniqueID);
            var vl = new System.Collections.Generic.List<ELKeyValueViewModel>();
            foreach (var pr in ord.Details)
            {
                vl.Add(new ELKeyValueViewModel(pr.Key, pr.Value));
            }
            await Navigation.PushAsync(new TemplateView(od, vl, ViewModel.Description), false);
        }
        void OpenInformation(object sender, System.EventArgs e)
        {
            ViewModel.IsMoreMode = true;
        }
    }
}
