/*
 * Binds one bank contract to a Xamarin.Forms page by wrapping an ELContractViewModel and exposing
 * display properties read from its Data, such as type names, dates, status and formatted sums. The
 * constructor sets the page title and starts LoadData, which asks BankClientService to update the
 * contract and then calls UpdateView to raise change notifications for every derived property.
 * RefreshOperations loads an account statement for DateBegin to DateEnd, groups it by date into
 * Operations and rebuilds Categories, which FilterOperationsByCategory later queries. Alias edits
 * are buffered in TempAlias while the view and edit mode pair is switched by three commands.
 * Errors and warnings become page alerts only while the session has authorization.
 */
using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class BaseContractViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives the title in the constructor and is the target of every alert.
        /// </summary>
        public IBaseViewModelPage _page;
        private bool _isRefreshing;
        private bool _isViIndicator;
        private bool _aliasViewMode;
        private bool _aliasEditMode;
        private bool _isApplication;
        private bool _isNotApplication;
        private string _tempAlias;
        private bool _isVisible;
        private bool _isDataMode;
        private bool _isDefaultAccount;
        /// <summary>
        /// Only a cache written by the Opacity getter on each read.
        /// </summary>
        private float _opacity;

        public ELContractViewModel ElData { get; private set; }

        public ICommand AliasEditCommand { get; protected set; }

        public ICommand AliasSaveCommand { get; protected set; }

        public ICommand AliasCancelCommand { get; protected set; }

        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Rebuilt by LoadOperations. Each group holds the operations sharing one DateCaption.
        /// </summary>
        public ObservableCollection<Grouping<string, ELAccountStatementOperationViewModel>> Operations { get; private set; }

        /// <summary>
        /// Категории расходов загруженных операций для анализа расходов
        /// </summary>
        public ObservableCollection<ICategory> Categories { get; } = new ObservableCollection<ICategory>();

        /// <summary>
        /// Expects elData and its Data to be set. The short type label plus ": " plus
        /// ShortMainAccount becomes the page title; a CardAccount contract, for example, gets "СКС:
        /// " followed by the short account number. The commands are created before LoadData runs.
        /// LoadData is async void, so the constructor returns before the contract update finishes.
        /// </summary>
        public BaseContractViewModel(IBaseViewModelPage page, ELContractViewModel elData)
        {
            _page = page;
            ElData = elData;
            string title = string.Empty;
            switch (ElData.Data.ContractType)
            {
                case ContractsTypes.DepositAccounts:
                    title = "До востреб.";
                    break;
                case ContractsTypes.TimeAccounts:
                    title = "Срочн. вклад";
                    break;
                case ContractsTypes.CurrentAccount:
                    title = "Тек. счёт";
                    break;
                case ContractsTypes.CardAccount:
                    title = "СКС";
                    break;
                case ContractsTypes.CreditAccount:
                    title = "Кредит";
                    break;
                default:
                    title = "-";
                    break;
            }
            _page.Title = title + ": " + ElData.ShortMainAccount;

            AliasEditCommand = new Command(AliasEdit);
            AliasCancelCommand = new Command(AliasCancel);
            AliasSaveCommand = new Command(AliasSave);

            AliasViewMode = true;
            AliasEditMode = false;
            // A contract with no open date counts as an application. IsNotApplication is kept as
            // its complement here and again in UpdateView.
            IsApplication = !elData.Data.DateOpen.HasValue;
            IsNotApplication = !IsApplication;
            // Seeds the edit buffer with the current alias so the editor starts from the existing
            // text.
            TempAlias = Alias;
            IsVisible = !elData.Data.Hidden;
            Operations = new ObservableCollection<Grouping<string, ELAccountStatementOperationViewModel>>();
            IsViIndicator = false;
            IsDataMode = true;
            // The default statement period runs from the first day of the current month at
            // midnight to the current moment. On the 17th, for example, it covers the 1st at 00:00
            // until now.
            DateBegin = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DateEnd = DateTime.Now;
            RefreshCommand = new Command(RefreshOperations);

            LoadData();
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                // Like most setters here, it raises PropertyChanged only when the value actually
                // changes.
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged("IsRefreshing");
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
                    OnPropertyChanged("IsViIndicator");
                    // IsEditable is derived from the same field, so both names must be notified
                    // together.
                    OnPropertyChanged("IsEditable");
                }
            }
        }

        public bool IsEditable => !_isViIndicator;

        public bool AliasViewMode
        {
            get => _aliasViewMode;
            private set
            {
                if (_aliasViewMode != value)
                {
                    _aliasViewMode = value;
                    OnPropertyChanged("AliasViewMode");
                }
            }
        }

        public bool AliasEditMode
        {
            get => _aliasEditMode;
            private set
            {
                if (_aliasEditMode != value)
                {
                    _aliasEditMode = value;
                    OnPropertyChanged("AliasEditMode");
                }
            }
        }

        public bool IsApplication
        {
            get => _isApplication;
            private set
            {
                if (_isApplication != value)
                {
                    _isApplication = value;
                    OnPropertyChanged("IsApplication");
                }
            }
        }

        public bool IsNotApplication
        {
            get => _isNotApplication;
            private set
            {
                if (_isNotApplication != value)
                {
                    _isNotApplication = value;
                    OnPropertyChanged("IsNotApplication");
                }
            }
        }

        public bool IsClosed => ElData.Data.DateClose.HasValue;

        public bool IsOpen => !ElData.Data.DateClose.HasValue;

        /// <summary>
        /// Shown only when the API state holds a non-blank close-deposit operation code and the
        /// contract has no close date.
        /// </summary>
        public bool IsCloseDepositVisible => !string.IsNullOrWhiteSpace(BankClientService.ApiState.OperationCodeOfCloseDeposit) && !IsClosed;

        /// <summary>
        /// DateBegin and DateEnd raise no notifications. LoadOperations reads them on the next
        /// refresh.
        /// </summary>
        public DateTime DateBegin { get; set; }

        public DateTime DateEnd { get; set; }

        /// <summary>
        /// The alias is stored on ElData, not here, so the setter writes through to the wrapped
        /// model.
        /// </summary>
        public string Alias
        {
            get => ElData.Alias;
            set
            {
                if (ElData.Alias != value)
                {
                    ElData.Alias = value;
                    OnPropertyChanged("Alias");
                }
            }
        }

        public string TempAlias
        {
            get => _tempAlias;
            set
            {
                if (_tempAlias != value)
                {
                    _tempAlias = value;
                    OnPropertyChanged("TempAlias");
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        public string ReferenceId => ElData.Data.ReferenceId;

        public string MainAccount => ElData.Data.MainAccount;

        public string ContractTypeName => ElData.Data.ContractTypeName;

        public string Number => ElData.Data.Number;

        public string Currency => ContractData.CurrencyCharCodeToSymbol(ElData.Data.CurrencyCharCode);

        public string CurrencySymbol => ElData.Data.CurrencySymbol;

        /// <summary>
        /// The None value maps to "-". Any enum value not listed falls through and returns an empty
        /// string, unlike the title switch, whose default is "-".
        /// </summary>
        public string ContractType
        {
            get
            {
                string result = string.Empty;
                switch (ElData.Data.ContractType)
                {
                    case ContractsTypes.None:
                        result = "-";
                        break;
                    case ContractsTypes.CurrentAccount:
                        result = "Текущий счёт";
                        break;
                    case ContractsTypes.DepositAccounts:
                        result = "Вклад до востребования";
                        break;
                    case ContractsTypes.TimeAccounts:
                        result = "Срочный вклад";
                        break;
                    case ContractsTypes.CardAccount:
                        result = "Карточный счёт";
                        break;
                    case ContractsTypes.CreditAccount:
                        result = "Кредитный счёт";
                        break;
                }
                return result;
            }
        }

        public string DateOpen => ElData.Data.DateOpen.DtFormat();

        public string DateClose => ElData.Data.DateClose.DtFormat();

        /// <summary>
        /// Decided only by whether a close date exists.
        /// </summary>
        public string Status
        {
            get
            {
                if (!ElData.Data.DateClose.HasValue)
                    return "Открыт";
                return "Закрыт";
            }
        }

        public string IsCanWithdraw
        {
            get
            {
                if (!BoolIsCanWithdraw)
                    return "Невозможно";
                return "Возможно";
            }
        }

        /// <summary>
        /// Withdrawal needs both the contract flag and an open contract; a closed contract always
        /// gives false.
        /// </summary>
        public bool BoolIsCanWithdraw => ElData.Data.CanWithdraw && IsOpen;

        public string IsCanDeposit
        {
            get
            {
                if (!BoolIsCanDeposit)
                    return "Невозможно";
                return "Возможно";
            }
        }

        public bool BoolIsCanDeposit => ElData.Data.CanDeposit && IsOpen;

        public bool BoolIsCanDepositOrWithdraw => BoolIsCanDeposit || BoolIsCanWithdraw;

        /// <summary>
        /// The string properties format through SumFormat with two decimals, while the Sum*
        /// properties return the raw values.
        /// </summary>
        public string Rest => ElData.Data.Rest.SumFormat(2, false);

        public decimal? SumRest => ElData.Data.Rest;

        public string DisposableLimit => ElData.Data.DisposableLimit.SumFormat(2, false);

        public decimal? SumDisposableLimit => ElData.Data.DisposableLimit;

        public string LockedSum => ElData.Data.CalcLocked.SumFormat(2, false);

        public decimal SumLockedSum => ElData.Data.CalcLocked;

        public decimal? SumArrestSum => ElData.Data.ArrestSum;

        /// <summary>
        /// True only when the arrest sum is present, greater than zero and the contract is open.
        /// Null, zero or negative values give false; an arrest sum of 0, for example, hides it.
        /// </summary>
        public bool BoolIsArrestSum
        {
            get
            {
                if (SumArrestSum.HasValue)
                {
                    if (SumArrestSum.Value > 0)
                        return IsOpen;
                }
                return false;
            }
        }

        public decimal? SumMinDepositRest => ElData.Data.MinDepositRest;

        /// <summary>
        /// Uses the same rule as BoolIsArrestSum: the minimum rest must be present, positive and on
        /// an open contract.
        /// </summary>
        public bool BoolIsMinDepositRest
        {
            get
            {
                if (SumMinDepositRest.HasValue)
                {
                    if (SumMinDepositRest.Value > 0)
                        return IsOpen;
                }
                return false;
            }
        }

        /// <summary>
        /// IsDataMode and IsHistoryMode share _isDataMode as opposites. Either setter always
        /// notifies both names, even when the value is unchanged.
        /// </summary>
        public bool IsDataMode
        {
            get => _isDataMode;
            set
            {
                _isDataMode = value;
                OnPropertyChanged("IsDataMode");
                OnPropertyChanged("IsHistoryMode");
            }
        }

        public bool IsHistoryMode
        {
            get => !_isDataMode;
            set
            {
                _isDataMode = !value;
                OnPropertyChanged("IsDataMode");
                OnPropertyChanged("IsHistoryMode");
            }
        }

        public string Icon => ElData.Icon;

        public bool IsViDetails
        {
            // Requires an open contract and the user mode returned by GetUserMode to be
            // UserModes.FedorOnline. It is re-notified in UpdateView.
            get => IsOpen && BankClientService.GetUserMode() == UserModes.FedorOnline;
        }

        /// <summary>
        /// Reseeds TempAlias so text left over from an earlier edit is discarded before the editor
        /// appears.
        /// </summary>
        private void AliasEdit()
        {
            TempAlias = Alias;
            AliasViewMode = false;
            AliasEditMode = true;
        }

        /// <summary>
        /// An async void command handler. A blank or whitespace-only buffer only raises a warning.
        /// Otherwise the trimmed text is sent to the server when it differs from Alias. For
        /// example, "  Savings " against an alias of "Savings" trims to an equal value, so the user
        /// gets the not-changed warning and no call is made.
        /// </summary>
        private async void AliasSave()
        {
            if (string.IsNullOrWhiteSpace(TempAlias))
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert("Предупреждение.", "Псевдоним не может быть пустым.", "OK");
            }
            else
            {
                // Trimming before the comparison makes differences in surrounding whitespace count
                // as no change.
                TempAlias = TempAlias.Trim();
                if (Alias != TempAlias)
                {
                    try
                    {
                        // Needs ElData.Data.Id to have a value; Value is read without a check.
                        await BankClientService.EditContractAlias(ElData.Data.Id.Value, TempAlias);
                        // The alias is committed only after the server call succeeds. On failure
                        // Alias keeps its old value.
                        Alias = TempAlias;
                    }
                    catch (Exception exp)
                    {
                        if (BankClientService.Session.HasAuth)
                            await _page?.DisplayAlert("[4] Ошибка сохранения алиаса.", exp.GetBaseException().Message, "OK");
                    }
                }
                else
                {
                    if (BankClientService.Session.HasAuth)
                        await _page?.DisplayAlert("Предупреждение.", "Псевдоним не был изменён.", "OK");
                }
            }
            // Every path, including warnings and caught errors, returns to view mode.
            AliasViewMode = true;
            AliasEditMode = false;
        }

        /// <summary>
        /// Discards the buffered text by copying the stored alias back.
        /// </summary>
        private void AliasCancel()
        {
            AliasViewMode = true;
            AliasEditMode = false;
            TempAlias = Alias;
        }

        /// <summary>
        /// An async void wrapper so the method can back a Command. RefreshOperationsAsync catches
        /// its own exceptions.
        /// </summary>
        public async void RefreshOperations()
        {
            await RefreshOperationsAsync();
        }

        /// <summary>
        /// Clears IsRefreshing at the start. A contract without an Id returns before the indicator
        /// is set. Otherwise IsViIndicator stays true, which also makes IsEditable false, until the
        /// load and UpdateView finish or an exception has been shown. Derived types may override
        /// this method.
        /// </summary>
        public virtual async Task RefreshOperationsAsync()
        {
            IsRefreshing = false;
            try
            {
                if (!ElData.Data.Id.HasValue)
                    return;
                IsViIndicator = true;
                await LoadOperations();
                UpdateView();
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            IsViIndicator = false;
        }

        public async void LoadData()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Follows the same pattern as RefreshOperationsAsync but calls UpdateContract for the
        /// contract Id. UpdateView then re-notifies every property read from ElData.Data.
        /// </summary>
        public virtual async Task LoadDataAsync()
        {
            IsRefreshing = false;
            try
            {
                if (!ElData.Data.Id.HasValue)
                    return;
                IsViIndicator = true;
                await BankClientService.UpdateContract(ElData.Data.Id.Value);
                UpdateView();
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            IsViIndicator = false;
        }

        /// <summary>
        /// Raises change notifications by name so bindings re-read the derived getters.
        /// IsApplication, IsNotApplication and IsVisible are recomputed through their setters.
        /// IsVisible is notified once more because its setter stays silent when the value is
        /// unchanged. The method ends by calling ElData.UpdateView. Overrides should call this base
        /// method to keep these notifications.
        /// </summary>
        protected virtual void UpdateView()
        {
            OnPropertyChanged("IsClosed");
            OnPropertyChanged("IsOpen");
            OnPropertyChanged("Alias");
            OnPropertyChanged("TempAlias");
            OnPropertyChanged("MainAccount");
            OnPropertyChanged("ContractTypeName");
            OnPropertyChanged("Number");
            OnPropertyChanged("Currency");
            OnPropertyChanged("CurrencySymbol");
            OnPropertyChanged("ContractType");
            OnPropertyChanged("DateOpen");
            OnPropertyChanged("DateClose");
            OnPropertyChanged("Status");
            OnPropertyChanged("IsCanWithdraw");
            OnPropertyChanged("BoolIsCanWithdraw");
            OnPropertyChanged("IsCanDeposit");
            OnPropertyChanged("BoolIsCanDeposit");
            OnPropertyChanged("BoolIsCanDepositOrWithdraw");
            OnPropertyChanged("SumRest");
            OnPropertyChanged("SumDisposableLimit");
            OnPropertyChanged("SumLockedSum");
            OnPropertyChanged("SumArrestSum");
            OnPropertyChanged("BoolIsArrestSum");
            OnPropertyChanged("SumMinDepositRest");
            OnPropertyChanged("BoolIsMinDepositRest");
            OnPropertyChanged("Rest");
            OnPropertyChanged("DisposableLimit");
            OnPropertyChanged("LockedSum");
            OnPropertyChanged("IsCloseDepositVisible");
            OnPropertyChanged("IsViDetails");
            IsApplication = !ElData.Data.DateOpen.HasValue;
            IsNotApplication = !IsApplication;
            IsVisible = !ElData.Data.Hidden;
            OnPropertyChanged("IsVisible");
            ElData.UpdateView();
        }

        public async Task LoadOperations()
        {
            // Requests up to 1000 operations from offset 0 for the custom period DateBegin to
            // DateEnd, and requires Id to have a value. The list is cleared only after this call
            // returns, so a failed request leaves the previous operations in place.
            var data = await BankClientService.GetAccountStatement(ElData.Data.Id.Value, 1000, 0, PeriodAccountStatementTypes.WithCustomDateTimePeriod, DateBegin, DateEnd);
            Operations.Clear();
            if (data.Operations.Count > 0)
            {
                // The catalog is fetched only when there is at least one operation.
                var catalogData = await BankClientService.GetCatalogAsync(0);
                var collection = new List<ELAccountStatementOperationViewModel>(data.Operations.Count);
                foreach (var operation in data.Operations)
                {
                    // A CatalogId of 0 means no catalog link, so such operations keep their own
                    // Picture.
                    if (operation.CatalogId != 0)
                    {
                        var found = SearchCatalogById(operation.CatalogId, catalogData);
                        if (found != null)
                            operation.Picture = found.Picture;
                    }
                    collection.Add(new ELAccountStatementOperationViewModel(operation, ElData.Data.CurrencySymbol));
                }
                // LINQ grouping keeps groups in the order their keys first appear, so date groups
                // follow the statement order.
                foreach (var group in from p in collection
                                      group p by p.DateCaption into g
                                      select new Grouping<string, ELAccountStatementOperationViewModel>(g.Key, g))
                {
                    Operations.Add(group);
                }
            }
            // Categories are rebuilt on every load. With no operations they end up with whatever
            // ELFormat.Categories returns for an empty sequence.
            Categories.Clear();
            // Flattens the date groups and passes selectors for amount, MCC name and MCC color to
            // ELFormat.Categories.
            foreach (var category in ELFormat.Categories(Operations.SelectMany(g => g), o => o.SumSum, o => o.MCCName, o => o.Data.MCCColor))
                Categories.Add(category);
        }

        /// <summary>
        /// Загруженные операции выбранной категории расходов, по группам дат
        /// </summary>
        public IList<Grouping<string, ELAccountStatementOperationViewModel>> FilterOperationsByCategory(ICategory category)
        {
            // Keeps only operations with a negative sum, that is outgoing amounts, whose category
            // name from ELFormat.CategoryName equals category.Name, then regroups them by date. An
            // operation of +500 never matches, even with the same MCC. The result is a new list
            // that does not track later changes to Operations.
            return (from p in Operations.SelectMany(g => g)
                    where p.SumSum < 0 && ELFormat.CategoryName(p.MCCName) == category.Name
                    group p by p.DateCaption into g
                    select new Grouping<string, ELAccountStatementOperationViewModel>(g.Key, g)).ToList();
        }

        /// <summary>
        /// Переводы по номеру телефона (СБП) зачисляются только на открытый рублёвый счёт
        /// </summary>
        public bool IsViSetSbpContract => IsOpen && CurrencySymbol == "₽";

        /// <summary>
        /// A recursive depth-first search that checks a node before its children and returns the
        /// first node with a matching Id, or null when none matches. It expects every node to have
        /// a non-null Childrens collection.
        /// </summary>
        private CatalogData SearchCatalogById(int id, CatalogData catalog)
        {
            if (catalog.Id == id)
                return catalog;
            else 
            {
                foreach(var child in catalog.Childrens)
                {
                    var found = SearchCatalogById(id, child);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        protected string AddCurrencySymbol(decimal data)
        {
            // Formats with group separators and exactly two decimals in
            // BankClientService.DefaultCulture, then appends a space and CurrencySymbol. For
            // example, 1234.5 becomes 1234.50 with the culture's separators, followed by the
            // symbol.
            return $"{data.ToString("#,0.00", BankClientService.DefaultCulture)} {CurrencySymbol}";
        }

        protected string AddCurrencySymbol(decimal? data)
        {
            // A null amount yields null instead of a formatted string.
            if (!data.HasValue)
                return null;
            return AddCurrencySymbol(data.Value);
        }

        /// <summary>
        /// Opacity and IsNotDefaultAccount derive from this field, so all three names are notified
        /// together on change.
        /// </summary>
        public bool IsDefaultAccount
        {
            get => _isDefaultAccount;
            set
            {
                if (_isDefaultAccount != value)
                {
                    _isDefaultAccount = value;
                    OnPropertyChanged(nameof(IsDefaultAccount));
                    OnPropertyChanged(nameof(IsNotDefaultAccount));
                    OnPropertyChanged(nameof(Opacity));
                }
            }
        }

        public float Opacity
        {
            get
            {
                // The default account is drawn at half opacity (0.5), every other account at 1.0.
                if (_isDefaultAccount)
                {
                    _opacity = 0.5f;
                }
                else
                {
                    _opacity = 1.0f;
                }
                return _opacity;
            }
        }

        public bool IsNotDefaultAccount
        {
            get => !IsDefaultAccount;
        }

        /// <summary>
        /// An async void method that the constructor does not call. The account is the default when
        /// the person info's DefaultInAccount equals this contract's ReferenceId. It is false
        /// without authorization or after any error. The finally block always notifies
        /// IsDefaultAccount, even when the setter saw no change.
        /// </summary>
        public async void LoadPersonInfo()
        {
            try
            {
                if (BankClientService.Session.HasAuth)
                {
                    var data = await BankClientService.GetPersonInfoAsync();
                    IsDefaultAccount = (data.DefaultInAccount == ReferenceId);
                }
                else
                {
                    IsDefaultAccount = false;
                }
            }
            catch (Exception exp)
            {
                IsDefaultAccount = false;
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                OnPropertyChanged("IsDefaultAccount");
            }
        }
    }
}
