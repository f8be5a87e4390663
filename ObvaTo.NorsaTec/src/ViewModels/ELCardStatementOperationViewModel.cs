/*
 * Wraps one card statement operation together with the card it belongs to, for list and detail
 * display. The card fields are fixed at construction. The last digits come from the supplied card
 * number or, when that is blank, from the operation's PAN, and the image is resolved from its
 * code. OperationData, IsDboOperation and IsMoreMode change after construction, but only the two
 * flags raise notifications. DateCaption groups pending operations under one caption and the rest
 * by commit date.
 */
using ObvaTo.VelneLin.Data;
using System;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Операция выписки по карте с данными карты
    /// </summary>
    public class ELCardStatementOperationViewModel : BaseViewModel
    {
        private bool _isDboOperation;
        private bool _isMoreMode;

        /// <param name="data">Операция</param>
        /// <param name="currencySymbol">Символ валюты выписки</param>
        /// <param name="cardAlias">Псевдоним карты</param>
        /// <param name="cardNumber">Номер карты; пустой - номер из операции</param>
        /// <param name="cardExpDate">Срок действия карты</param>
        /// <param name="codeCardImage">Код картинки карты</param>
        public ELCardStatementOperationViewModel(CardStatementOperationData data, string currencySymbol, string cardAlias, string cardNumber, string cardExpDate, string codeCardImage)
        {
            Data = data;
            CurrencySymbol = currencySymbol;
            CardAlias = cardAlias;
            CardLastNumbers = ELFormat.LastNumbers(string.IsNullOrWhiteSpace(cardNumber) ? data.PAN : cardNumber);
            CardExpDate = cardExpDate;
            CardImage = ELFormat.CardImage(codeCardImage);
        }

        public CardStatementOperationData Data { get; }

        public string CurrencySymbol { get; }

        public string CardAlias { get; }

        public string CardLastNumbers { get; }

        public string CardExpDate { get; }

        public string CardImage { get; }

        /// <summary>
        /// Операция ДБО, найденная по UniqueID (заполняет страница операции)
        /// </summary>
        public OperationData OperationData { get; set; }

        public bool IsDboOperation
        {
            get => _isDboOperation;
            set
            {
                if (_isDboOperation != value)
                {
                    _isDboOperation = value;
                    OnPropertyChanged(nameof(IsDboOperation));
                }
            }
        }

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
        /// False only when both the alias and the last digits are blank or whitespace.
        /// </summary>
        public bool IsCard => !string.IsNullOrWhiteSpace(CardAlias) || !string.IsNullOrWhiteSpace(CardLastNumbers);

        public string ContractAliasMark => "Карта";

        public string UniqueID => Data.UniqueID;

        public string Description => Data.Description;

        public string MCCName => Data.MCCName;

        /// <summary>
        /// A blank image URL falls back to the bundled catalog_operation.png.
        /// </summary>
        public string MCCImage => string.IsNullOrWhiteSpace(Data.MCCImageUrl) ? "catalog_operation.png" : Data.MCCImageUrl;

        public string Address => Data.Address;

        /// <summary>
        /// Trimmed so that the exact comparison in DateCaption also matches text with surrounding
        /// spaces; a null RegDate stays null.
        /// </summary>
        public string RegDate => Data.RegDate?.Trim();

        public DateTime CommitTime => Data.CommitTime;

        /// <summary>
        /// Неисполненные операции собираются в группу "На исполнении", остальные - по дате
        /// </summary>
        public string DateCaption => RegDate == "На исполнении" ? RegDate : ELFormat.DateCaption(Data.CommitTime);

        public decimal SumSum => Data.Sum;

        public double SumFontSize => ELFormat.SumFontSize(Data.Sum);

        public string SumWithCurrency => ELFormat.WithCurrency(Data.Sum, CurrencySymbol);
    }
}
