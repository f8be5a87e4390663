/*
 * Shows an SBP request to transfer money to oneself and lets the user pick the debit account and
 * the SBP permission toggles before confirming. The constructor unpacks the server command into
 * the fixed bank and amount fields. It then starts Initialize without awaiting it; Initialize
 * loads the debit accounts and preselects the person's default outgoing account. Accept checks the
 * choice, writes the answer into Response, copies the toggles to InfoViewModel.Current and closes
 * the page. Response stays "Cancel" unless Accept gets as far as building it.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using ObvaTo.VelneLin.Controls;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using ObvaTo.NorsaTec.Views;
    using Xamarin.Forms;

    /// <summary>
    /// Перевод себе через СБП: подтверждение запроса с выбором счета списания.
    /// </summary>
    public class SbpMe2MeAcceptDraftViewModel : FsBasePageViewModel
    {
        /// <summary>
        /// Результат подтверждения.
        /// </summary>
        public string Response;

        /// <summary>
        /// Выбранный счет списания.
        /// </summary>
        private ELKeyValueViewModel debitAccount;

        /// <summary>
        /// sc.Message must hold at least four '|'-separated parts: bank id, logo path, sum and
        /// tariff. With fewer parts the indexing below throws out of the constructor.
        /// </summary>
        public SbpMe2MeAcceptDraftViewModel(ContentPage page, ServerCommandData sc)
            : base(page)
        {
            this.AcceptCommand = new Command(this.Accept);
            // Starts as "Cancel", so leaving without a successful Accept keeps this answer.
            this.Response = "Cancel";
            this.BankName = sc.Caption;
            var b = sc.Message.Split('|');
            this.BankId = b[0];
            this.BankLogo = BankClientService.PrepareHttpLink(b[1]);
            // Commas become dots, so "150,50" and "150.50" both parse as 150.50 under the
            // invariant culture. AllowDecimalPoint alone rejects signs, spaces and group
            // separators, and a failed parse leaves sum at 0, which is then shown.
            decimal.TryParse(b[2].Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal sum);
            this.Sum = sum;
            decimal.TryParse(b[3].Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal tariff);
            this.Tariff = tariff;

            this.DebitAccounts = new ObservableCollection<ELKeyValueViewModel>();

            this.SbpEnabling = new SbpEnablingViewModel(false);

            // Initialize is async void, so the constructor returns before the accounts load, and a
            // failure there is only reported through its alert.
            this.Initialize();
        }

        /// <summary>
        /// Подтвердить.
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Наименование банка получателя.
        /// </summary>
        public string BankName { get; }

        /// <summary>
        /// Идентификатор банка получателя.
        /// </summary>
        public string BankId { get; }

        /// <summary>
        /// Логотип банка получателя.
        /// </summary>
        public string BankLogo { get; }

        /// <summary>
        /// Сумма.
        /// </summary>
        public decimal Sum { get; }

        /// <summary>
        /// Тариф.
        /// </summary>
        public decimal Tariff { get; }

        /// <summary>
        /// Валюта.
        /// </summary>
        public string CurrencySymbol => ContractData.CurrencyCharCodeToSymbol("RUR");

        /// <summary>
        /// Файл с тарифами по продуктам.
        /// </summary>
        public string TarifsUrl => BankClientService.ApiState.TarifsFile;

        /// <summary>
        /// Выбранный счет списания.
        /// </summary>
        public ELKeyValueViewModel DebitAccount
        {
            get
            {
                return this.debitAccount;
            }

            set
            {
                if (this.debitAccount != value)
                {
                    this.debitAccount = value;
                    this.OnPropertyChanged(nameof(this.DebitAccount));
                }
            }
        }

        /// <summary>
        /// Список счетов списания.
        /// </summary>
        public ObservableCollection<ELKeyValueViewModel> DebitAccounts { get; }

        /// <summary>
        /// Разрешения на прием/списание через СБП.
        /// </summary>
        public SbpEnablingViewModel SbpEnabling { get; }

        // Инициализация.
        private async void Initialize()
        {
            try
            {
                // Contracts are listed newest first. A missing DateOpen counts as
                // DateTime.MaxValue, so undated contracts come before all dated ones.
                foreach (var contract in (await SetDefaultAccountViewModel.GetAvailableContracts(false)).OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue))
                {
                    // The label reads "limit symbol - name". The name is the alias, or without one
                    // the account masked to characters 1–5 and 17–20, e.g. "12345678901234567890"
                    // gives "12345*7890". The mask needs MainAccount to be at least 20 characters
                    // long.
                    var vm = new ELKeyValueViewModel(
                        contract.ReferenceId,
                        $"{contract.DisposableLimit} {contract.CurrencySymbol} - {(string.IsNullOrWhiteSpace(contract.Alias) ? contract.MainAccount.Substring(0, 5) + "*" + contract.MainAccount.Substring(16, 4) : contract.Alias)}")
                    {
                        Image = ELContractViewModel.GetIcon(contract.ContractType)
                    };
                    this.DebitAccounts.Add(vm);
                }

                var personInfo = await BankClientService.GetPersonInfoAsync();
                // With no key matching the default outgoing account, DebitAccount stays null and
                // Accept asks the user to choose.
                this.DebitAccount = this.DebitAccounts.FirstOrDefault(x => x.Key == personInfo.DefaultOutAccount);
                this.SbpEnabling.Update(personInfo);
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await this.Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
        }

        // Подтвердить.
        private async void Accept()
        {
            try
            {
                // A null DebitAccount and a blank key both stop here, before anything else
                // changes.
                if (string.IsNullOrWhiteSpace(this.DebitAccount?.Key))
                {
                    throw new Exception("Выберите счет списания.");
                }

                // Runs before Response is built, so an exception from it leaves Response at
                // "Cancel" and the page open.
                this.SbpEnabling.CheckSbpOut();

                // Response becomes "key|1" or "key|0", where the second part is the incoming SBP
                // toggle, e.g. "ABC|1".
                this.Response = string.Join("|", this.DebitAccount.Key, this.SbpEnabling.IsSbpInToggled ? "1" : "0");
                BankClientService.PersonInfoCacheReset();

                // The SBP flags are copied only when a current InfoViewModel exists, so it shows
                // the values just confirmed.
                if (InfoViewModel.Current != null)
                {
                    InfoViewModel.Current.IsSbpEnableIn = this.SbpEnabling.IsSbpInToggled;
                    InfoViewModel.Current.IsSbpEnableOut = this.SbpEnabling.IsSbpOutToggled;
                }

                // The page must be a SbpMe2MeAcceptDraftView, because its OnClose is what ends the
                // dialog.
                await (this.Page as SbpMe2MeAcceptDraftView).OnClose();
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await this.Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
        }
    }
}
