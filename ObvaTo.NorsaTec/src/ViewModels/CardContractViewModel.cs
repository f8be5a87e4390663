/*
 * Account-page model for a card contract, built on BaseContractViewModel. It wraps the contract's
 * open cards as ELCardViewModel items and formats limit, balance, interest and payment amounts
 * with the contract's currency symbol. The card page reuses the Cards collection and has two
 * methods to refresh cards after changes made there, and the overridden UpdateView re-announces
 * every derived property so bindings read ElData again.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Карточный счёт: карты счёта, кредитный лимит и остатки для страницы информации
    /// </summary>
    public class CardContractViewModel : BaseContractViewModel
    {
        public CardContractViewModel(IBaseViewModelPage page, ELContractViewModel data)
            : base(page, data)
        {
            // The items are created once here; a null card list gives an empty collection, not an
            // exception.
            Cards = new ObservableCollection<ELCardViewModel>();
            // Closed and deleted cards are not shown among the account's cards.
            foreach (var card in (data.Data.Cards ?? Enumerable.Empty<CardData>()).Where(c => c.CardState != CardsStates.Closed && c.CardState != CardsStates.Deleted))
                Cards.Add(new ELCardViewModel(card, data));
            // Person info is requested only when IsViSetSbpContract holds at construction; later
            // changes of that flag are only re-announced by UpdateView.
            if (IsViSetSbpContract)
                LoadPersonInfo();
        }

        public ObservableCollection<ELCardViewModel> Cards { get; }

        /// <summary>
        /// Выпуск цифровой карты доступен на открытом счёте, если сервер знает такую операцию
        /// </summary>
        public bool IsVisibleCreateVirtualCard => IsOpen && !string.IsNullOrWhiteSpace(BankClientService.ApiState.OperationCodeOfCreateVirtualCard);

        public string PercentRate => ElData.PercentRate;

        /// <summary>
        /// A missing FullLimit counts as zero, so the credit-limit block shows only for a positive
        /// limit; IsNotUseCreditLimit is its exact inverse for the other layout.
        /// </summary>
        public bool IsUseCreditLimit => (ElData.Data.FullLimit ?? 0) > 0;

        public bool IsNotUseCreditLimit => !IsUseCreditLimit;

        public string SumFullLimittWithCurrence => AddCurrencySymbol(ElData.Data.FullLimit);

        public string SumUsedLimitWithCurrence => AddCurrencySymbol(ElData.Data.CalcUsedLimit);

        public string SumRestWithCurrence => AddCurrencySymbol(SumRest);

        public string SumPersonalFundsWithCurrence => AddCurrencySymbol(ElData.Data.CalcEquity);

        public string SumCreditFundsWithCurrence => AddCurrencySymbol(ElData.Data.CalcCredit);

        public string SumLockedSumWithCurrence => AddCurrencySymbol(SumLockedSum);

        public string SumArrestSumWithCurrence => AddCurrencySymbol(SumArrestSum);

        public string SumDisposableLimitWithCurrence => AddCurrencySymbol(SumDisposableLimit);

        /// <summary>
        /// Начисленные проценты показываются, когда хоть одна из сумм больше нуля
        /// </summary>
        public bool BoolIsViewPercents => (ElData.Data.PercOnMainSum ?? 0) > 0 || (ElData.Data.OutPercOnMainSum ?? 0) > 0;

        /// <summary>
        /// The date suffix appears only when PercChargeDate has a value; otherwise the caption has
        /// no date.
        /// </summary>
        public string CaptionPercOnMainSum => ElData.Data.PercChargeDate.HasValue ? $"Начисленные проценты на {ElData.Data.PercChargeDate.DtFormat()}" : "Начисленные проценты";

        /// <summary>
        /// A null amount prints as zero, so when the other percent sum makes the block visible this
        /// row still shows a value.
        /// </summary>
        public string SumPercOnMainSum => AddCurrencySymbol(ElData.Data.PercOnMainSum ?? 0);

        public string CaptionOutPercOnMainSum => "Просроченные проценты";

        public string SumOutPercOnMainSum => AddCurrencySymbol(ElData.Data.OutPercOnMainSum ?? 0);

        /// <summary>
        /// Сумма для погашения без процентов и дата окончания льготного периода
        /// </summary>
        public string GracePayInfo => ElData.Data.GraceEndDate.HasValue
            ? $"{AddCurrencySymbol(ElData.Data.GraceSum ?? 0)} до {ElData.Data.GraceEndDate.DtFormat()}"
            : "Нет";

        /// <summary>
        /// As with GracePayInfo, a missing date gives "Нет" even when an amount exists; the amount
        /// here comes from ElData.SumPaySum, not a raw field.
        /// </summary>
        public string GetMinPayInfo => ElData.Data.MinPayDate.HasValue
            ? $"{AddCurrencySymbol(ElData.SumPaySum)} до {ElData.Data.MinPayDate.DtFormat()}"
            : "Нет";

        /// <summary>
        /// Псевдоним карты изменён на странице карты
        /// </summary>
        public void RefreshCardAlias(int cardId)
        {
            // Only items whose Data.Id matches are refreshed; an unknown id changes nothing.
            foreach (var card in Cards.Where(c => c.Data.Id == cardId))
                card.UpdateView();
        }

        /// <summary>
        /// Состояние карты изменено (блокировка) на странице карты
        /// </summary>
        public void UpdateFromCard()
        {
            // Unlike RefreshCardAlias this takes no id, so every card item and the contract item
            // are refreshed.
            foreach (var card in Cards)
                card.UpdateView();
            ElData.UpdateView();
        }

        protected override void UpdateView()
        {
            // Base notifications go first, then each computed property here is re-announced; a new
            // derived property must be added to this list or the page keeps its old value.
            base.UpdateView();
            OnPropertyChanged(nameof(PercentRate));
            OnPropertyChanged(nameof(IsUseCreditLimit));
            OnPropertyChanged(nameof(IsNotUseCreditLimit));
            OnPropertyChanged(nameof(SumFullLimittWithCurrence));
            OnPropertyChanged(nameof(SumUsedLimitWithCurrence));
            OnPropertyChanged(nameof(SumRestWithCurrence));
            OnPropertyChanged(nameof(SumPersonalFundsWithCurrence));
            OnPropertyChanged(nameof(SumCreditFundsWithCurrence));
            OnPropertyChanged(nameof(SumLockedSumWithCurrence));
            OnPropertyChanged(nameof(SumArrestSumWithCurrence));
            OnPropertyChanged(nameof(SumDisposableLimitWithCurrence));
            OnPropertyChanged(nameof(BoolIsViewPercents));
            OnPropertyChanged(nameof(CaptionPercOnMainSum));
            OnPropertyChanged(nameof(SumPercOnMainSum));
            OnPropertyChanged(nameof(SumOutPercOnMainSum));
            OnPropertyChanged(nameof(GracePayInfo));
            OnPropertyChanged(nameof(GetMinPayInfo));
            OnPropertyChanged(nameof(IsViSetSbpContract));
            OnPropertyChanged(nameof(IsVisibleCreateVirtualCard));
        }
    }
}
