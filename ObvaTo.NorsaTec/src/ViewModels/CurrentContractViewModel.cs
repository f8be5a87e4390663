namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Текущий счёт: остатки с символом валюты для страницы информации
    /// </summary>
    public class CurrentContractViewModel : BaseContractViewModel
    {
        public CurrentContractViewModel(IBaseViewModelPage page, ELContractViewModel data)
            : base(page, data)
        {
            // The SBP switch shows whether this account already receives transfers by phone.
            if (IsViSetSbpContract)
                LoadPersonInfo();
        }

        public string SumRestWithCurrence => AddCurrencySymbol(SumRest);

        public string SumArrestSumWithCurrence => AddCurrencySymbol(SumArrestSum);

        public string SumDisposableLimitWithCurrence => AddCurrencySymbol(SumDisposableLimit);

        protected override void UpdateView()
        {
            base.UpdateView();
            OnPropertyChanged(nameof(SumRestWithCurrence));
            OnPropertyChanged(nameof(SumArrestSumWithCurrence));
            OnPropertyChanged(nameof(SumDisposableLimitWithCurrence));
            OnPropertyChanged(nameof(IsViSetSbpContract));
        }
    }
}
