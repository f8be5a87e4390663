/*
 * Drives the page where the user agrees to or refuses an SBP C2B binding request. The request's
 * operation id, redirect URL and merchant texts arrive in the data dictionary. The constructor
 * reads those values and starts Initialize, which fills DebitAccounts from the available
 * contracts, preselects the profile's default outgoing account and loads the SBP consent switches.
 * EnterCommand runs Accept, which validates the choice and calls BindingProcessing(true); Decline
 * calls it with false. BindingProcessing sends the answer, pushes the final result page and
 * finishes only when that page's Waiting task completes, so Accept pops this page only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaTo.VelneLin.Controls;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.Views;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class SbpC2BBindingsAccountBindingViewModel : FsBasePageViewModel
    {
        /// <summary>
        /// Operation id from the "sbpID" entry, sent back unchanged with the accept or decline
        /// answer.
        /// </summary>
        private string sbpOperationId;
        /// <summary>
        /// Passed through to the final result page; null when the dictionary has no "redirectUrl"
        /// entry.
        /// </summary>
        private string redirectUrl;

        private ELKeyValueViewModel _debitAccount;

        public SbpC2BBindingsAccountBindingViewModel(ContentPage page, Dictionary<string, string> data) : base(page)
        {
            EnterCommand = new Command(Accept);

            // TryGetValue leaves the out variable null for a missing key, so each absent entry
            // yields a null field or property rather than an exception.
            data.TryGetValue("sbpID", out string id);
            this.sbpOperationId = id;

            data.TryGetValue("redirectUrl", out string redirectUrl);
            this.redirectUrl = redirectUrl;

            data.TryGetValue("subscriptionComment", out string merchantInfo); //Комментарий при создани подписки
            MerchantInfo = merchantInfo;

            data.TryGetValue("bankName", out string bankName); //Наименование банка получателя
            BankName = bankName;

            data.TryGetValue("receiverName", out string legalName); //Получатель (Мерчант), далее используем как Юридическое наименование обслуживающей организации для банка
            LegalName = legalName;

            data.TryGetValue("merchantName", out string merchantName); //Наименование Мерчанта, далее используем как назначение получателя
            MerchantName = merchantName;

            DebitAccounts = new ObservableCollection<ELKeyValueViewModel>();
            // The switch states are filled in later by Update once person info has loaded in
            // Initialize.
            SbpEnabling = new SbpEnablingViewModel(false);
            // Initialize is async void, so the constructor returns before the lists are loaded,
            // and Initialize reports its own errors by alert.
            Initialize();
        }

        public ICommand EnterCommand { get; }

        public string BankName { get; }
        public string LegalName { get; }
        public string MerchantName { get; }
        public string MerchantInfo { get; }

        public ELKeyValueViewModel DebitAccount
        {
            get => _debitAccount;
            set
            {
                if (_debitAccount != value)
                {
                    _debitAccount = value;
                    base.OnPropertyChanged(nameof(DebitAccount));
                }
            }
        }
        public ObservableCollection<ELKeyValueViewModel> DebitAccounts { get; }
        public SbpEnablingViewModel SbpEnabling { get; }

        private async void Initialize()
        {
            try
            {
                try
                {
                    IsVisibleIndicator = true;

                    var availableContracts = await SetDefaultAccountViewModel.GetAvailableContracts(false);
                    // Contracts with no DateOpen sort as DateTime.MaxValue and so come first; the
                    // rest follow newest first.
                    foreach (var contract in availableContracts.OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue))
                    {
                        // Without an alias the label masks the main account as its first five
                        // characters, an asterisk and the characters at positions 16 to 19, so
                        // "12345678901234567890" shows as "12345*7890". An account shorter than 20
                        // characters throws here and lands in the catch below, leaving the list
                        // partly filled.
                        var itemVM = new ELKeyValueViewModel(contract.ReferenceId,
                            string.IsNullOrWhiteSpace(contract.Alias)
                            ? $"{contract.MainAccount.Substring(0, 5)}*{contract.MainAccount.Substring(16, 4)}"
                            : contract.Alias)
                        { Image = ELContractViewModel.GetIcon(contract.ContractType) };
                        DebitAccounts.Add(itemVM);
                    }

                    var personInfo = await BankClientService.GetPersonInfoAsync();
                    // Stays null when the default outgoing account is not among the listed
                    // contracts, and Accept then rejects the choice.
                    DebitAccount = DebitAccounts.FirstOrDefault(x => x.Key == personInfo.DefaultOutAccount);
                    SbpEnabling.Update(personInfo);
                }
                catch (Exception ex)
                {
                    // Alerts are shown only while the session is authenticated.
                    if (BankClientService.Session.HasAuth)
                        await Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                // The outer finally hides the indicator even if showing the alert itself fails.
                IsVisibleIndicator = false;
            }
        }

        private async void Accept()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(DebitAccount?.Key))
                    throw new Exception("Выберите счет списания.");

                // Outgoing consent must be on, while incoming consent is optional and is passed on
                // as IsSbpInToggled.
                if (!SbpEnabling.IsSbpOutToggled)
                    throw new Exception("Необходимо предоставить согласие на исходящие переводы.");

                // BindingProcessing handles its own request errors and still shows the final page.
                // This pop therefore runs after the final page's Waiting task completes, whatever
                // the outcome.
                await BindingProcessing(true);
                await Page.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                    await Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }

        /// <summary>
        /// Returns the task so the caller can await the whole decline flow, including the final
        /// page.
        /// </summary>
        public Task Decline()
        {
            return BindingProcessing(false);
        }

        private async Task BindingProcessing(bool success)
        {
            try
            {
                IsVisibleIndicator = true;

                // DebitAccount may be null when declining, and its key is then sent as null.
                await BankClientService.C2BBindings.SetC2BBinding(sbpOperationId, success, SbpEnabling.IsSbpInToggled, null, DebitAccount?.Key,
                    MerchantName, MerchantName, MerchantInfo, null);

                if (success)
                {
                    // Person info is re-read after the cache reset so the SBP flags reflect the
                    // new binding. The shared InfoViewModel is updated only if one exists.
                    BankClientService.PersonInfoCacheReset();
                    var personInfo = await BankClientService.GetPersonInfoAsync();
                    if (InfoViewModel.Current != null)
                    {
                        InfoViewModel.Current.IsSbpEnableIn = personInfo.EnableSbpIn;
                        InfoViewModel.Current.IsSbpEnableOut = personInfo.EnableSbpOut;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed request turns the final page into the Declined state even when the
                // caller asked for success.
                success = false;
                if (BankClientService.Session.HasAuth)
                    await Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
            // Runs after the finally, so the indicator is already hidden when the final page
            // appears.
            var page = new SbpC2BBindingsFinalView(redirectUrl, MerchantName, MerchantName, MerchantInfo, success ? SbpC2BBindingsFinalView.State.Accepted : SbpC2BBindingsFinalView.State.Declined);
            await Page.Navigation.PushAsync(page, false);
            // Completes only when the final page finishes its Waiting task, holding Accept's or
            // the caller's await until then.
            await page.Waiting.Task;
        }
    }
}
