/*
 * Wraps one account statement operation for display, exposing its data and sums formatted with the
 * statement's currency symbol. It is built from the statement entry alone. Operation,
 * IsDboOperation, Alias, Details and BigImage are assigned after construction, and several
 * computed properties depend on those later values. Opposite flag pairs, IsDboOperation with
 * IsNotDboOperation and IsMoreMode with IsNormalMode, are notified together so both sides of a
 * binding update.
 */
using ObvaTo.VelneLin.Data;
using System;
using System.Collections.ObjectModel;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Операция выписки по счёту; страница операции дополняет её данными операции ДБО
    /// </summary>
    public class ELAccountStatementOperationViewModel : BaseViewModel
    {
        private string _alias;
        private bool _isDboOperation;
        private bool _isMoreMode;

        public ELAccountStatementOperationViewModel(AccountStatementOperationData data, string currencySymbol)
        {
            Data = data;
            CurrencySymbol = currencySymbol;
            // Caption starts as the description but has a public setter, so it can diverge from
            // Description, which always reads Data.
            Caption = data.Description;
            Details = new ObservableCollection<ELKeyValueViewModel>();
        }

        public AccountStatementOperationData Data { get; }

        public string CurrencySymbol { get; }

        /// <summary>
        /// Операция ДБО, найденная по референсу (заполняет страница операции)
        /// </summary>
        public OperationData Operation { get; set; }

        public string Caption { get; set; }

        public string BigImage { get; set; }

        public ObservableCollection<ELKeyValueViewModel> Details { get; set; }

        /// <summary>
        /// Псевдоним счёта операции; без него - счёт из операции ДБО
        /// </summary>
        public string Alias
        {
            // A blank or whitespace alias falls back to the operation's ContractAlias, and to null
            // while Operation is unset. Assigning Operation raises no notification for Alias.
            get => string.IsNullOrWhiteSpace(_alias) ? Operation?.ContractAlias : _alias;
            set
            {
                if (_alias != value)
                {
                    _alias = value;
                    OnPropertyChanged(nameof(Alias));
                }
            }
        }

        public bool IsDboOperation
        {
            get => _isDboOperation;
            set
            {
                if (_isDboOperation != value)
                {
                    _isDboOperation = value;
                    OnPropertyChanged(nameof(IsDboOperation));
                    OnPropertyChanged(nameof(IsNotDboOperation));
                }
            }
        }

        public bool IsNotDboOperation => !IsDboOperation;

        /// <summary>
        /// Вкладка "Данные" (иначе "Статус")
        /// </summary>
        public bool IsMoreMode
        {
            get => _isMoreMode;
            set
            {
                if (_isMoreMode != value)
                {
                    _isMoreMode = value;
                    OnPropertyChanged(nameof(IsMoreMode));
                    OnPropertyChanged(nameof(IsNormalMode));
                }
            }
        }

        public bool IsNormalMode => !IsMoreMode;

        /// <summary>
        /// Повторить и сохранить шаблон можно для операции ДБО с активным получателем, как в истории операций
        /// </summary>
        public bool IsEnMenu => IsDboOperation && Operation != null && Operation.IsRespondentActive && !Operation.IsRespondentDirect;

        /// <summary>
        /// Чек есть только у исполненной операции ДБО
        /// </summary>
        public bool IsViReceipt => IsDboOperation && Operation != null && Operation.RequestState == RequestsStates.Executed;

        /// <summary>
        /// BigImage is a plain auto-property, so neither it nor this flag raises a change
        /// notification when it is assigned.
        /// </summary>
        public bool IsViBigImage => !string.IsNullOrWhiteSpace(BigImage);

        public string Reference => Data.Reference;

        public string Description => Data.Description;

        public string MCCName => Data.MCCName;

        public string Address => Data.Address;

        public bool IsAddressVisible => !string.IsNullOrWhiteSpace(Data.Address);

        /// <summary>
        /// Operations without an MCC image use the generic catalog_operation.png icon.
        /// </summary>
        public string Icon => string.IsNullOrWhiteSpace(Data.MCCImage) ? "catalog_operation.png" : Data.MCCImage;

        public DateTime RegDate => Data.RegDate;

        /// <summary>
        /// An operation with no commit date shows its registration date instead.
        /// </summary>
        public DateTime CommitDate => Data.CommitDate ?? Data.RegDate;

        public string DateCaption => ELFormat.DateCaption(Data.RegDate);

        public decimal SumSum => Data.Sum;

        public double SumFontSize => ELFormat.SumFontSize(Data.Sum);

        public string SumWithCurrency => ELFormat.WithCurrency(Data.Sum, CurrencySymbol);

        /// <summary>
        /// The sign of the sum picks the label. For example, -500 gives "Счёт списания", while 0
        /// and positive sums give "Счёт зачисления".
        /// </summary>
        public string ContractAliasMark => Data.Sum < 0 ? "Счёт списания" : "Счёт зачисления";
    }
}
