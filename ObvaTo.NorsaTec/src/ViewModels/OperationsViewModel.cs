/*
 * Backs an operations screen that shows either bank operations grouped by date or the statement
 * operations of one selected card, over a date range that defaults to the last seven days. Refresh
 * is the entry point: it checks connectivity and the session, fills the card list, then starts one
 * of the two loaders depending on IsDbo. Each loader replaces its observable collection of date
 * groups with fetched data, and failures are shown as an alert only while the session is still
 * authenticated. OnLogout empties every collection and the card selection.
 */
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
    public class OperationsViewModel : BaseViewModel
    {
        private bool _isRefreshing;
        private bool _isOperationsNull;
        private bool _isEditable;
        private bool _isVisibleIndicator;
        private bool _isDbo;

        private ELKeyValueViewModel _selectedCard;
        private IBaseViewModelPage _page;
        
        public ICommand RefreshCommand { get; protected set; }

        public ObservableCollection<Grouping<string, ELOperationViewModel>> Operations { get; set; }
        public ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>> CardOperations { get; set; }
        public ObservableCollection<ELKeyValueViewModel> Cards { get; private set; }

        public OperationsViewModel(IBaseViewModelPage page)
        {
            _page = page;
            Operations = new ObservableCollection<Grouping<string, ELOperationViewModel>>();
            CardOperations = new ObservableCollection<Grouping<string, ELCardStatementOperationViewModel>>();
            Cards = new ObservableCollection<ELKeyValueViewModel>();

            // The default range runs from seven days before construction up to construction time.
            // DateBegin and DateEnd raise no change notifications, so later changes only take
            // effect at the next load.
            DateBegin = DateTime.Now.AddDays(-7);
            DateEnd = DateTime.Now;

            IsRefreshing = false;
            IsVisibleIndicator = false;
            IsDbo = true;

            RefreshCommand = new Command(Refresh);
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged("IsRefreshing");
                }
            }
        }

        public bool IsOperationsNull
        {
            get { return _isOperationsNull; }
            set
            {
                // Unlike the other setters, this one notifies on every assignment, even when the
                // value is unchanged.
                _isOperationsNull = value;
                OnPropertyChanged("IsOperationsNull");
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged("IsEditable");
                }
            }
        }

        public bool IsVisibleIndicator
        {
            get { return _isVisibleIndicator; }
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged("IsVisibleIndicator");
                }
                // This runs on every set, even when the value did not change, so IsEditable always
                // stays the inverse of the indicator and editing is off while loading.
                IsEditable = !_isVisibleIndicator;
            }
        }

        public bool IsDbo
        {
            get { return _isDbo; }
            set
            {
                if (_isDbo != value)
                {
                    _isDbo = value;
                    OnPropertyChanged("IsDbo");
                    // IsNotDbo is computed from the same field, so both bindings are told whenever
                    // the mode flips.
                    OnPropertyChanged("IsNotDbo");
                }
            }
        }

        /// <summary>
        /// Setting IsNotDbo goes through IsDbo, so the pair never disagrees and notifications come
        /// from one place.
        /// </summary>
        public bool IsNotDbo { get => !_isDbo; set => IsDbo = !value; }

        public ELKeyValueViewModel SelectedCard
        {
            get { return _selectedCard; }
            set
            {
                if (_selectedCard != value)
                {
                    _selectedCard = value;
                    OnPropertyChanged("SelectedCard");
                }
            }
        }

        public DateTime DateBegin { get; set; }
        public DateTime DateEnd { get; set; }

        public async void Refresh()
        {
            IsRefreshing = false;
            try
            {
                // Without a connection the service logout is triggered, but execution goes on and
                // the session check below decides whether to stop.
                if (!BankClientService.HasInternetConnection)
                    BankClientService.OnLogout();
                IsVisibleIndicator = true;
                if (!BankClientService.Session.HasAuth)
                    return;
                // LoadCards and the loaders below are async void, so each runs up to its first
                // await and then returns; Refresh does not wait for them to finish.
                LoadCards();

                if (IsDbo)
                {
                    if (!BankClientService.Session.HasAuth)
                        return;
                    
                    LoadDboOperations();
                }

                // IsNotDbo is the negation of IsDbo, so only one of the two loaders is started per
                // refresh.
                if (IsNotDbo)
                {
                    if (!BankClientService.Session.HasAuth)
                        return;

                    LoadCardOperations();
                }
            }
            catch (Exception e)
            {
                // Errors are reported only while the session is still authenticated, so failures
                // that happen after a logout produce no alert. GetBaseException supplies the
                // innermost exception's message.
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }


        public async void LoadCards()
        {
            // Cards are fetched only while the list is empty, so later refreshes reuse the first
            // result until OnLogout clears it.
            if (Cards.Count == 0)
            {
                List<ContractData> contracts = await BankClientService.GetContractsAsync(ContractsFilters.StateOpened | ContractsFilters.TypeCredit | ContractsFilters.TypeCurrent | ContractsFilters.TypeCard, false);
                foreach (ContractData contract in contracts)
                {
                    // Contracts without cards are skipped. Each card becomes a pair of its Id as
                    // text and its Alias, and LoadCardOperations parses that text back into an
                    // int.
                    if (contract.Cards != null)
                        foreach (CardData card in contract.Cards)
                            Cards.Add(new ELKeyValueViewModel(card.Id.ToString(), card.Alias));
                }
            }
        }

        public async void LoadDboOperations()
        {
            try
            {
                List<OperationData> operationsData = await BankClientService.GetOperationsAsync(1000, 0, DateBegin, DateEnd);
                // The collection is cleared only after the await returns, so the previous groups
                // stay visible while the request is in flight.
                Operations.Clear();
                List<ELOperationViewModel> operations = new List<ELOperationViewModel>(operationsData.Count);
                foreach (OperationData operationData in operationsData)
                {
                    operations.Add(new ELOperationViewModel(operationData));
                }
                // LINQ GroupBy keeps groups in the order each DateCaption first appears. For
                // example, operations captioned A, B, A give group A with two items, followed by
                // group B.
                foreach (var group in operations.GroupBy(p => p.DateCaption).Select(g => new Grouping<string, ELOperationViewModel>(g.Key, g)))
                {
                    Operations.Add(group);
                }
                // This is true exactly when the service returned no operations, since every
                // operation lands in some group.
                if (Operations.Count == 0)
                {
                    IsOperationsNull = true;
                    return;
                }
                else
                    IsOperationsNull = false;
            }
            catch (Exception e)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
        }

        public async void LoadCardOperations()
        {
            try
            {
                // Raising the indicator here also turns IsEditable off until the finally block
                // resets it.
                IsVisibleIndicator = true;
                if (!BankClientService.HasInternetConnection)
                    BankClientService.OnLogout();
                // With no card selected, nothing is fetched and CardOperations keeps its current
                // content.
                if (SelectedCard != null)
                {
                    // int.Parse throws on a key that is not a number, and the catch below turns
                    // that into an alert.
                    int cardId = int.Parse(SelectedCard.Key);
                    
                    CardStatementData cardStatementDate = await BankClientService.GetCardStatement(1000, 0, 1, DateBegin, DateEnd, cardId);
                    // The list is cleared after the fetch, so an empty statement leaves it empty
                    // instead of showing the previous card's operations.
                    CardOperations.Clear();
                    if (cardStatementDate.Operations.Count > 0)
                    {
                        List<ELCardStatementOperationViewModel> cardOperations = new List<ELCardStatementOperationViewModel>(cardStatementDate.Operations.Count);
                        foreach (CardStatementOperationData operationData in cardStatementDate.Operations)
                        {
                            // Only the card's alias is known here: the number comes from the
                            // operation, and the expiry and card image stay empty.
                            cardOperations.Add(new ELCardStatementOperationViewModel(
                                data: operationData,
                                currencySymbol: cardStatementDate.CurrencySymbol,
                                cardAlias: SelectedCard.Value,
                                cardNumber: string.Empty,
                                cardExpDate: string.Empty,
                                codeCardImage: string.Empty));
                        }
                        foreach (var group in cardOperations.GroupBy(p => p.DateCaption).Select(g => new Grouping<string, ELCardStatementOperationViewModel>(g.Key, g)))
                        {
                            CardOperations.Add(group);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Clears both operation lists, the card list and the selection, so the next LoadCards
        /// fetches cards again.
        /// </summary>
        public void OnLogout()
        {
            Operations.Clear();
            SelectedCard = null;
            Cards.Clear();
            CardOperations.Clear();
        }
    }
}
