/*
 * Loads the repayment schedule of one loan contract and exposes its operations as
 * ELCreditOperationScheduleViewModel rows in an observable collection. The constructor sets the
 * page title and starts Refresh without awaiting it. IsViIndicator is raised for the duration of
 * the request and lowered in finally. A failure produces one alert, and only while the session is
 * authenticated.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.ObjectModel;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// График погашения кредита
    /// </summary>
    public class CreditScheduleViewModel : BaseViewModel
    {
        private readonly IBaseViewModelPage _page;
        private readonly ContractData _contract;
        private bool _isViIndicator;

        public CreditScheduleViewModel(IBaseViewModelPage page, ContractData contract)
        {
            _page = page;
            _page.Title = "График погашения";
            _contract = contract;
            ScheduleStatement = new ObservableCollection<ELCreditOperationScheduleViewModel>();
            Refresh();
        }

        public ObservableCollection<ELCreditOperationScheduleViewModel> ScheduleStatement { get; }

        public bool IsViIndicator
        {
            get => _isViIndicator;
            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                }
            }
        }

        private async void Refresh()
        {
            try
            {
                IsViIndicator = true;
                var data = await BankClientService.GetCreditScheduleAsync(_contract.Id.Value);
                // Clearing after the await means a failed request keeps the rows already shown.
                ScheduleStatement.Clear();
                foreach (var operation in data.Operations)
                {
                    // A schedule without its own currency is in the loan's currency.
                    if (string.IsNullOrWhiteSpace(operation.CurrencyCharCode))
                        operation.CurrencyCharCode = _contract.CurrencyCharCode;
                    // The operation from the response is changed in place before wrapping, so the
                    // row view model reads the filled-in currency code.
                    ScheduleStatement.Add(new ELCreditOperationScheduleViewModel(operation));
                }
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
            }
        }
    }
}
