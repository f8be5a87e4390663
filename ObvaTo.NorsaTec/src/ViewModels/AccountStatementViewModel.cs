/*
 * Builds the statement screens for a card and for an account. A generic base loads the operations
 * for the chosen date range, groups them under per-date captions into one observable collection
 * that the page binds to, and can fetch the same range as a PDF and pass it to the
 * download-and-share service. Derived classes fill in three hooks: loading the operations, giving
 * an operation's caption, and loading the PDF. Each derived constructor calls Refresh only after
 * storing the card or contract that those hooks read. Loading and saving share the
 * IsVisibleIndicator flag, which also turns date editing off while a request runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System.Collections.ObjectModel;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Holds a titled list that is already grouped. The constructor copies the given groups into a
    /// new ObservableCollection, so later changes to the passed list are not seen here.
    /// </summary>
    public class GroupedOperationsViewModel<T> : BaseViewModel
    {
        public string Title { get; }
        public ObservableCollection<Grouping<string, T>> Operations { get; }

        public GroupedOperationsViewModel(string title, IList<Grouping<string, T>> operations)
        {
            Title = title;
            Operations = new ObservableCollection<Grouping<string, T>>(operations);
        }
    }

    /// <summary>
    /// Операции карты одной категории расходов
    /// </summary>
    public class CardOperationsViewModel : GroupedOperationsViewModel<ELCardStatementOperationViewModel>
    {
        public CardOperationsViewModel(string title, IList<Grouping<string, ELCardStatementOperationViewModel>> operations)
            : base(title, operations)
        {
        }
    }

    /// <summary>
    /// Операции счёта одной категории расходов; псевдоним счёта передаётся в операцию
    /// </summary>
    public class ContractOperationsViewModel : GroupedOperationsViewModel<ELAccountStatementOperationViewModel>
    {
        public ContractOperationsViewModel(string title, IList<Grouping<string, ELAccountStatementOperationViewModel>> operations, string alias)
            : base(title, operations)
        {
            Alias = alias;
        }

        public string Alias { get; }
    }

    /// <summary>
    /// Loads a statement's operations for the chosen period, groups them by date caption and can
    /// save the same period as a PDF.
    /// </summary>
    public abstract class StatementViewModel<T> : BaseViewModel
    {
        #region Свойства

        /// <summary>
        /// Page used for the title and for error alerts. The base constructor assigns it and writes
        /// its Title, so it must not be null there.
        /// </summary>
        protected IBaseViewModelPage _page;
        private bool _isRefreshing;
        private bool _isVisibleIndicator;
        private bool _isEditable;
        private string _shortInfo;

        /// <summary>
        /// Выбранная дата начала
        /// </summary>
        public DateTime DateBegin { get; set; }
        /// <summary>
        /// Выбранная дата окончания
        /// </summary>
        public DateTime DateEnd { get; set; }

        public ICommand RefreshCommand { get; protected set; }
        public ICommand SaveCommand { get; protected set; }

        /// <summary>
        /// Created once and only cleared and refilled by Refresh, so bindings keep the same
        /// collection instance.
        /// </summary>
        public ObservableCollection<Grouping<string, T>> Operations { get; private set; }

        /// <summary>
        /// Признак обновления данных
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }
        /// <summary>
        /// Индикатор обновления данных
        /// </summary>
        public bool IsVisibleIndicator
        {
            get
            {
                return _isVisibleIndicator;
            }
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged(nameof(IsVisibleIndicator));
                }
                // IsEditable follows the indicator on every set, even when the value is unchanged,
                // so date selection is locked exactly while a load or save runs.
                IsEditable = !_isVisibleIndicator;
            }
        }
        /// <summary>
        /// Признак доступности выбора дат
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
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }
        /// <summary>
        /// Признак доступности сохранения
        /// </summary>
        public bool IsViSave => BankClientService.GetUserMode() == UserModes.FedorOnline;

        public string ShortInfo
        {
            get
            {
                return _shortInfo;
            }
            // Only derived classes set this, from LoadOperationsAsync.
            protected set
            {
                if (_shortInfo != value)
                {
                    _shortInfo = value;
                    OnPropertyChanged(nameof(ShortInfo));
                }
            }
        }

        #endregion

        /// <summary>
        /// The derived constructor starts loading with Refresh once its own fields are set.
        /// </summary>
        protected StatementViewModel(IBaseViewModelPage page, string title)
        {
            _page = page;
            _page.Title = title;

            Operations = new ObservableCollection<Grouping<string, T>>();
            RefreshCommand = new Command(Refresh);
            SaveCommand = new Command(SaveStatement);

            // Default period runs from the same day one month back up to today; opened on 15 March
            // it covers 15 February to 15 March.
            DateBegin = DateTime.Today.AddMonths(-1);
            DateEnd = DateTime.Today;

            IsRefreshing = false;
            // Setting the indicator to false also sets IsEditable to true, so date selection is
            // enabled from the start.
            IsVisibleIndicator = false;
        }

        /// <summary>
        /// Операции выписки за DateBegin..DateEnd; задаёт ShortInfo
        /// </summary>
        protected abstract Task<IList<T>> LoadOperationsAsync();

        /// <summary>
        /// Заголовок группы операции
        /// </summary>
        protected abstract string DateCaptionOf(T operation);

        /// <summary>
        /// Файл выписки за DateBegin..DateEnd
        /// </summary>
        protected abstract Task<PdfData> LoadStatementFileAsync();

        /// <summary>
        /// Обновить выписку
        /// </summary>
        public async void Refresh()
        {
            // The pull-to-refresh spinner is cleared at once and progress is shown through
            // IsVisibleIndicator instead. A refresh that arrives while a load or save is running
            // is dropped.
            IsRefreshing = false;
            if (IsVisibleIndicator)
                return;

            try
            {
                // Without a connection the session is logged out, but the load below is still
                // attempted, and its failure lands in the catch.
                if (!BankClientService.HasInternetConnection)
                {
                    BankClientService.OnLogout();
                }
                IsVisibleIndicator = true;
                var temp = await LoadOperationsAsync();

                // The collection is cleared only after the load succeeds, so on an error the
                // previous operations stay on screen.
                Operations.Clear();
                if (temp.Count > 0)
                {
                    // Groups appear in the order in which each caption first occurs in the loaded
                    // list, and operations keep their loaded order inside a group. For example,
                    // captions A, A, B, A give group A with three items, then group B.
                    foreach (var group in from p in temp group p by DateCaptionOf(p) into g select new Grouping<string, T>(g.Key, g))
                        Operations.Add(group);
                }
            }
            catch (Exception exception)
            {
                // Errors are shown only while the session is authorised, so failures after a
                // logout stay silent.
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                // Runs on success and on failure, so the dates always become editable again.
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Сохранить выписку в pdf-файл
        /// </summary>
        public async void SaveStatement()
        {
            try
            {
                IsVisibleIndicator = true;
                // Uses the same DateBegin..DateEnd as the list. The PDF path comes from the
                // derived class and is shared under a fixed file name.
                var importModel = await LoadStatementFileAsync();
                await BankClientService.FileDownloadAndShare(importModel.PdfPath, "Statement.pdf", "Выписка");
            }
            catch (Exception exception)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
    }

    /// <summary>
    /// Выписка по карте
    /// </summary>
    public class CardStatementViewModel : StatementViewModel<ELCardStatementOperationViewModel>
    {
        private CardData _card;

        public CardStatementViewModel(IBaseViewModelPage page, CardData card)
            : base(page, "Выписка по карте")
        {
            _card = card;

            // Called only after _card is stored, because LoadOperationsAsync and
            // LoadStatementFileAsync read it.
            Refresh();
        }

        protected override async Task<IList<ELCardStatementOperationViewModel>> LoadOperationsAsync()
        {
            var data = await BankClientService.GetCardStatement(1000, 0, 1, DateBegin, DateEnd, _card.Id);

            // The total shown is data.Size as reported with the statement, not a count of the
            // converted list.
            ShortInfo = $"Карта: {_card.Alias}\nВсего операций: {data.Size}";

            // Copies the statement currency and the card's alias, number, expiry date and image
            // code into every operation view model.
            return data.Operations.Select(item => new ELCardStatementOperationViewModel(item, data.CurrencySymbol, _card.Alias, _card.Number, _card.ExpDate, _card.CodeCardImage)).ToList();
        }

        protected override string DateCaptionOf(ELCardStatementOperationViewModel operation) => operation.DateCaption;

        protected override Task<PdfData> LoadStatementFileAsync() => BankClientService.GetCardStatementFileAsync(_card.Id, DateBegin, DateEnd);
    }

    /// <summary>
    /// Выписка по счёту
    /// </summary>
    public class AccountStatementViewModel : StatementViewModel<ELAccountStatementOperationViewModel>
    {
        private ContractData _contract;

        public AccountStatementViewModel(IBaseViewModelPage page, ContractData contract)
            : base(page, "Выписка по счёту")
        {
            _contract = contract;
            // Called only after _contract is stored, because the hooks below read it.
            Refresh();
        }

        protected override async Task<IList<ELAccountStatementOperationViewModel>> LoadOperationsAsync()
        {
            // The contract id is nullable and read with .Value; a contract without an id throws
            // here, and Refresh reports that through its catch.
            var data = await BankClientService.GetAccountStatement(_contract.Id.Value, 1000, 0, PeriodAccountStatementTypes.WithCustomDateTimePeriod, DateBegin, DateEnd);

            // Falls back to the main account when the alias is null, empty or whitespace.
            string alias = string.IsNullOrWhiteSpace(_contract.Alias) ? _contract.MainAccount : _contract.Alias;
            // The count here is the number of returned operations, while the card statement shows
            // the reported size.
            ShortInfo = $"Счёт: {alias}\nВсего операций: {data.Operations.Count}";

            // Each operation gets the contract's currency symbol and the same alias shown in
            // ShortInfo.
            return data.Operations.Select(item => new ELAccountStatementOperationViewModel(item, _contract.CurrencySymbol) { Alias = alias }).ToList();
        }

        protected override string DateCaptionOf(ELAccountStatementOperationViewModel operation) => operation.DateCaption;

        protected override Task<PdfData> LoadStatementFileAsync() => BankClientService.GetAccountStatementFileAsync(_contract.Id.Value, DateBegin, DateEnd);
    }
}
