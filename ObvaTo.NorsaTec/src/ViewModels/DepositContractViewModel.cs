/*
 * Presents a deposit contract on top of BaseContractViewModel, adding the rate from ElData and
 * currency-formatted versions of the base sums. These properties are computed on each read and
 * have no setters. For that reason UpdateView extends the base refresh by raising a notification
 * for each of them after base.UpdateView.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Вклад до востребования: ставка и остатки с символом валюты
    /// </summary>
    public class DepositContractViewModel : BaseContractViewModel
    {
        public DepositContractViewModel(IBaseViewModelPage page, ELContractViewModel data)
            : base(page, data)
        {
            // Person info is loaded only when IsViSetSbpContract is already true at construction.
            if (IsViSetSbpContract)
                LoadPersonInfo();
        }

        public string PercentRate => ElData.PercentRate;

        public string SumRestWithCurrence => AddCurrencySymbol(SumRest);

        public string SumArrestSumWithCurrence => AddCurrencySymbol(SumArrestSum);

        public string SumMinDepositRestWithCurrence => AddCurrencySymbol(SumMinDepositRest);

        public string SumDisposableLimitWithCurrence => AddCurrencySymbol(SumDisposableLimit);

        protected override void UpdateView()
        {
            base.UpdateView();
            OnPropertyChanged(nameof(PercentRate));
            OnPropertyChanged(nameof(SumRestWithCurrence));
            OnPropertyChanged(nameof(SumArrestSumWithCurrence));
            OnPropertyChanged(nameof(SumMinDepositRestWithCurrence));
            OnPropertyChanged(nameof(SumDisposableLimitWithCurrence));
            OnPropertyChanged(nameof(IsViSetSbpContract));
        }
    }
}
