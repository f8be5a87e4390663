using ObvaTo.VelneLin.Data;
using System;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Строка списка счетов на главном экране: счёт, карта счёта или платёж по кредиту
    /// </summary>
    public class ELContractViewModel : BaseViewModel
    {
        private bool _hasChilds;
        private bool _isExpanded;
        private bool _isHidden;
        private bool _isNotLastItem;

        /// <param name="data">Счёт</param>
        /// <param name="card">Карта счёта, для строки карты; иначе null</param>
        /// <param name="isCreditPay">Строка очередного платежа по кредиту</param>
        public ELContractViewModel(ContractData data, CardData card, bool isCreditPay)
        {
            Data = data;
            Card = card;
            IsCreditPay = isCreditPay;
        }

        public ContractData Data { get; }

        public CardData Card { get; }

        public bool IsCreditPay { get; }

        /// <summary>
        /// Положение строки в виде "группа|индекс" (см. HomeViewModel.HideShowContractChilds)
        /// </summary>
        public string ChildsMap { get; set; }

        public bool HasChilds
        {
            get => _hasChilds;
            set
            {
                if (_hasChilds != value)
                {
                    _hasChilds = value;
                    OnPropertyChanged(nameof(HasChilds));
                }
            }
        }

        /// <summary>
        /// Раскрыты ли карты счёта
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                    OnPropertyChanged(nameof(ArrowRotation));
                }
            }
        }

        /// <summary>
        /// Строка карты скрыта, потому что её счёт свёрнут
        /// </summary>
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    OnPropertyChanged(nameof(IsHidden));
                    OnPropertyChanged(nameof(IsViCard));
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public bool IsNotLastItem
        {
            get => _isNotLastItem;
            set
            {
                if (_isNotLastItem != value)
                {
                    _isNotLastItem = value;
                    OnPropertyChanged(nameof(IsNotLastItem));
                }
            }
        }

        /// <summary>
        /// Стрелка раскрытия повёрнута на 180 у раскрытого счёта
        /// </summary>
        public double ArrowRotation => IsExpanded ? 180 : 0;

        public bool IsCard => Card != null;

        public bool IsContract => Card == null && !IsCreditPay;

        /// <summary>
        /// Строка карты показывается, когда карта не скрыта клиентом и её счёт раскрыт
        /// </summary>
        public bool IsViCard => Card != null && !Card.Hidden && !IsHidden;

        /// <summary>
        /// Видимость, которую клиент задаёт для счёта (для строки карты - видимость карты)
        /// </summary>
        public bool IsVisible => Card == null ? !Data.Hidden : IsViCard;

        /// <summary>
        /// Лимиты карты в строке не загружаются, индикатор не показывается
        /// </summary>
        public bool IsViIndicatorLimit => false;

        /// <summary>
        /// Псевдоним счёта; без псевдонима - сокращённый номер счёта
        /// </summary>
        public string Alias
        {
            get => string.IsNullOrWhiteSpace(Data.Alias) ? ShortMainAccount : Data.Alias;
            set
            {
                Data.Alias = value;
                OnPropertyChanged(nameof(Alias));
            }
        }

        public string ShortMainAccount => ELFormat.ShortAccount(Data.MainAccount);

        public string Description => (string.IsNullOrWhiteSpace(Data.DisplayName) ? Data.ContractTypeName : Data.DisplayName) + (Data.DateClose.HasValue ? " (закрыт)" : string.Empty);

        public string Icon => GetIcon(Data.ContractType);

        public string CurrencySymbol => Data.CurrencySymbol;

        /// <summary>
        /// Сумма строки: долг по кредиту, по остальным счетам - доступный остаток
        /// </summary>
        public decimal SumActual => Data.ContractType == ContractsTypes.CreditAccount
            ? (Data.OutstandingSum ?? 0) + (Data.PenaltySum ?? 0)
            : Data.DisposableLimit ?? Data.Rest ?? 0;

        public double SumFontSize => ELFormat.SumFontSize(SumActual);

        /// <summary>
        /// Остаток очередного платежа по кредиту: минимальный платёж без уже погашенной части
        /// </summary>
        public decimal SumPaySum => Math.Max(0, (Data.MinPaySum ?? 0) - (Data.MinPayRepaidSum ?? 0));

        public string MinPayDate => Data.MinPayDate.DtFormat();

        public string PercentRate => Data.PercentRate.SumFormat() + " %";

        public bool IsDepositOrTimeContract => Data.ContractType == ContractsTypes.DepositAccounts || Data.ContractType == ContractsTypes.TimeAccounts;

        public bool IsTimeContract => Data.ContractType == ContractsTypes.TimeAccounts;

        public string DateEnd => Data.DateEnd.DtFormat();

        public string CardAlias => Card == null ? string.Empty : (string.IsNullOrWhiteSpace(Card.Alias) ? Card.CardPlasticTypeTitle : Card.Alias);

        public string CardLastNumbers => ELFormat.LastNumbers(Card?.Number);

        public string CardExpDate => Card?.ExpDate;

        public string CardImage => ELFormat.CardImage(Card?.CodeCardImage);

        /// <summary>
        /// Карта не активна (заблокирована клиентом или ещё не активирована)
        /// </summary>
        public bool IsCardBlocked => Card != null && Card.CardState != CardsStates.Active;

        /// <summary>
        /// Картинка вида счёта
        /// </summary>
        public static string GetIcon(ContractsTypes contractType)
        {
            switch (contractType)
            {
                case ContractsTypes.CardAccount:
                    return "card_circle.png";
                case ContractsTypes.DepositAccounts:
                case ContractsTypes.TimeAccounts:
                    return "interest_rate.png";
                case ContractsTypes.CreditAccount:
                    return "min_sum.png";
                default:
                    return "requisites.png";
            }
        }

        /// <summary>
        /// Перечитать показываемые поля после обновления данных счёта
        /// </summary>
        public void UpdateView()
        {
            OnPropertyChanged(nameof(Alias));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(CurrencySymbol));
            OnPropertyChanged(nameof(SumActual));
            OnPropertyChanged(nameof(SumFontSize));
            OnPropertyChanged(nameof(SumPaySum));
            OnPropertyChanged(nameof(MinPayDate));
            OnPropertyChanged(nameof(PercentRate));
            OnPropertyChanged(nameof(DateEnd));
            OnPropertyChanged(nameof(CardAlias));
            OnPropertyChanged(nameof(IsCardBlocked));
            OnPropertyChanged(nameof(IsVisible));
        }
    }
}
