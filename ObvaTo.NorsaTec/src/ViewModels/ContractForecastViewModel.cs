/*
 * Loads the interest forecast of one contract and fills an observable list of Item rows for
 * binding. The constructor sets the page title, creates the empty collection and starts Refresh
 * without awaiting it, so rows arrive later in the same collection instance. IsVisibleIndicator is
 * true while the request runs and is reset in finally whatever the outcome. All rows of one load
 * share a single currency symbol.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.ObjectModel;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Прогноз начисления процентов по вкладу
    /// </summary>
    public class ContractForecastViewModel : BaseViewModel
    {
        private readonly IBaseViewModelPage _page;
        private readonly ContractData _contract;
        private bool _isVisibleIndicator;

        public ContractForecastViewModel(IBaseViewModelPage page, ContractData contract)
        {
            _page = page;
            _page.Title = "Прогноз доходности";
            _contract = contract;
            // The collection is get-only and created before Refresh, so the binding keeps one
            // instance that Refresh clears and refills.
            ForecastStatement = new ObservableCollection<Item>();
            Refresh();
        }

        public ObservableCollection<Item> ForecastStatement { get; }

        public bool IsVisibleIndicator
        {
            get => _isVisibleIndicator;
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged(nameof(IsVisibleIndicator));
                }
            }
        }

        private async void Refresh()
        {
            try
            {
                IsVisibleIndicator = true;
                var data = await BankClientService.GetContractForecastAsync(_contract.Id.Value);
                // The forecast's own currency code is used when it has non-whitespace text; a
                // blank code falls back to the contract's code.
                string currencySymbol = ContractData.CurrencyCharCodeToSymbol(string.IsNullOrWhiteSpace(data.CurrencyCharCode) ? _contract.CurrencyCharCode : data.CurrencyCharCode);
                // Cleared only after the request has succeeded, so a failed reload leaves the
                // previous rows on screen.
                ForecastStatement.Clear();
                foreach (var operation in data.Operations)
                    ForecastStatement.Add(new Item(operation, currencySymbol));
            }
            catch (Exception exp)
            {
                // The alert is shown only while the session is authenticated, so failures after
                // the session has ended stay silent.
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Начисление на дату и доход к этой дате
        /// </summary>
        public class Item
        {
            private readonly ContractOperationForecastData _data;

            public Item(ContractOperationForecastData data, string currencySymbol)
            {
                _data = data;
                CurrencySymbol = currencySymbol;
            }

            public DateTime Date => _data.Date;

            public decimal DigitPercentsSum => _data.Percents;

            public string CurrencySymbol { get; }

            public string Income => ELFormat.WithCurrency(_data.Income, CurrencySymbol);
        }
    }
}
