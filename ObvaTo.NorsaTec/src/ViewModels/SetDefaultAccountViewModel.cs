/*
 * Lets the user choose the default account for incoming payments (credit true) or outgoing
 * payments, and saves it on the server. Refresh is started from the constructor without awaiting.
 * It fills Contracts from the available accounts and preselects the one matching the person's
 * current default for that direction. Enter rejects an empty or unchanged choice, saves the new
 * default and closes the page. The SBP view models also use the static GetAvailableContracts and
 * GetDefaultAccountCaption to list accounts and show the default account's name.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using Xamarin.Forms;

    /// <summary>
    /// Установка счёта по умолчанию.
    /// </summary>
    public class SetDefaultAccountViewModel : BaseViewModel
    {
        /// <summary>
        /// Страница.
        /// </summary>
        private ICloseViewModelPage _page;

        /// <summary>
        /// Модель представления информации о счетах.
        /// </summary>
        private InfoViewModel _infoVM;

        /// <summary>
        /// Счет для зачислений (иначе для списаний).
        /// </summary>
        private bool _credit;

        /// <summary>
        /// Доступность индикатора ожидания.
        /// </summary>
        private bool _isViIndicator;

        /// <summary>
        /// Выбранный счет.
        /// </summary>
        private ELKeyValueViewModel _selectedContract;

        /// <summary>
        /// Команда "Ввести".
        /// </summary>
        public ICommand EnterCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Команда "Подтвердить".
        /// </summary>
        public ICommand ConfirmCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// credit fixes the direction for the instance's whole life. It picks the texts, the
        /// default used for comparison and the default Enter saves.
        /// </summary>
        public SetDefaultAccountViewModel(ICloseViewModelPage page, InfoViewModel infoVM, bool credit)
        {
            _page = page;
            _infoVM = infoVM;
            _credit = credit;
            this.Contracts = new ObservableCollection<ELKeyValueViewModel>();
            this.EnterCommand = new Command(this.Enter);
            this.IsViIndicator = false;

            // Refresh is async void, so the constructor returns before the list is loaded.
            this.Refresh();
        }

        /// <summary>
        /// Активно ли редактирование полей
        /// </summary>
        public bool IsEditEnable => !this.IsViIndicator;

        /// <summary>
        /// Доступность индикатора ожидания.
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
                    this.OnPropertyChanged(nameof(this.IsViIndicator));
                    // IsEditEnable is derived from this flag, so both notifications go out
                    // together.
                    this.OnPropertyChanged(nameof(this.IsEditEnable));
                }
            }
        }

        /// <summary>
        /// Зачислений или списаний.
        /// </summary>
        private string CreditDebitText => _credit ? "зачислений" : "списаний";

        /// <summary>
        /// Загловок.
        /// </summary>
        public string Caption => "Установка счёта по умолчанию для " + this.CreditDebitText;

        /// <summary>
        /// Подзагловок.
        /// </summary>
        public string Subcaption => "Выберите счёт для " + this.CreditDebitText;

        /// <summary>
        /// Список счетов для выбора.
        /// </summary>
        public ObservableCollection<ELKeyValueViewModel> Contracts
        {
            get;
            private set;
        }

        /// <summary>
        /// Выбранный счет.
        /// </summary>
        public ELKeyValueViewModel SelectedContract
        {
            get
            {
                return _selectedContract;
            }

            set
            {
                if (_selectedContract != value)
                {
                    _selectedContract = value;
                    this.OnPropertyChanged(nameof(this.SelectedContract));
                }
            }
        }

        /// <summary>
        /// Доступные счета.
        /// </summary>
        public static async Task<List<ContractData>> GetAvailableContracts(bool credit)
        {
            // Incoming and outgoing payments go to open deposit, current, credit and card accounts,
            // never to time deposits. The contract filter has no bits for card kinds, so both
            // directions ask for the same accounts.
            return await BankClientService.GetContractsAsync(ContractsFilters.StateOpened | ContractsFilters.TypeDeposit | ContractsFilters.TypeCurrent | ContractsFilters.TypeCredit | ContractsFilters.TypeCard, false);
        }

        /// <summary>
        /// Заголовок по умолчанию
        /// </summary>
        public static async Task<string> GetDefaultAccountCaption(string account, bool credit)
        {
            var contracts = await GetAvailableContracts(credit);
            // The empty-list check comes first, so with no available contracts even a valid
            // account id yields "Нет доступных счетов.".
            if (contracts.Count() == 0)
            {
                return "Нет доступных счетов.";
            }

            if (string.IsNullOrWhiteSpace(account))
            {
                return "Счет не выбран.";
            }

            // A blank id and an id missing from the available contracts both give "Счет не
            // выбран.".
            var contract = contracts.Where(x => x.ReferenceId == account).FirstOrDefault();
            if (contract == null)
            {
                return "Счет не выбран.";
            }

            // The alias is used when present; otherwise the account is masked to characters 1–5
            // and 17–20. For example, "12345678901234567890" becomes "12345*7890", which requires
            // MainAccount to be at least 20 characters long.
            return string.IsNullOrWhiteSpace(contract.Alias) ? contract.MainAccount.Substring(0, 5) + "*" + contract.MainAccount.Substring(16, 4) : contract.Alias;
        }

        /// <summary>
        /// Счет по умолчанию.
        /// </summary>
        private async Task<bool> IsDefaultAccountEquals(string account)
        {
            var info = await BankClientService.GetPersonInfoAsync();
            // Compares against the incoming default when _credit is true, otherwise against the
            // outgoing one.
            var defaultAccount = _credit ? info.DefaultInAccount : info.DefaultOutAccount;
            // A blank default never counts as equal, so when no default is set, any selection
            // counts as a change.
            return !string.IsNullOrWhiteSpace(defaultAccount) && account == defaultAccount;
        }

        /// <summary>
        /// Обновить список счетов.
        /// </summary>
        public async void Refresh()
        {
            try
            {
                // The selection is cleared before the list, so SelectedContract never refers to an
                // item removed from Contracts.
                this.SelectedContract = null;
                this.Contracts.Clear();

                if (!BankClientService.Session.HasAuth)
                {
                    // Without authorization the list stays empty, and the finally still leaves the
                    // indicator off.
                    return;
                }

                this.IsViIndicator = true;

                // The second OrderByDescending becomes the main key, so the list is sorted by
                // ContractType descending. LINQ sorting is stable, so contracts of the same type
                // keep the newest-first order, with undated ones first.
                var list = (await GetAvailableContracts(_credit)).OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue).OrderByDescending(x => x.ContractType);
                foreach (var contract in list)
                {
                    var vm = new ELKeyValueViewModel(
                        contract.ReferenceId,
                        $"{contract.DisposableLimit} {contract.CurrencySymbol} - {(string.IsNullOrWhiteSpace(contract.Alias) ? contract.MainAccount.Substring(0, 5) + "*" + contract.MainAccount.Substring(16, 4) : contract.Alias)}");
                    this.Contracts.Add(vm);

                    // Person info is requested again for every contract. If several keys match,
                    // the last one stays selected.
                    if (await this.IsDefaultAccountEquals(contract.ReferenceId))
                    {
                        this.SelectedContract = vm;
                    }
                }
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                this.IsViIndicator = false;
            }
        }

        /// <summary>
        /// Команда "Ввести".
        /// </summary>
        public async void Enter()
        {
            try
            {
                if (this.SelectedContract == null)
                {
                    throw new Exception("Выберите счёт.");
                }

                // Re-reads person info rather than relying on the item preselected by Refresh.
                if (await this.IsDefaultAccountEquals(this.SelectedContract.Key))
                {
                    throw new Exception("Нет изменений.");
                }

                // The indicator turns on only after both checks pass, so a rejected choice never
                // shows the busy state.
                this.IsViIndicator = true;

                await BankClientService.SetDefaultAccountAsync(this.SelectedContract.Key, _credit);
                await _page?.DisplayAlert(null, "Счет по умолчанию для " + this.CreditDebitText + " установлен.", "OK");
                // The page closes only after the awaited success alert completes. The finally then
                // clears the indicator.
                await _page.OnClose();
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                this.IsViIndicator = false;
            }
        }
    }
}
