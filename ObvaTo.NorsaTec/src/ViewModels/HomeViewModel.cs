/*
 * Backs the home screen: Refresh pulls notifications, up to ten templates, the person's avatar and
 * the contract list from BankClientService, then rebuilds Contracts as titled groups of account,
 * card, loan and deposit rows. RefreshVisibleContracts derives VisibleContracts from Contracts by
 * each row's flags and the closed-contracts setting, and Refresh calls it near its end.
 * IsViIndicator marks a running refresh: RefreshVoid, bound through RefreshCommand, returns early
 * while it is set, and IsEditable mirrors it. Card rows carry a ChildsMap of the form group|index,
 * which HideShowContractChilds parses to expand or collapse the cards under an account.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Экран состояния
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Конструктор основного экрана
        /// </summary>
        /// <param name="page">Страница</param>
        public HomeViewModel(HomeView page)
        {
            // The page is used only to show error alerts from Refresh.
            _page = page;
            Contracts = new ObservableCollection<Grouping<string, ELContractViewModel>>();
            VisibleContracts = new ObservableCollection<Grouping<string, ELContractViewModel>>();
            Products = new ObservableCollection<ELProductsViewModel>();
            Templates = new ObservableCollection<ELTemplatesViewModel>();
            // Pull-to-refresh goes through RefreshVoid, which calls ClearCacheListContracts before
            // Refresh; code that calls Refresh directly skips that step.
            RefreshCommand = new Command(RefreshVoid);
            ChatImage = "chat.png";
            // Both fields already default to false, so these assignments raise no change
            // notifications.
            IsViIndicator = false;
            IsAnyTemplates = false;
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Счета
        /// </summary>
        public ObservableCollection<Grouping<string, ELContractViewModel>> Contracts { get; set; }

        /// <summary>
        /// Отображаемые счета
        /// </summary>
        public ObservableCollection<Grouping<string, ELContractViewModel>> VisibleContracts { get; set; }

        /// <summary>
        /// Продукты
        /// </summary>
        public ObservableCollection<ELProductsViewModel> Products { get; set; }

        /// <summary>
        /// Шаблоны
        /// </summary>
        public ObservableCollection<ELTemplatesViewModel> Templates { get; }

        /// <summary>
        /// Доступна ли сейчас навигация
        /// </summary>
        public bool IsEditable
        {
            get
            {
                // Navigation is disabled exactly while the indicator is shown.
                return !_isViIndicator;
            }
        }

        /// <summary>
        /// Отображается ли сейчас индикатор анимации
        /// </summary>
        public bool IsViIndicator
        {
            get 
            {
                return _isViIndicator;
            }
            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                    // IsEditable is derived from this field, so its change is raised here as well.
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }

        /// <summary>
        /// Обновляется ли сейчас страница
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
        /// Command для Refresh
        /// </summary>
        public ICommand RefreshCommand { get; protected set; }

        /// <summary>
        /// Есть ли сейчас любые шаблоны
        /// </summary>
        public bool IsAnyTemplates
        {
            get
            {
                return _isAnyTemplates;
            }
            set
            {
                if (_isAnyTemplates != value)
                {
                    _isAnyTemplates = value;
                    OnPropertyChanged(nameof(IsAnyTemplates));
                }
            }
        }

        /// <summary>
        /// Показана ли пиктограмма депозит
        /// </summary>
        public bool HasDeposits
        {
            get
            {
                // Finds the group by its title, so it depends on Refresh naming the deposit group
                // with this exact string.
                return Contracts.Where(x => x.Name == "Вклады").FirstOrDefault() != null;
            }
        }

        /// <summary>
        /// Надпись для ChatImage
        /// </summary>
        public string ChatImage
        {
            get
            {
                return _chatImage;
            }
            set
            {
                if (_chatImage != value)
                {
                    _chatImage = value;
                    OnPropertyChanged(nameof(ChatImage));
                }
            }
        }

        /// <summary>
        /// Аватар
        /// </summary>
        public ImageSource PersonAvatar
        {
            get
            {
                return _personAvatar;
            }
            set
            {
                if (_personAvatar != value)
                {
                    _personAvatar = value;
                    OnPropertyChanged(nameof(PersonAvatar));
                }
            }
        }

        /// <summary>
        /// Количество новых уведомлений
        /// </summary>
        public int NotifyCount
        {
            get
            {
                return _notifyCount;
            }
            set
            {
                if (_notifyCount != value)
                {
                    _notifyCount = value;
                    OnPropertyChanged(nameof(NotifyCount));
                    // NotifyCountVisible is derived from the count and has no setter, so its
                    // change is raised here.
                    OnPropertyChanged(nameof(NotifyCountVisible));
                }
            }
        }

        /// <summary>
        /// Следует ли отображать количество новых уведомлений
        /// </summary>
        public bool NotifyCountVisible
        {
            get
            {
                // Only counts from 1 to 9 show the number; for 10 or more Refresh switches
                // ChatImage to the many-notifications image instead.
                return NotifyCount != 0 && NotifyCount < 10;
            }
        }
        #endregion Public Properties

        #region Private Fields
        /// <summary>
        /// Страница
        /// </summary>
        private HomeView _page;

        /// <summary>
        /// Отображается ли сейчас индикатор анимации
        /// </summary>
        private bool _isViIndicator;

        /// <summary>
        /// Обновляется ли сейчас страница
        /// </summary>
        private bool _isRefreshing;

        /// <summary>
        /// Есть ли сейчас любые шаблоны
        /// </summary>
        private bool _isAnyTemplates;

        /// <summary>
        /// Надпись для Image чата
        /// </summary>
        private string _chatImage;

        /// <summary>
        /// Аватар
        /// </summary>
        private ImageSource _personAvatar;

        /// <summary>
        /// Количество новых уведомлений
        /// </summary>
        private int _notifyCount;
        #endregion Private Fields

        #region Public Methods
        /// <summary>
        /// Фильтруем счета для отображения
        /// </summary>
        public void RefreshVisibleContracts()
        {
            // VisibleContracts gets new Grouping objects on each call, but the row view models
            // inside them are the same instances held by Contracts.
            VisibleContracts.Clear();
            foreach (Grouping<string, ELContractViewModel> contractsGroup in Contracts)
            {
                // A row passes if it is visible, has IsViCard set, or is a contract row while
                // closed contracts are to be shown.
                ELContractViewModel[] elContracts = contractsGroup.Where(y => y.IsVisible || y.IsViCard || (y.IsContract && SettingService.ShowClosedContracts)).ToArray();
                // Groups with no passing rows are dropped, so a group present in Contracts can be
                // absent here.
                if (elContracts.Any())
                {
                    VisibleContracts.Add(new Grouping<string, ELContractViewModel>(contractsGroup.Name, new List<ELContractViewModel>(elContracts)));
                }
            }
        }

        /// <summary>
        /// Refresh начального окна
        /// </summary>
        public async void RefreshVoid()
        {
            // The pull-to-refresh spinner is dismissed at once; progress is shown through
            // IsViIndicator, which Refresh sets instead.
            IsRefreshing = false;

            // A refresh is already running, so a second one is not started.
            if (IsViIndicator)
            {
                return;
            }

            BankClientService.ClearCacheListContracts();

            await Refresh();
        }

        /// <summary>
        /// Refresh начального окна
        /// </summary>
        public async Task Refresh()
        {
            // An exception in this block ends the remaining loading steps, but the catch does not
            // rethrow, so RefreshVisibleContracts, the product load and clearing IsViIndicator
            // still run afterwards.
            try
            {
                // Returning here exits the whole method, skipping the visible-list rebuild and
                // product load; IsViIndicator is not yet set, so it stays false.
                if (!BankClientService.HasInternetConnection)
                {
                    return;
                }

                if (!BankClientService.Session.HasAuth)
                {
                    return;
                }

                IsViIndicator = true;

                // Notifications whose State equals 2 are left out of the count.
                List<NotifyData> allNotifies = (await BankClientService.GetNotifies()).Where(n => n.State != 2).ToList();
                NotifyCount = allNotifies.Count;
                // The image tracks the count: 0 gives chat.png, 4 gives chat_new.png, 12 gives
                // chat_new_many.png.
                if (NotifyCount == 0)
                {
                    ChatImage = "chat.png";
                }
                else if (NotifyCount < 10)
                {
                    ChatImage = "chat_new.png";
                }
                else
                {
                    ChatImage = "chat_new_many.png";
                }

                // Получение шаблонов
                Templates.Clear();
                // Only the first ten returned templates are kept: 25 returned give 10 view models,
                // 3 returned give 3.
                List<TemplateData> templates = await BankClientService.GetTemplatesAsync(1000, 0);
                if (templates.Count > 0)
                {
                    int templatesLeft = 10;
                    foreach (TemplateData template in templates)
                    {
                        Templates.Add(new ELTemplatesViewModel(template, null));
                        templatesLeft--;
                        if (templatesLeft <= 0)
                        {
                            break;
                        }
                    }
                }

                // Set after the loop so bindings see the final count, not each addition.
                IsAnyTemplates = (Templates.Count > 0);

                PersonInfoData personInfo = await BankClientService.GetPersonInfoAsync();
                // With a non-empty Avatar the base64 text is decoded each time the stream factory
                // is invoked; otherwise the source of an Image set to profile.png is used.
                PersonAvatar = (personInfo.Avatar != null) && (personInfo.Avatar.Length > 0) ? ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(personInfo.Avatar))) : new Image()
                {
                    Source = "profile.png"
                }.Source;

                // Запрос счетов
                // All already holds both states, so they are taken out before the chosen ones are
                // added: closed contracts come only when they are to be shown.
                List<ContractData> dataArray = await BankClientService.GetContractsAsync(
                    (ContractsFilters.All & ~ContractsFilters.StateAll) | (SettingService.ShowClosedContracts ? ContractsFilters.StateOpened | ContractsFilters.StateClosed : ContractsFilters.StateOpened),
                    false);
                // Contracts is cleared only after the contract request completes, so if an earlier
                // step throws, the previous groups stay in place.
                Contracts.Clear();

                // Contracts without DateOpen sort as DateTime.MaxValue, so in this descending
                // order they come first, followed by the newest opened down to the oldest.
                IOrderedEnumerable<ContractData> contractsSorted = dataArray
                    .OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue);
                IOrderedEnumerable<ContractData> groupSorted;

                // Счета и карты
                groupSorted = contractsSorted
                    .Where(c => (c.ContractType == ContractsTypes.CardAccount) || (c.ContractType == ContractsTypes.CurrentAccount))
                    .OrderByDescending(c => c.ContractType);

                // groupSorted sorts again by ContractType descending as its main key; LINQ
                // ordering is stable, so within each type the date order from contractsSorted is
                // kept.
                if ((groupSorted != null) && (groupSorted.Count() > 0))
                {
                    List<ELContractViewModel> elContracts = new List<ELContractViewModel>();
                    // childIndex is the row's position in elContracts, counting account and card
                    // rows alike; the leading 0 in ChildsMap matches this group's index because it
                    // is the first group added after Contracts.Clear.
                    int childIndex = 0;
                    foreach (ContractData c in groupSorted)
                    {
                        ELContractViewModel eLContractViewModel = new ELContractViewModel(c, null, false);
                        eLContractViewModel.ChildsMap = $"0|{childIndex}";
                        elContracts.Add(eLContractViewModel);
                        childIndex++;

                        // Card rows are built only for card accounts that have no close date and
                        // at least one card.
                        if ((c.ContractType == ContractsTypes.CardAccount) && (!c.DateClose.HasValue) && (c.Cards != null) && (c.Cards.Count > 0))
                        {
                            // ExpDate is read as MM/YY and turned into YYMM for sorting, so
                            // "07/25" sorts as "2507" before "01/26" as "2601"; blank values or
                            // values shorter than five characters sort as empty, ahead of all
                            // others.
                            IOrderedEnumerable<CardData> cardsGroup = c
                                .Cards
                                .OrderBy(
                                    card => String.IsNullOrWhiteSpace(card.ExpDate) || card.ExpDate.Length < 5 ?
                                    String.Empty :
                                    (card.ExpDate.Substring(3, 2) + card.ExpDate.Substring(0, 2)));

                            // VisibleContracts still holds the rows from the previous refresh,
                            // because RefreshVisibleContracts runs only after this build, so an
                            // account the user had expanded, matched by MainAccount in the first
                            // visible group, stays expanded.
                            if ((VisibleContracts != null) && (VisibleContracts.Count > 0))
                            {
                                foreach (ELContractViewModel ch in VisibleContracts[0])
                                {
                                    if (ch.Data.MainAccount == eLContractViewModel.Data.MainAccount)
                                    {
                                        if (ch.IsExpanded)
                                        {
                                            eLContractViewModel.IsExpanded = true;
                                        }
                                    }
                                }
                            }

                            // childsCount covers every sorted card, including those skipped below
                            // for their state.
                            int childsCount = cardsGroup.Count();
                            int counter = 0;
                            foreach (CardData cd in cardsGroup)
                            {
                                // Cards in these states get no row and use up no childIndex.
                                if (
                                    (cd.CardState == CardsStates.Blocked) ||
                                    (cd.CardState == CardsStates.Deleted) ||
                                    (cd.CardState == CardsStates.ReIssued) ||
                                    (cd.CardState == CardsStates.Closed)
                                    )
                                {
                                    continue;
                                }

                                ELContractViewModel els = new ELContractViewModel(c, cd, false);
                                // Cards under a collapsed account start hidden;
                                // HideShowContractChilds later toggles IsHidden on these rows.
                                if (!eLContractViewModel.IsExpanded)
                                {
                                    els.IsHidden = true;
                                }

                                els.ChildsMap = $"0|{childIndex}";
                                // IsNotLastItem is set on each shown card except when counter plus
                                // one equals the full card count.
                                if (counter + 1 != childsCount)
                                {
                                    els.IsNotLastItem = true;
                                }

                                elContracts.Add(els);
                                // HasChilds is set only when at least one card passes the state
                                // filter.
                                eLContractViewModel.HasChilds = true;
                                childIndex++;
                                counter++;
                            }
                        }
                    }
                    Contracts.Add(new Grouping<string, ELContractViewModel>("Счета и карты", elContracts));
                }

                // Кредиты
                IEnumerable<ContractData> loans = contractsSorted.Where(c => c.ContractType == ContractsTypes.CreditAccount);
                if ((loans != null) && (loans.Count() > 0))
                {
                    List<ELContractViewModel> elLoans = new List<ELContractViewModel>();
                    foreach (ContractData loan in loans)
                    {
                        elLoans.Add(new ELContractViewModel(loan, null, false));
                        // An open loan with both a minimum payment date and sum gets a second row
                        // built with the last argument true, placed right after its own row.
                        if ((!loan.DateClose.HasValue) && loan.MinPayDate.HasValue && loan.MinPaySum.HasValue)
                        {
                            elLoans.Add(new ELContractViewModel(loan, null, true));
                        }
                    }
                    Contracts.Add(new Grouping<string, ELContractViewModel>("Кредиты", elLoans));
                }

                // Вклады
                IEnumerable<ELContractViewModel> deposits = contractsSorted
                    .Where(c => (c.ContractType == ContractsTypes.TimeAccounts) || (c.ContractType == ContractsTypes.DepositAccounts))
                    .Select(c => new ELContractViewModel(c, null, false));
                // deposits is a lazy Select; Count() enumerates it, building view models just to
                // count them.
                if ((deposits != null) && (deposits.Count() > 0))
                {
                    Contracts.Add(new Grouping<string, ELContractViewModel>("Вклады", deposits));
                }
            }
            catch (Exception e)
            {
                // Errors are shown only while the session is still authenticated; otherwise they
                // are silently dropped.
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
                }
            }

            // Runs even after a failure, so the visible list mirrors whatever Contracts holds: the
            // old groups if the failure came before Contracts.Clear, the groups built so far if it
            // came after.
            RefreshVisibleContracts();

            // Products load only while the list is empty, so they are fetched once; a failure
            // before any product is added leaves it empty and the next refresh retries.
            if (Products.Count <= 0)
            {
                try
                {
                    foreach (ProductData productData in await BankClientService.GetProductsAsync())
                    {
                        Products.Add(new ELProductsViewModel(productData));
                    }
                }
                catch (Exception e)
                {
                    if (BankClientService.Session.HasAuth)
                    {
                        await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
                    }
                }
            }

            // Reached after both catch blocks, so the indicator is cleared and navigation
            // re-enabled even when loading failed.
            IsViIndicator = false;
        }

        /// <summary>
        /// Выход из учётной записи
        /// </summary>
        public void OnLogout()
        {
            // Only Contracts is cleared; VisibleContracts, Templates and Products keep their items
            // until the next refresh.
            Contracts.Clear();
        }

        /// <summary>
        /// Обновление alias карты
        /// </summary>
        /// <param name="id">Идентификатор карты</param>
        public void RefreshCardAlias(int id)
        {
            // The card group is found by its title, the same string Refresh gives it.
            Grouping<string, ELContractViewModel> cards = Contracts.Where(x => x.Name == "Счета и карты").FirstOrDefault();
            if (cards == null)
            {
                return;
            }

            foreach (ELContractViewModel eLContractViewModel in cards)
            {
                // IsCard is checked first so Card is read only on card rows.
                if ((eLContractViewModel.IsCard) && (eLContractViewModel.Card.Id == id))
                {
                    // Only raises the change so bindings reread CardAlias; the alias value itself
                    // is not changed here.
                    eLContractViewModel.OnPropertyChanged(nameof(eLContractViewModel.CardAlias));
                }
            }
        }

        /// <summary>
        /// Отобразить-скрыть запись TreeView
        /// </summary>
        /// <param name="map">Карта элемента</param>
        /// <param name="hide">Скрыть|Отобразить</param>
        public void HideShowContractChilds(string map, bool hide)
        {
            // A map such as "0|3" gives group 0 and element 3; a map without a separator or with a
            // non-numeric group is ignored.
            string[] parts = map.Split('|');
            int groupIndex = 0;
            if (parts.Length < 2 || !int.TryParse(parts[0], out groupIndex))
            {
                return;
            }

            string elIndex = parts[1];
            int elContractsIndex = 0;
            // A non-numeric element index is not rejected; it leaves the index at 0.
            int.TryParse(elIndex, out elContractsIndex);
            Contracts[groupIndex][elContractsIndex].IsExpanded = !hide;

            // Walks the rows after the account until the next row without a card: for "0|2" with
            // cards at 3 and 4 and an account at 5, only rows 3 and 4 change.
            for (int i = elContractsIndex + 1; i < Contracts[groupIndex].Count; i++)
            {
                if (Contracts[groupIndex][i].Card == null)
                {
                    break;
                }

                Contracts[groupIndex][i].IsHidden = hide;
            }
        }
        #endregion Public Methods
    }
}
