/*
 * Backs the detail page of one existing SBP C2B binding, letting the user change its debit account
 * and name or delete it. The constructor unpacks the selected list item, whose Data must be a
 * BankClientService.C2BBindingData, and keeps both that item and the shared collection it came
 * from. Initialize must be called separately with the key of the currently bound account to load
 * the account list and select that account. Save sends the update and pops the page. Delete
 * removes the binding on the server, shows the final page, then drops the item from the shared
 * collection and refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ObvaTo.VelneLin.Controls;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.Views;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class SbpC2BBindingsDetailViewModel : FsBasePageViewModel
    {
        /// <summary>
        /// Collection the binding item came from; Delete removes the item from it after a
        /// successful server deletion.
        /// </summary>
        private ICollection<ELKeyValueViewModel> source;
        private ELKeyValueViewModel binding;
        private string name;
        private decimal? maxSum;

        private ELKeyValueViewModel _debitAccount;

        public SbpC2BBindingsDetailViewModel(SbpC2BBindingsDetailView page, ICollection<ELKeyValueViewModel> source, ELKeyValueViewModel binding)
            : base(page)
        {
            SaveCommand = new Command(Save);
            DeleteCommand = new Command(Delete);

            this.source = source;
            this.binding = binding;

            // This is a direct cast, so any other Data type makes the constructor throw
            // InvalidCastException.
            var data = (BankClientService.C2BBindingData)binding.Data;
            Binding = data.Binding;

            MerchantName = data.MerchantName;
            MerchantInfo = data.MerchantInfo;
            Name = data.Name;

            DebitAccounts = new ObservableCollection<ELKeyValueViewModel>();
        }

        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }

        public string Binding { get; }
        public string MerchantName { get; }
        public string MerchantInfo { get; }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    base.OnPropertyChanged(nameof(Name));
                }
            }
        }
        public decimal? MaxSum
        {
            get => maxSum;
            set
            {
                if (maxSum != value)
                {
                    maxSum = value;
                    base.OnPropertyChanged(nameof(MaxSum));
                }
            }
        }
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

        /// <summary>
        /// Not called by the constructor; the caller passes the key of the account the binding
        /// currently uses.
        /// </summary>
        public async void Initialize(string contract)
        {
            try
            {
                IsVisibleIndicator = true;

                var availableContracts = await SetDefaultAccountViewModel.GetAvailableContracts(false);
                // Same ordering and masking as the other account lists: undated contracts come
                // first, and without an alias "12345678901234567890" shows as "12345*7890". A main
                // account shorter than 20 characters throws into the catch.
                foreach (var contract_i in availableContracts.OrderByDescending(c => c.DateOpen ?? DateTime.MaxValue))
                {
                    var itemVM = new ELKeyValueViewModel(contract_i.ReferenceId,
                        string.IsNullOrWhiteSpace(contract_i.Alias)
                        ? $"{contract_i.MainAccount.Substring(0, 5)}*{contract_i.MainAccount.Substring(16, 4)}"
                        : contract_i.Alias)
                    { Image = ELContractViewModel.GetIcon(contract_i.ContractType) };
                    DebitAccounts.Add(itemVM);
                }
                DebitAccount = DebitAccounts.FirstOrDefault(x => x.Key == contract);

                // A missing match leaves DebitAccount null, so Save refuses until the user picks
                // an account.
                if (DebitAccount == null)
                    await Page.DisplayAlert(null, "Текущий привязанный счет не найден!", "OK");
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

        private async void Save()
        {
            try
            {
                // The indicator is raised before validation, and the finally hides it again when
                // validation throws.
                IsVisibleIndicator = true;

                if (string.IsNullOrWhiteSpace(DebitAccount?.Key))
                    throw new Exception("Выберите счет списания.");

                // Only the binding id, account key and Name are sent; the two trailing arguments
                // are null.
                await BankClientService.C2BBindings.UpdateC2BBinding(Binding, DebitAccount.Key, Name, null, null);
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

        private async void Delete()
        {
            try
            {
                IsVisibleIndicator = true;
                await BankClientService.C2BBindings.DeleteC2BBinding(Binding);

                // Reached only after the server deletion returns without error; a failed request
                // goes to the catch and leaves the list unchanged.
                var page = new SbpC2BBindingsFinalView(null, Name, MerchantName, MerchantInfo, SbpC2BBindingsFinalView.State.Deleted);
                await Page.Navigation.PushAsync(page, false);
                // Waits for the final page to finish before touching the list, so the item
                // disappears only once the user comes back from it.
                await page.Waiting.Task;

                // The item is removed and the list refreshed before the pop, so the previous page
                // shows the list without it.
                source.Remove(binding);
                (Page as SbpC2BBindingsDetailView).List.DelayRefresh();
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
