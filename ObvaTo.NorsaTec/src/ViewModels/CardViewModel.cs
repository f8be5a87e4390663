/*
 * Drives the card page: a carousel over the contract's cards that are not closed or deleted, with
 * alias editing, a visibility toggle, block state and one month of operations for the selected
 * card, grouped by date and summed into expense categories. Switching cards goes through
 * SelectedCardChanged, which resets the alias editor, re-announces card fields and reloads the
 * operations once history has been shown. Alias saves and operation loads share IsViIndicator as a
 * busy flag, and RefreshOperations returns without loading while it is set. When opened from an
 * account page the card items are that page's own objects.
 */
using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Карта: карусель карт счёта, псевдоним, видимость, блокировка и история операций выбранной карты
    /// </summary>
    public class CardViewModel : BaseViewModel
    {
        private readonly IBaseViewModelPage _page;
        private ELCardViewModel _selectedCard;
        private bool _isRefreshing;
        private bool _isViIndicator;
        /// <summary>
        /// The page opens on the data side of the switch.
        /// </summary>
        private bool _isDataMode = true;
        private bool _aliasEditMode;
        /// <summary>
        /// Edit buffer for the alias; Alias itself changes only after a successful save.
        /// </summary>
        private string _tempAlias;
        private bool _isVisible;

        /// <param name="page">Страница</param>
        /// <param name="cardId">Карта, открытая первой</param>
        /// <param name="elContract">Счёт карты</param>
        /// <param name="cardContract">Страница счёта, с которой открыта карта (может не быть)</param>
        public CardViewModel(IBaseViewModelPage page, int cardId, ELContractViewModel elContract, CardContractViewModel cardContract)
        {
            _page = page;
            _page.Title = "Карта";
            ELContract = elContract;
            CardContract = cardContract;
            // The account page's card items are shared, so a state change is seen on both pages.
            Cards = cardContract != null
                ? cardContract.Cards
                : new ObservableCollection<ELCardViewModel>((elContract.Data.Cards ?? new List<CardData>())
                    .Where(c => c.CardState != CardsStates.Closed && c.CardState != CardsStates.Deleted)
                    .Select(c => new ELCardViewModel(c, elContract)));
            Operations = new ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>>();
            Categories = new ObservableCollection<ICategory>();
            // Only the month start is stored; DateEnd is derived from it.
            DateBegin = DateTime.Today.GetBeginingMonth();

            // Edit and cancel both reload the buffer from the saved alias, so text typed before a
            // cancel is discarded.
            AliasEditCommand = new Command(() => { TempAlias = Alias; AliasEditMode = true; });
            AliasCancelCommand = new Command(() => { TempAlias = Alias; AliasEditMode = false; });
            AliasSaveCommand = new Command(AliasSave);
            RefreshCommand = new Command(RefreshOperations);
            SelectedCardChangedCommand = new Command(SelectedCardChanged);

            // Falls back to the first card when cardId is not among the shown cards; with no cards
            // SelectedCard stays null and the card fields read null.
            SelectedCard = Cards.FirstOrDefault(c => c.Data.Id == cardId) ?? Cards.FirstOrDefault();
            // Called directly because the SelectedCard setter does not run the change handler;
            // IsHistoryLoad is still false here, so no operations load yet.
            SelectedCardChanged();
        }

        public ELContractViewModel ELContract { get; }

        public CardContractViewModel CardContract { get; }

        public ObservableCollection<ELCardViewModel> Cards { get; }

        public ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>> Operations { get; }

        /// <summary>
        /// Категории расходов загруженных операций
        /// </summary>
        public ObservableCollection<ICategory> Categories { get; }

        public ICommand AliasEditCommand { get; }

        public ICommand AliasSaveCommand { get; }

        public ICommand AliasCancelCommand { get; }

        public ICommand RefreshCommand { get; }

        public ICommand SelectedCardChangedCommand { get; }

        /// <summary>
        /// Выбранная в карусели карта
        /// </summary>
        public ELCardViewModel SelectedCard
        {
            get => _selectedCard;
            set
            {
                // A null assignment is ignored, so once a card is selected there is always a
                // selected card.
                if (value != null && _selectedCard != value)
                {
                    _selectedCard = value;
                    OnPropertyChanged(nameof(SelectedCard));
                }
            }
        }

        public ELCardViewModel ELCard => SelectedCard;

        /// <summary>
        /// True for zero cards as well as one.
        /// </summary>
        public bool IsOneCard => Cards.Count <= 1;

        /// <summary>
        /// История выбранной карты уже загружалась
        /// </summary>
        public bool IsHistoryLoad { get; set; }

        /// <summary>
        /// Начало месяца анализа расходов
        /// </summary>
        public DateTime DateBegin { get; set; }

        /// <summary>
        /// Конец месяца DateBegin, но не позже текущего момента
        /// </summary>
        public DateTime DateEnd
        {
            get
            {
                // Last second of DateBegin's month, capped at now: a past month ends at 23:59:59
                // on its last day, the current month at the present moment.
                DateTime end = DateBegin.GetBeginingMonth().AddMonths(1).AddSeconds(-1);
                return end > DateTime.Now ? DateTime.Now : end;
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }

        public bool IsViIndicator
        {
            get => _isViIndicator;
            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }

        public bool IsEditable => !_isViIndicator;

        /// <summary>
        /// IsDataMode и IsHistoryMode - две стороны одного переключателя
        /// </summary>
        public bool IsDataMode
        {
            get => _isDataMode;
            set
            {
                // No equality check, so every set re-notifies both sides; IsHistoryMode writes
                // through here, which keeps the pair exact inverses.
                _isDataMode = value;
                OnPropertyChanged(nameof(IsDataMode));
                OnPropertyChanged(nameof(IsHistoryMode));
            }
        }

        public bool IsHistoryMode
        {
            get => !_isDataMode;
            set => IsDataMode = !value;
        }

        public bool AliasEditMode
        {
            get => _aliasEditMode;
            private set
            {
                if (_aliasEditMode != value)
                {
                    _aliasEditMode = value;
                    OnPropertyChanged(nameof(AliasEditMode));
                    OnPropertyChanged(nameof(AliasViewMode));
                }
            }
        }

        public bool AliasViewMode => !_aliasEditMode;

        public string TempAlias
        {
            get => _tempAlias;
            set
            {
                if (_tempAlias != value)
                {
                    _tempAlias = value;
                    OnPropertyChanged(nameof(TempAlias));
                }
            }
        }

        /// <summary>
        /// Переключатель видимости карты; сервер меняет страница
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        /// <summary>
        /// Card fields go through ELCard with null checks, so they read null while no card is
        /// selected, and CardState then falls to the blocked caption.
        /// </summary>
        public string Alias => ELCard?.Alias;

        public string Number => ELCard?.Data.Number;

        public string ExpDate => ELCard?.Data.ExpDate;

        public string PlasticType => ELCard?.Data.CardPlasticTypeTitle;

        public string CardState => ELCard?.Data.CardState == CardsStates.Active ? "Активна" : "Заблокирована";

        /// <summary>
        /// Данные карты на странице информации показываются всегда
        /// </summary>
        public bool IsViEnter => true;

        public string ContractCurrencyCharCode => ELContract.Data.CurrencyCharCode;

        public string ContractNumber => ELContract.Data.Number;

        public decimal SumActual => ELContract.SumActual;

        public string CurrencySymbol => ELContract.CurrencySymbol;

        public bool IsOpen => !ELContract.Data.DateClose.HasValue;

        public bool BoolIsCanDeposit => ELContract.Data.CanDeposit && IsOpen;

        public bool BoolIsCanWithdraw => ELContract.Data.CanWithdraw && IsOpen;

        public bool BoolIsCanDepositOrWithdraw => BoolIsCanDeposit || BoolIsCanWithdraw;

        public bool IsViDetails => IsOpen && BankClientService.GetUserMode() == UserModes.FedorOnline;

        /// <summary>
        /// Клиент сам блокирует активную карту и разблокирует заблокированную им (см. CardBlockUnblockConfirmViewModel)
        /// </summary>
        public bool IsButtonBlockVisible => ELCard != null && (ELCard.Data.CardState == CardsStates.Active || ELCard.Data.CardState == CardsStates.Issued);

        /// <summary>
        /// Only Active gives the block caption; every other state, Issued included, gets the
        /// unblock caption.
        /// </summary>
        public string TextLockCard => ELCard?.Data.CardState == CardsStates.Active ? "Заблокировать карту" : "Разблокировать карту";

        public bool IsTariffVisible => !string.IsNullOrWhiteSpace(ELCard?.Data.TariffUrl);

        /// <summary>
        /// When ELCard is null the test is true and "Тарифы" is returned, so TariffName is read
        /// only for a present card.
        /// </summary>
        public string TextTariff => string.IsNullOrWhiteSpace(ELCard?.Data.TariffName) ? "Тарифы" : $"Тариф: {ELCard.Data.TariffName}";

        public bool IsButtonCardStatementVisible => ELCard != null && IsOpen;

        /// <summary>
        /// ПИН-код меняется у активной пластиковой карты
        /// </summary>
        public bool IsViChangePin => ELCard != null && ELCard.Data.CardState == CardsStates.Active && !ELCard.Data.IsVirtualCard;

        /// <summary>
        /// The alias buffer and edit mode are reset first so an unfinished edit of the previous
        /// card is dropped; IsVisible takes the new card's flag, or false with no card.
        /// </summary>
        private void SelectedCardChanged()
        {
            TempAlias = Alias;
            AliasEditMode = false;
            IsVisible = ELCard?.IsVisible ?? false;
            UpdateCardState();
            OnPropertyChanged(nameof(Alias));
            OnPropertyChanged(nameof(Number));
            OnPropertyChanged(nameof(ExpDate));
            OnPropertyChanged(nameof(PlasticType));
            OnPropertyChanged(nameof(IsTariffVisible));
            OnPropertyChanged(nameof(TextTariff));
            OnPropertyChanged(nameof(IsButtonCardStatementVisible));
            // The history belongs to the selected card, so it is reloaded once it has been shown.
            if (IsHistoryLoad)
                RefreshOperations();
        }

        /// <summary>
        /// Перечитать состояние карты после блокировки или разблокировки
        /// </summary>
        public void UpdateCardState()
        {
            // The card and contract items refresh their own bindings first, then the
            // state-dependent properties here are re-announced.
            ELCard?.UpdateView();
            ELContract.UpdateView();
            OnPropertyChanged(nameof(CardState));
            OnPropertyChanged(nameof(IsButtonBlockVisible));
            OnPropertyChanged(nameof(TextLockCard));
            OnPropertyChanged(nameof(IsViChangePin));
        }

        /// <summary>
        /// Пустой псевдоним не сохраняется; после сохранения счёт и главный экран перечитывают его
        /// </summary>
        private async void AliasSave()
        {
            try
            {
                // A whitespace-only buffer is rejected before trimming; the finally still leaves
                // edit mode, so the view returns to the saved alias.
                if (string.IsNullOrWhiteSpace(TempAlias))
                {
                    await _page.DisplayAlert("Предупреждение.", "Псевдоним не может быть пустым.", "OK");
                    return;
                }
                TempAlias = TempAlias.Trim();
                // Trimming first means " abc " matches a saved "abc", so an unchanged alias makes
                // no server call.
                if (TempAlias != Alias)
                {
                    IsViIndicator = true;
                    await BankClientService.EditCardAlias(ELCard.Data.Id, TempAlias);
                    // Local data changes only after the server accepts the alias; on failure the
                    // catch restores the buffer from the saved alias.
                    ELCard.Data.Alias = TempAlias;
                    ELCard.UpdateView();
                    OnPropertyChanged(nameof(Alias));
                    // The card id is the message argument, the same key
                    // CardContractViewModel.RefreshCardAlias filters on.
                    MessagingCenter.Send(_page as Page, "RefreshCardAlias", ELCard.Data.Id);
                }
            }
            catch (Exception exp)
            {
                TempAlias = Alias;
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert("Ошибка сохранения псевдонима.", exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
                AliasEditMode = false;
            }
        }

        /// <summary>
        /// Загрузить операции выбранной карты за месяц DateBegin
        /// </summary>
        public async void RefreshOperations()
        {
            IsRefreshing = false;
            // With no card or a request already running this does nothing; IsRefreshing is cleared
            // first so the pull spinner still stops.
            if (ELCard == null || IsViIndicator)
                return;
            try
            {
                IsViIndicator = true;
                var data = await BankClientService.GetCardStatement(1000, 0, 1, DateBegin, DateEnd, ELCard.Data.Id);
                var card = ELCard.Data;
                var operations = data.Operations.Select(o => new ELCardStatementOperationViewModel(o, data.CurrencySymbol, card.Alias, card.Number, card.ExpDate, card.CodeCardImage)).ToList();
                // Both lists are replaced only after the request succeeds, so a failure keeps the
                // previous month on screen.
                Operations.Clear();
                // Groups follow the server's order of operations, since GroupBy keeps
                // first-appearance order.
                foreach (var group in operations.GroupBy(o => o.DateCaption))
                    Operations.Add(new Grouping<string, ELCardStatementOperationViewModel>(group.Key, group));
                Categories.Clear();
                // Categories are rebuilt from the same operation list, so the chart and the
                // history describe the same load.
                foreach (var category in ELFormat.Categories(operations, o => o.SumSum, o => o.MCCName, o => o.Data.MCCColor))
                    Categories.Add(category);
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

        /// <summary>
        /// Загруженные операции выбранной категории расходов, по группам дат
        /// </summary>
        public IList<Grouping<string, ELCardStatementOperationViewModel>> FilterOperationsByCategory(ICategory category)
        {
            // Uses only the loaded operations, with no server call. Only debits, with negative
            // SumSum, are kept, matched on the category name ELFormat derives from each MCC name,
            // then regrouped by date caption; sums of -500 and +500 in one category give a single
            // entry.
            return Operations.SelectMany(g => g)
                .Where(o => o.SumSum < 0 && ELFormat.CategoryName(o.MCCName) == category.Name)
                .GroupBy(o => o.DateCaption)
                .Select(g => new Grouping<string, ELCardStatementOperationViewModel>(g.Key, g))
                .ToList();
        }
    }
}
