/*
 * Backs the page that lets the user allow a given bank to pull money from their accounts through
 * SBP Me2Me requests. The constructor stores the bank id, an optional bank name and a flag for
 * arriving after an accepted draft, then starts Initialize. Initialize resolves a missing bank
 * name, builds the explanatory Text, fills DebitAccounts with balances, preselects the default
 * outgoing account and loads the SBP switches. Accept, bound to AcceptCommand and also public,
 * saves the chosen account as default and sends the updated list of accepted banks with the
 * incoming-transfer switch. It then pops the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ObvaTo.VelneLin.Controls;
using ObvaTo.VelneLin.Services;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class SbpMe2MeAcceptBankViewModel : FsBasePageViewModel
    {
        private string bankId;
        private string bankName;
        /// <summary>
        /// When true, the SBP switches start from InfoViewModel.Current when it exists, and Accept
        /// leaves that shared model unchanged.
        /// </summary>
        private bool isAfterAcceptedDraft;
        private string text;
        private ELKeyValueViewModel debitAccount;

        public SbpMe2MeAcceptBankViewModel(ContentPage page, string bankId, string bankName, bool isAfterAcceptedDraft = false)
            : base(page)
        {
            AcceptCommand = new Command(Accept);
            this.bankId = bankId;
            this.bankName = bankName;
            this.isAfterAcceptedDraft = isAfterAcceptedDraft;

            DebitAccounts = new ObservableCollection<ELKeyValueViewModel>();
            SbpEnabling = new SbpEnablingViewModel(false);
            // Initialize is async void, so the constructor returns before any data is loaded.
            Initialize();
        }

        public ICommand AcceptCommand { get; }
        public string Text
        {
            get => text;
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }
        public ELKeyValueViewModel DebitAccount
        {
            get => debitAccount;
            set
            {
                if (debitAccount != value)
                {
                    debitAccount = value;
                    OnPropertyChanged(nameof(DebitAccount));
                }
            }
        }
        public ObservableCollection<ELKeyValueViewModel> DebitAccounts { get; }
        public SbpEnablingViewModel SbpEnabling { get; }
        public string TarifsUrl => BankClientService.ApiState.TarifsFile;

        private async void Initialize()
        {
            try
            {
                try
                {
                    IsVisibleIndicator = true;

                    if (string.IsNullOrWhiteSpace(bankName))
                    {
                        // Runs only when no name was passed. If the bank id is not in the returned
                        // list, the name stays null and the text shows nothing in its place.
                        var banksResult = await BankClientService.GetSbpAcceptedPullBanksAsync();
                        var banks = banksResult.ListObjects;
                        bankName = banks.Where(x => x["BankId"] == bankId).Select(x => x["BankName"]).FirstOrDefault();
                    }
                    Text = $"Денежные средства будут списываться по Вашим запросам из {bankName} без подтверждения";

                    var availableContracts = await SetDefaultAccountViewModel.GetAvailableContracts(false);
                    foreach (var contract in availableContracts.OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue))
                    {
                        // Each label combines the disposable limit, the currency symbol and the
                        // alias or masked account. For example, a limit of 1500 and the unaliased
                        // account "12345678901234567890" give "1500 ₽ - 12345*7890"; a main
                        // account shorter than 20 characters throws into the catch.
                        var itemVM = new ELKeyValueViewModel(contract.ReferenceId,
                            $"{contract.DisposableLimit} {contract.CurrencySymbol} - {(string.IsNullOrWhiteSpace(contract.Alias) ? $"{contract.MainAccount.Substring(0, 5)}*{contract.MainAccount.Substring(16, 4)}" : contract.Alias)}")
                        { Image = ELContractViewModel.GetIcon(contract.ContractType) };
                        DebitAccounts.Add(itemVM);
                    }

                    var personInfo = await BankClientService.GetPersonInfoAsync();
                    // Null when the default outgoing account is not listed, and Accept then
                    // rejects the choice.
                    DebitAccount = DebitAccounts.FirstOrDefault(x => x.Key == personInfo.DefaultOutAccount);

                    // After an accepted draft the flags come from InfoViewModel.Current (set by
                    // the draft) rather than person info, when the profile has been opened.
                    if (isAfterAcceptedDraft && InfoViewModel.Current != null)
                    {
                        // Resetting the cache here makes later person-info reads load fresh data
                        // after the draft.
                        BankClientService.PersonInfoCacheReset();
                        SbpEnabling.Update(InfoViewModel.Current.IsSbpEnableIn, InfoViewModel.Current.IsSbpEnableOut);
                    }
                    else
                        SbpEnabling.Update(personInfo);
                }
                catch (Exception ex)
                {
                    if (BankClientService.Session.HasAuth)
                        await Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        public async void Accept()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(DebitAccount?.Key))
                    throw new Exception("Выберите счет списания.");

                // The outgoing-consent check runs before the indicator is raised and before any
                // request is sent.
                SbpEnabling.CheckSbpOut();

                IsVisibleIndicator = true;

                // The chosen account is saved as the default first, because the later requests do
                // not carry the account.
                await BankClientService.SetDefaultAccountAsync(DebitAccount.Key, false);
                var sbpBanksResult = await BankClientService.GetSbpAcceptedPullBanksAsync();
                var banks = sbpBanksResult.ListObjects;
                // Keeps every bank already flagged Me2MeAcceptedBank "1" and adds this bankId, but
                // only if that id appears in the returned list. The resulting array is sent
                // together with the incoming switch.
                var sbpAcceptedBanks = banks.Where(bank => bank["Me2MeAcceptedBank"] == "1" || bank["BankId"] == bankId).Select(bank => bank["BankId"]).ToArray();
                await BankClientService.SetSbpAcceptedPullBanksAsync(sbpAcceptedBanks, SbpEnabling.IsSbpInToggled);

                BankClientService.PersonInfoCacheReset();
                // Skipped after an accepted draft, where the shared flags were the source of the
                // switches in the first place.
                if (InfoViewModel.Current != null && !isAfterAcceptedDraft)
                {
                    InfoViewModel.Current.IsSbpEnableIn = SbpEnabling.IsSbpInToggled;
                    InfoViewModel.Current.IsSbpEnableOut = SbpEnabling.IsSbpOutToggled;
                }

                // The page pops only after every request has succeeded; any failure leaves it open
                // and shows an alert.
                await Page.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                    await Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
    }
}
