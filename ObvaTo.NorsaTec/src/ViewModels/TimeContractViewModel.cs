/*
 * Presents a time deposit's terms and balances from ElData for binding. The amounts pass through
 * the base AddCurrencySymbol. Every property is computed when it is read and stores nothing, so
 * UpdateView has to raise PropertyChanged for each one. A property that is not added there keeps
 * showing its old value after the data changes.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Срочный вклад: условия вклада и остатки с символом валюты
    /// </summary>
    public class TimeContractViewModel : BaseContractViewModel
    {
        public TimeContractViewModel(IBaseViewModelPage page, ELContractViewModel data)
            : base(page, data)
        {
        }

        public string PercentRate => ElData.PercentRate;

        public string SumRestWithCurrence => AddCurrencySymbol(SumRest);

        public string SumMinDepositRestWithCurrency => AddCurrencySymbol(SumMinDepositRest);

        public string SumArrestSumWithCurrence => AddCurrencySymbol(SumArrestSum);

        public string SumDisposableLimitWithCurrence => AddCurrencySymbol(SumDisposableLimit);

        public string SumIncomeSumWithCurrence => AddCurrencySymbol(ElData.Data.IncomeSum);

        /// <summary>
        /// Capitalization is shown as the text "Да" or "Нет" rather than as a bool.
        /// </summary>
        public string IsCapitalization => ElData.Data.Capitalization ? "Да" : "Нет";

        public string PayPercentsPeriod => ElData.Data.PayPercentsPeriod;

        /// <summary>
        /// Срок вклада в днях от открытия до окончания; пусто, если одна из дат не известна
        /// </summary>
        public string DepositPeriod => ElData.Data.DateOpen.HasValue && ElData.Data.DateEnd.HasValue
            ? (ElData.Data.DateEnd.Value.Date - ElData.Data.DateOpen.Value.Date).Days.ToString()
            : string.Empty;

        public string DateEndPlanned => ElData.Data.DateEnd.DtFormat();

        public string RemCanWithdraw => ElData.Data.RemCanWithdraw;

        /// <summary>
        /// Row visibility flag: false when the remark is null, empty or whitespace.
        /// </summary>
        public bool IsRemCanWithdraw => !string.IsNullOrWhiteSpace(ElData.Data.RemCanWithdraw);

        public string RemCanDeposit => ElData.Data.RemCanDeposit;

        public bool IsRemCanDeposit => !string.IsNullOrWhiteSpace(ElData.Data.RemCanDeposit);

        protected override void UpdateView()
        {
            // The base runs first so its own properties are notified along with these.
            base.UpdateView();
            OnPropertyChanged(nameof(PercentRate));
            OnPropertyChanged(nameof(SumRestWithCurrence));
            OnPropertyChanged(nameof(SumMinDepositRestWithCurrency));
            OnPropertyChanged(nameof(SumArrestSumWithCurrence));
            OnPropertyChanged(nameof(SumDisposableLimitWithCurrence));
            OnPropertyChanged(nameof(SumIncomeSumWithCurrence));
            OnPropertyChanged(nameof(IsCapitalization));
            OnPropertyChanged(nameof(PayPercentsPeriod));
            OnPropertyChanged(nameof(DepositPeriod));
            OnPropertyChanged(nameof(DateEndPlanned));
            OnPropertyChanged(nameof(RemCanWithdraw));
            OnPropertyChanged(nameof(IsRemCanWithdraw));
            OnPropertyChanged(nameof(RemCanDeposit));
            OnPropertyChanged(nameof(IsRemCanDeposit));
        }
    }
}
