/*
 * Lets the user answer an SBPay app link by choosing a debit account and sending the SBPay token
 * registration operation with consent, or by sending a refusal. The constructor starts Initialize,
 * which fills DebitAccounts and preselects the client's default outgoing account. Enter sends
 * consent with the chosen account key, and Decline sends refusal with no account. Both complete
 * the page's TaskView, with the account key or with null. Once _isDone is set, Decline returns at
 * once, so leaving the page after a successful Enter sends no refusal.
 */
using ObvaTo.NorsaTec.Views;
using ObvaTo.VelneLin.Controls;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Подключение счёта к СБПэй по ссылке из приложения СБПэй: выбор счёта списания, согласие или отказ
    /// </summary>
    public class SBPayTokenRegistrationViewModel : FsBasePageViewModel
    {
        private readonly SBPayTokenRegistrationView _page;
        /// <summary>
        /// Passed unchanged to both the consent call in Enter and the refusal call in Decline.
        /// </summary>
        private readonly string _intent;
        private ELKeyValueViewModel _debitAccount;
        /// <summary>
        /// Set by a successful Enter or by the first Decline; after that, Decline returns without
        /// completing TaskView or calling the server.
        /// </summary>
        private bool _isDone;

        public SBPayTokenRegistrationViewModel(SBPayTokenRegistrationView page, string intent)
            : base(page)
        {
            _page = page;
            _intent = intent;
            DebitAccounts = new ObservableCollection<ELKeyValueViewModel>();
            EnterCommand = new Command(Enter);
            // Initialize is async void, so the constructor returns before accounts load, and
            // DebitAccount stays null until it finishes.
            Initialize();
        }

        public ICommand EnterCommand { get; }

        public ObservableCollection<ELKeyValueViewModel> DebitAccounts { get; }

        public ELKeyValueViewModel DebitAccount
        {
            get => _debitAccount;
            set
            {
                if (_debitAccount != value)
                {
                    _debitAccount = value;
                    OnPropertyChanged(nameof(DebitAccount));
                }
            }
        }

        public string SBPayAgreementUrl => BankClientService.ApiState.SBPayAgreementFile;

        public string SbpAgreementUrl => BankClientService.ApiState.SbpAgreementFile;

        /// <summary>
        /// Счета списания, как для Me2Me; по умолчанию выбран счёт списания клиента
        /// </summary>
        private async void Initialize()
        {
            try
            {
                IsVisibleIndicator = true;
                // Accounts are listed by opening date, newest first; a contract with no DateOpen
                // sorts as DateTime.MaxValue and so is placed before all dated ones.
                foreach (var contract in (await SetDefaultAccountViewModel.GetAvailableContracts(false)).OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue))
                {
                    // Text is the disposable limit, the currency symbol, then the alias, or the
                    // short account number when the alias is blank.
                    DebitAccounts.Add(new ELKeyValueViewModel(contract.ReferenceId,
                        $"{contract.DisposableLimit} {contract.CurrencySymbol} - {(string.IsNullOrWhiteSpace(contract.Alias) ? ELFormat.ShortAccount(contract.MainAccount) : contract.Alias)}")
                    { Image = ELContractViewModel.GetIcon(contract.ContractType) });
                }
                var personInfo = await BankClientService.GetPersonInfoAsync();
                // If the default outgoing account is not among the listed contracts, DebitAccount
                // stays null and Enter stops with the "choose an account" message.
                DebitAccount = DebitAccounts.FirstOrDefault(x => x.Key == personInfo.DefaultOutAccount);
            }
            catch (Exception ex)
            {
                // Errors are shown only while the session is authorized; once authorization is
                // lost, the failure passes silently.
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        private async void Enter()
        {
            try
            {
                // Thrown before the indicator turns on, then caught below and shown as an ordinary
                // alert with no server call.
                if (string.IsNullOrWhiteSpace(DebitAccount?.Key))
                    throw new Exception("Выберите счет списания.");
                IsVisibleIndicator = true;
                await BankClientService.SBPayTokenRegistrationOperationSendAsync(_intent, DebitAccount.Key, true);
                // Set before TaskView is completed, so a Decline that follows, such as one on
                // leaving the page, sends nothing.
                _isDone = true;
                _page.TaskView.TrySetResult(DebitAccount.Key);
                // The indicator is hidden before the alert so the spinner does not stay under the
                // message; finally clears it again without effect.
                IsVisibleIndicator = false;
                await _page.DisplayAlert(null, "Счёт подключен к СБПэй.", "OK");
                await _page.OnClose();
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Отказ от подключения (выход со страницы без согласия)
        /// </summary>
        public async Task Decline()
        {
            if (_isDone)
                return;
            _isDone = true;
            // The waiting caller gets null before the refusal is sent, so it gets its result even
            // if the server call fails.
            _page.TaskView.TrySetResult(null);
            try
            {
                await BankClientService.SBPayTokenRegistrationOperationSendAsync(_intent, null, false);
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }
    }
}
