/*
 * Shows an account statement entry and, when the entry has a reference that the bank client
 * service recognizes as an operation, loads that operation's details into the view model. The
 * constructor starts the lookup without waiting for it, so the page can appear before the view
 * model is filled. The button handlers re-fetch the operation by the same reference. They then
 * open the receipt, repeat or template pages.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ELAccountStatementView : ContentPage, IBaseViewModelPage
	{
		ELAccountStatementOperationViewModel ViewModel;

		public ELAccountStatementView (ELAccountStatementOperationViewModel viewModel)
		{
			InitializeComponent ();
            BindingContext = viewModel;
            ViewModel = viewModel;
            // Because CheckDboOperation is async void, the constructor returns before the lookup
            // finishes, and any exception it throws is not seen here.
            CheckDboOperation();
		}

		async void Back_Clicked (object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

        private async void CheckDboOperation()
        {
            // An empty reference or "0" means there is no operation to look up, so no service call
            // is made.
            if (string.IsNullOrEmpty(ViewModel.Reference) || ViewModel.Reference == "0")
            {
                ViewModel.IsDboOperation = false;
                return;
            }

            OperationRequestData ord = await BankClientService.GetOperationAsync(0, ViewModel.Reference);
            // The operation counts as found if it has a positive id or at least one detail, even
            // when the id is zero.
            if (ord.OperationId > 0 || ord.Details.Count > 0)
            {
                ViewModel.IsDboOperation = true;
                FillOperationData(ord);
            }
            else
            {
                ViewModel.IsDboOperation = false;
            }
        }

        private void FillOperationData(OperationRequestData ord)
        {
            ViewModel.Operation = new OperationData();
            ViewModel.Operation.Id = ord.OperationId;
            ViewModel.Operation.RequestState = ord.RequestState;
            ViewModel.Operation.ContractAlias = ord.GetPropertyValue(@"contract");
            // A missing or unparsable flag value is treated as false.
            if (!bool.TryParse(ord.GetPropertyValue(@"IsRespondentActive"), out bool b))
            {
                b = false;
            }
            ViewModel.Operation.IsRespondentActive = b;
            if (!bool.TryParse(ord.GetPropertyValue(@"IsRespondentDirect"), out bool c))
            {
                c = false;
            }
            ViewModel.Operation.IsRespondentDirect = c;
            ViewModel.Caption = ord.Caption;
            ViewModel.BigImage = ord.BigImage;

            ViewModel.Details = new ObservableCollection<ELKeyValueViewModel>();
            foreach (var det in ord.Details)
            {
                string key = det.Key.ToLower();
                string val = det.Value;
                // Values of three characters or fewer are kept as they are, so the three-character
                // suffix cut below always leaves some text before it.
                if (val.Length > 3)
                {
                    if (key.StartsWith(@"сумма") || key.StartsWith(@"комиссия"))
                    {
                        string chr = val.Substring(val.Length - 3, 3);
                        // For example, a value "150 XYZ" has the code "XYZ" replaced by the symbol
                        // for that code. Replace swaps every occurrence of the code in the value,
                        // not only the one at the end.
                        val = val.Replace(chr, ContractData.CurrencyCharCodeToSymbol(chr));
                    }
                }
                ViewModel.Details.Add(new ELKeyValueViewModel(det.Key, val));
            }

            // The properties are assigned directly, so change notifications are raised here to
            // refresh the bindings.
            ViewModel.OnPropertyChanged(@"Details");
            ViewModel.OnPropertyChanged(@"IsViReceipt");
            ViewModel.OnPropertyChanged(@"IsEnMenu");
            ViewModel.OnPropertyChanged(@"Alias");
            ViewModel.OnPropertyChanged(@"Caption");
            ViewModel.OnPropertyChanged(@"BigImage");
        }

        private async void PrintCheck(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OperationReceiptView(ViewModel.Operation), false);
        }

        private async void Repeat_Clicked(object sender, EventArgs e)
        {
            OperationRequestData ord = await BankClientService.GetOperationAsync(0, ViewModel.Reference);
            // The view model is not reused here: the operation is fetched again, and only its id
            // and image are passed on.
            await Navigation.PushAsync(new OperationView(0, 0, ord.OperationId, string.Empty, ord.BigImage, null, ""), false);
        }

        private async void SaveAsTemplate_Clicked(object sender, EventArgs e)
        {
            OperationData od = ViewModel.Operation;
            OperationRequestData ord = await BankClientService.GetOperationAsync(0, ViewModel.Reference);
            List<ELKeyValueViewModel> osv = new List<ELKeyValueViewModel>();
            // The template is built from the raw detail values, without the currency-symbol
            // substitution used for display.
            foreach (var det in ord.Details)
            {
                osv.Add(new ELKeyValueViewModel(det.Key, det.Value));
            }
            await Navigation.PushAsync(new TemplateView(od, osv, ViewModel.Description, null), false);
        }

        void OpenInformation(object sender, EventArgs e)
        {
            // Setting this flag is the handler's only effect.
            ViewModel.IsMoreMode = true;
        }
    }
}
