/*
 * Holds the client-side state of one field of an operation form, as described by a
 * DeclarationPropertyData. The value lives in one of several slots chosen by the declaration:
 * SelectedValue for list and UserAccount fields, BoolValue, DateTimeValue, or TextValue for the
 * rest. SetProperty writes a server string into the matching slot, GetProperty reads it back in
 * server format, ToStringValue renders it for display, and CheckProperty validates it. LoadValues
 * fills the choice list, and SetProperty relies on it for selection fields because a key is
 * matched only against entries already loaded. Assign hands the field name back to the owning
 * OperationViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System.Runtime.CompilerServices;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Вьюмодель для подготовки свойства операции
    /// </summary>
    public class OperationPropertyViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only to show error alerts from LoadValues and Assign.
        /// </summary>
        private IOperationViewModelPage _page;

        /// <summary>
        /// Server description of the field; many members read its Type, ListType, Mask and flags,
        /// so it must be set before they are used.
        /// </summary>
        public DeclarationPropertyData Declaration;

        /// <summary>
        /// Owning form; Assign forwards the field name to it.
        /// </summary>
        private OperationViewModel _form;

        private bool _isEditable;

        /// <summary>
        /// Доступно для редактирования
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged("IsEditable");
                }
                // Runs on every set, so IsNotEditable stays the inverse of IsEditable; the
                // constructor's IsEditable = false therefore makes IsNotEditable true.
                IsNotEditable = !_isEditable;
            }
        }

        private bool _isNotEditable;

        /// <summary>
        /// Недоступно для редактирования
        /// </summary>
        public bool IsNotEditable
        {
            get
            {
                return _isNotEditable;
            }
            set
            {
                if (_isNotEditable != value)
                {
                    _isNotEditable = value;
                    OnPropertyChanged("IsNotEditable");
                }
            }
        }

        private bool _isVisible;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }


        private int _confirmView;

        /// <summary>
        /// Defaults to -1. OperationConfirmViewModel shows the row on its confirmation page when
        /// this is 0 or 1, or when it is -1 and the row is visible.
        /// </summary>
        public int ConfirmView
        {
            get
            {
                return _confirmView;
            }
            set
            {
                if (_confirmView != value)
                {
                    _confirmView = value;
                    OnPropertyChanged("ConfirmView");
                }
            }
        }

        public OperationPropertyViewModel(IOperationViewModelPage page, OperationViewModel form, DeclarationPropertyData declaration)
        {
            _page = page;
            _form = form;
            Declaration = declaration;

            Values = new ObservableCollection<ELKeyValueViewModel>();

            // The fields already hold false, so IsVisible's setter does nothing; IsEditable's
            // setter still sets IsNotEditable to true.
            IsEditable = false;
            IsVisible = false;

            ConfirmView = -1;
        }

        /// <summary>
        /// Тип поля
        /// </summary>
        public DeclarationPropertiesTypes Type => Declaration.Type;

        /// <summary>
        /// Заголовок поля
        /// </summary>
        public String Caption => Declaration.Caption;

        /// <summary>
        /// Подсказка
        /// </summary>
        public String Description => Declaration.Description;

        /// <summary>
        /// Максимальная длина текста для ввода
        /// </summary>
        public int MaxLength => (Declaration.Type == DeclarationPropertiesTypes.String && !string.IsNullOrWhiteSpace(Mask)) ? int.MaxValue : Declaration.Size;

        /// <summary>
        /// Маска ввода
        /// </summary>
        public String Mask => string.IsNullOrWhiteSpace(Declaration.Mask)
                              && Type == DeclarationPropertiesTypes.String && Declaration.IsContactPhone ? "+7(999)999-99-99"
                                    : Declaration.Mask;

        /// <summary>
        /// Список значений для выбора
        /// </summary>
        public ObservableCollection<ELKeyValueViewModel> Values { get; private set; }

        /// <summary>
        /// Text slot, used by Int, Decimal, Action and any other non-list type without its own
        /// slot; SetProperty stores Decimal text with a dot separator.
        /// </summary>
        private string _textValue;

        /// <summary>
        /// Строковое значение
        /// </summary>
        public string TextValue
        {
            get
            {
                return _textValue;
            }
            set
            {
                if (_textValue != value)
                {
                    _textValue = value;
                    OnPropertyChanged("TextValue");
                }
            }
        }

        private bool _boolValue;

        /// <summary>
        /// Логическое значение
        /// </summary>
        public bool BoolValue
        {
            get
            {
                return _boolValue;
            }
            set
            {
                if (_boolValue != value)
                {
                    _boolValue = value;
                    OnPropertyChanged("BoolValue");
                }
            }
        }

        /// <summary>
        /// Null means no date; GetProperty and ToStringValue then return null rather than an empty
        /// string.
        /// </summary>
        private DateTime? _dateTimeValue;

        /// <summary>
        /// Время
        /// </summary>
        public DateTime? DateTimeValue
        {
            get
            {
                return _dateTimeValue;
            }
            set
            {
                if (_dateTimeValue != value)
                {
                    _dateTimeValue = value;
                    OnPropertyChanged("DateTimeValue");
                }
            }
        }

        /// <summary>
        /// Selected entry for list and UserAccount fields; its Key goes to the server and its Value
        /// is displayed.
        /// </summary>
        private ELKeyValueViewModel _selectedValue;

        /// <summary>
        /// Выбранное в списке значения
        /// </summary>
        public ELKeyValueViewModel SelectedValue
        {
            get
            {
                return _selectedValue;
            }
            set
            {
                if (_selectedValue != value)
                {
                    _selectedValue = value;
                    OnPropertyChanged("SelectedValue");
                }
            }
        }

        /// <summary>
        /// Можно ли отображать Picker для поиска
        /// </summary>
        public bool Find => !string.IsNullOrWhiteSpace(Declaration.ListType) && Declaration.Find;

        /// <summary>
        /// Иконка для логотипа
        /// </summary>
        public String Logo => string.IsNullOrWhiteSpace(Declaration.ListType) ? string.Empty : Declaration.Logo;

        /// <summary>
        /// Можно ли отображать image
        /// </summary>
        public Boolean Image => !String.IsNullOrWhiteSpace(Declaration.ListType) && Declaration.Image;

        /// <summary>
        /// Признак, отображать ли Label с Caption или нет
        /// </summary>
        public Boolean IsCaption => !(Declaration.Type == DeclarationPropertiesTypes.Action || Declaration.Type == DeclarationPropertiesTypes.Boolean);
        

        /// <summary>
        /// Имя картинки в Resorces/Fonts
        /// </summary>
        public string ActionImage => Declaration.ActionImage;

        /// <summary>
        /// Выбранное значение
        /// </summary>
        public string ToStringValue
        {
            get
            {
                // A non-blank ListType takes precedence over Type, so a list field of any type
                // displays the chosen entry's text, or empty when nothing is chosen.
                if (!string.IsNullOrWhiteSpace(Declaration.ListType))
                {
                    return SelectedValue!=null ? SelectedValue.Value : string.Empty;
                }

                switch (Declaration.Type)
                {
                    case DeclarationPropertiesTypes.Action:
                        return string.Empty;
                    case DeclarationPropertiesTypes.Int:
                        return TextValue;
                    case DeclarationPropertiesTypes.Decimal:
                        // Shown from the parsed number rather than the raw text, so text that does
                        // not parse displays as a formatted zero.
                        return ToDecimalValue.SumFormat(MaxLength, false);
                    case DeclarationPropertiesTypes.DateTime:
                        // Display format is day.month.year, unlike the sortable format that
                        // GetProperty sends.
                        return DateTimeValue.HasValue ? DateTimeValue.Value.ToString("dd.MM.yyyy") : null;
                    case DeclarationPropertiesTypes.Boolean:
                        return BoolValue ? "Да" : "Нет";
                    case DeclarationPropertiesTypes.UserAccount:
                        return SelectedValue != null ? SelectedValue.Value : string.Empty;
                    default:
                        return TextValue;
                }

            }
        }

        /// <summary>
        /// Appends the currency after a space only when Currency is non-blank; for example, an Int
        /// value of 100 with currency USD gives "100 USD".
        /// </summary>
        public string ToFormattedStringValue => IsCurrency ? ToStringValue + " " + Currency : ToStringValue;

        /// <summary>
        /// Числовое значение
        /// </summary>
        public decimal ToDecimalValue
        {
            get
            {
                // Non-decimal fields report zero, so the positive-amount rule in CheckProperty
                // affects only Decimal fields.
                if (Declaration.Type != DeclarationPropertiesTypes.Decimal)
                    return decimal.Zero;

                // Commas become dots so either separator parses under the invariant culture;
                // "12,50" reads as 12.50. AllowDecimalPoint alone rejects signs, spaces and
                // thousands separators, so "-5", " 7" or "1,000.5" fall back to zero.
                var strNumber = (TextValue ?? string.Empty).Replace(",", ".");

                if (string.IsNullOrWhiteSpace(strNumber) || !Decimal.TryParse(strNumber, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var number))
                    return decimal.Zero;

                return number;
            }

        }



        private string _phoneRem;

        public string PhoneRem
        {
            get
            {
                return _phoneRem;
            }
            set
            {
                if (_phoneRem != value)
                {
                    _phoneRem = value;
                    OnPropertyChanged("PhoneRem");
                }
            }
        }

        private ContactPhoneData _phoneContact;

        public ContactPhoneData PhoneContact
        {
            get
            {
                return _phoneContact;
            }
            set
            {
                if (_phoneContact != value)
                {
                    _phoneContact = value;
                    // A picked contact's number goes through SetProperty, so it lands in whatever
                    // slot the field type uses; the contact's name goes to PhoneRem.
                    SetProperty(_phoneContact.Number);
                    PhoneRem = _phoneContact.Name;
                    OnPropertyChanged("PhoneContact");
                }

            }
        }

        private string _currency;

        public String Currency
        {
            get
            {
                return _currency;
            }
            set
            {
                if (_currency != value)
                {
                    _currency = value;
                    OnPropertyChanged("Currency");
                    // IsCurrency is computed from _currency, so its change is raised here as well.
                    OnPropertyChanged("IsCurrency");
                }
            }
        }

        /// <summary>
        /// Признак, что тип валюта т.е. выводить ли ее или нет
        /// </summary>
        public Boolean IsCurrency => !string.IsNullOrWhiteSpace(_currency);

        /// <summary>
        /// Загрузить список возможных значений
        /// </summary>
        /// <returns></returns>
        public async Task LoadValues()
        {
            // Cleared first; if the load then fails, the list stays empty and the error is only
            // shown as an alert.
            Values.Clear();
            try
            {
                if (Declaration.Type == DeclarationPropertiesTypes.UserAccount)
                {
                    // Account fields take their choices from the user's contracts, filtered by the
                    // declaration's Filter cast to ContractsFilters.
                    var сContracts = await BankClientService.GetContractsAsync((ContractsFilters)Declaration.Filter, false); var sortContracts = new List<ContractData>(сContracts.Count);
                    // Hidden contracts and those of type None are dropped, and the rest are
                    // ordered newest opening date first. A contract with no opening date sorts as
                    // DateTime.MaxValue and so comes first.
                    var splitContracts = сContracts.Where(x => !x.Hidden && x.ContractType != ContractsTypes.None).OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue);
                    // сначало карты, потом вклады, потом счета
                    sortContracts.AddRange(splitContracts.Where(c => c.ContractType == ContractsTypes.CardAccount || c.ContractType == ContractsTypes.DepositAccounts).OrderByDescending(x => x.ContractType));
                    // Cards and deposits come first, ordered by ContractType descending, so
                    // whichever has the larger enum value leads; LINQ ordering is stable, so date
                    // order holds within each type. All other contracts follow in date order.
                    sortContracts.AddRange(splitContracts.Where(c => c.ContractType != ContractsTypes.CardAccount && c.ContractType != ContractsTypes.DepositAccounts));

                    foreach (var contract in sortContracts)
                    {
                        // Key is the ReferenceId. The text is the disposable limit with two
                        // decimals, then the currency symbol, then the alias. Without an alias, it
                        // uses the first five characters of the main account, an asterisk, and the
                        // four characters starting at index 16; a 20-character account shows its
                        // first five and last four.
                        Values.Add(new ELKeyValueViewModel(contract.ReferenceId, $"{(contract.ContractType == ContractsTypes.None || contract.ContractType == ContractsTypes.CurrentAccount ? contract.DisposableLimit.SumFormat(2,false) : contract.DisposableLimit.SumFormat(2,false))} {contract.CurrencySymbol} - {(string.IsNullOrWhiteSpace(contract.Alias) ? contract.MainAccount.Substring(0, 5) + "*" + contract.MainAccount.Substring(16, 4) : contract.Alias)}"));
                    }
                }
                else if (!string.IsNullOrWhiteSpace(Declaration.ListType))
                {
                    // Other list fields take their choices straight from the declaration, keeping
                    // each key, text and image.
                    foreach (var record in Declaration.Values)
                    {
                        Values.Add(new ELKeyValueViewModel(record.Key, record.Value.Value, record.Value.Image));
                    }
                }
            }
            catch (Exception e)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
        }

        /// <summary>
        /// Установить выбянное значение
        /// </summary>
        /// <param name="value"></param>
        private void SetSelectedValue(string value)
        {
            // Choosing the key already selected does nothing, so no extra change notifications are
            // raised.
            if (SelectedValue != null && SelectedValue.Key == value) return;
            // Cleared before the search, so an unknown key, or one not loaded yet, leaves nothing
            // selected; with duplicate keys, the first match wins.
            SelectedValue = null;
            foreach (var val in Values)

            {
                if (val.Key == value)

                {
                    SelectedValue = val;
                    return;
                }
            }
        }

        /// <summary>
        /// Выполнить проверку свойства
        /// </summary>
        public void CheckProperty()
        {
            // Only editable, non-Action fields are validated; other fields pass whatever they
            // hold.
            if (Declaration.View != DeclarationPropertiesViews.Editable || Declaration.Type == DeclarationPropertiesTypes.Action)
                return;

            var propValue = GetProperty();
            // Required fields fail when the server value is blank. A filled Decimal field also
            // fails when it reads as zero or less, as with "0", "-5" or "abc", all of which
            // ToDecimalValue returns as zero.
            if (Declaration.Required)
            {
                if (string.IsNullOrWhiteSpace(propValue))
                {
                    if (string.IsNullOrWhiteSpace(Declaration.CheckMsg))
                        throw new Exception($"{Declaration.Caption} - обязательно");
                    else
                        throw new Exception($"{Declaration.Caption} - обязательно:  {Declaration.CheckMsg}");
                }
                else if (Declaration.Type == DeclarationPropertiesTypes.Decimal && ToDecimalValue <= 0)
                {
                    throw new Exception($"{Declaration.Caption} - должно быть больше 0");
                }
            }

            // The pattern runs only on non-empty String fields, so an empty optional string
            // passes. IsMatch accepts a match anywhere in the value, so only a pattern with its
            // own anchors constrains the whole text. An invalid pattern throws out of this method
            // like the validation errors.
            if (Declaration.Type == DeclarationPropertiesTypes.String && !string.IsNullOrWhiteSpace(Declaration.Check) && !string.IsNullOrWhiteSpace(propValue))
            {
                var regExpr = new Regex(Declaration.Check);
                if (!regExpr.IsMatch(propValue))
                {
                    if (string.IsNullOrWhiteSpace(Declaration.CheckMsg))
                        throw new Exception($"{Declaration.Caption} - неверно");
                    else

                        throw new Exception($"{Declaration.Caption} - неверно: {Declaration.CheckMsg}");
                }
            }
        }

        /// <summary>
        /// Получить строку для отправки на сервер после заполнения поля
        /// </summary>
        /// <returns></returns>
        public string GetProperty()
        {
            // As in ToStringValue, list fields take precedence, but here the entry's Key is sent.
            if (!string.IsNullOrWhiteSpace(Declaration.ListType))
            {
                return SelectedValue != null ? SelectedValue.Key : string.Empty;
            }

            switch (Declaration.Type)
            {
                case DeclarationPropertiesTypes.Int:
                    return TextValue;
                case DeclarationPropertiesTypes.Decimal:
                    // Sent as typed with the comma changed to a dot and not re-parsed, so "12,5"
                    // goes as "12.5".
                    return string.IsNullOrWhiteSpace(TextValue) ? string.Empty : TextValue.Replace(',', '.');
                case DeclarationPropertiesTypes.DateTime:
                    // Sortable 24-hour format for the server; no date gives null, which
                    // CheckProperty treats as blank.
                    return DateTimeValue.HasValue ? DateTimeValue.Value.ToString("yyyy-MM-dd HH:mm:ss") : null;
                case DeclarationPropertiesTypes.Boolean:
                    // bool.ToString gives "True" or "False", which SetProperty reads back because
                    // it compares the lowercased text with "true".
                    return BoolValue.ToString();
                case DeclarationPropertiesTypes.UserAccount:
                    return SelectedValue != null ? SelectedValue.Key : string.Empty;
                default:
                    return TextValue;
            }
        }

        /// <summary>
        /// Установить значение полученное с сервера в поле для работы на клиенте
        /// </summary>
        /// <param name="sValue"></param>
        public void SetProperty(string sValue)
        {
            // List fields are matched against Values, so LoadValues must have run for the key to
            // be found.
            if (!string.IsNullOrWhiteSpace(Declaration.ListType))
            {
                SetSelectedValue(sValue);
            }
            else
            {
                switch (Declaration.Type)
                {
                    case DeclarationPropertiesTypes.Int:
                        TextValue = sValue;
                        break;
                    case DeclarationPropertiesTypes.Decimal:
                        // Stored with a dot separator, which ToDecimalValue accepts directly.
                        TextValue = string.IsNullOrWhiteSpace(sValue) ? string.Empty : sValue.Replace(',', '.');
                        break;
                    case DeclarationPropertiesTypes.DateTime:
                        // A value that does not parse under the current culture, including null or
                        // empty, falls back to the current time.
                        if (!DateTime.TryParse(sValue, out DateTime dtValue))
                            dtValue = DateTime.Now;

                        DateTimeValue = dtValue;
                        break;
                    case DeclarationPropertiesTypes.Boolean:
                        string lsValue = sValue?.ToLowerInvariant();
                        // Only "1" or "true", in any letter case, give true; anything else,
                        // including null, gives false.
                        BoolValue = !string.IsNullOrWhiteSpace(lsValue) && (lsValue == "1" || lsValue == "true");
                        break;
                    case DeclarationPropertiesTypes.UserAccount:
                        SetSelectedValue(sValue);
                        break;
                    case DeclarationPropertiesTypes.Action:
                        // Action fields ignore the incoming value and keep empty text.
                        TextValue = string.Empty;
                        break;
                    default:
                        TextValue = sValue;
                        break;
                }
            }
        }

        /// <summary>
        /// Конвертироватьп олученные данные
        /// </summary>
        public async void Assign()
        {
            try
            {
                // Only fields flagged Assign, plus all Action fields, call back into the form. The
                // method is async void, so callers cannot await it, and its errors end in the
                // alert below.
                if (Declaration.Assign || Declaration.Type == DeclarationPropertiesTypes.Action)
                    await _form.Assign(Declaration.Name);
            }
            catch (Exception e)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
        }

        /// <summary>
        /// The description is shown only when it is non-blank.
        /// </summary>
        public bool IsViDescription => !String.IsNullOrWhiteSpace(Declaration.Description);
    }



}
