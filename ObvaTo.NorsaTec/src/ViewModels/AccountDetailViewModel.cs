/*
 * Loads one contract's transfer details from the bank client service and exposes them as read-only
 * bindable fields, plus a text summary for the platform share sheet. The constructor starts
 * Refresh without awaiting it, so the fields read from an empty AccountDetailData until the
 * request returns and the notifications fire. IsViIndicator is on during the load, and IsEditable
 * is its inverse.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using Xamarin.Essentials;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Реквизиты счёта для перевода на него; ими можно поделиться
    /// </summary>
    public class AccountDetailViewModel : BaseViewModel
    {
        private readonly IBaseViewModelPage _page;
        private readonly ContractData _contract;
        /// <summary>
        /// Starts as an empty object so the getters never dereference null before the first load,
        /// and a failed load leaves it unchanged.
        /// </summary>
        private AccountDetailData _detail = new AccountDetailData();
        private bool _isViIndicator;

        public AccountDetailViewModel(IBaseViewModelPage page, ContractData contract)
        {
            _page = page;
            _page.Title = "Реквизиты";
            _contract = contract;
            Refresh();
        }

        public string RecepientName => _detail.RecepientName;

        public string Rs => _detail.Rs;

        public string BankName => _detail.BankName;

        public string Bik => _detail.Bik;

        public string Ks => _detail.Ks;

        public string Inn => _detail.Inn;

        /// <summary>
        /// Only non-whitespace text counts, so an Inn of spaces is hidden on the page and left out
        /// of the shared text.
        /// </summary>
        public bool IsInnVisible => !string.IsNullOrWhiteSpace(_detail.Inn);

        public string Kpp => _detail.Kpp;

        public bool IsViIndicator
        {
            get => _isViIndicator;
            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }

        public bool IsEditable => !_isViIndicator;

        /// <summary>
        /// Notifications are raised only after _detail is replaced, so a failed request keeps the
        /// earlier values. A null contract Id throws on Value and takes the same catch path; the
        /// alert is skipped when the session has no auth, and finally clears the indicator in each
        /// case.
        /// </summary>
        private async void Refresh()
        {
            try
            {
                IsViIndicator = true;
                _detail = await BankClientService.GetAccountDetailAsync(_contract.Id.Value);
                OnPropertyChanged(nameof(RecepientName));
                OnPropertyChanged(nameof(Rs));
                OnPropertyChanged(nameof(BankName));
                OnPropertyChanged(nameof(Bik));
                OnPropertyChanged(nameof(Ks));
                OnPropertyChanged(nameof(Inn));
                OnPropertyChanged(nameof(IsInnVisible));
                OnPropertyChanged(nameof(Kpp));
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
            }
        }

        /// <summary>
        /// Поделиться реквизитами текстом
        /// </summary>
        public async void ShareAccountDetail()
        {
            // Inn and Kpp lines are added only when present: with no Inn but a Kpp, the text ends
            // with the Ks line followed by the Kpp line.
            string text = $"Получатель: {RecepientName}\nСчёт: {Rs}\nБанк: {BankName}\nБИК: {Bik}\nКорр. счёт: {Ks}"
                + (IsInnVisible ? $"\nИНН: {Inn}" : string.Empty)
                + (string.IsNullOrWhiteSpace(Kpp) ? string.Empty : $"\nКПП: {Kpp}");
            try
            {
                await Share.RequestAsync(new ShareTextRequest { Title = "Реквизиты счёта", Text = text });
            }
            catch (Exception exp)
            {
                // Share errors are shown whatever the session state, unlike the load path.
                await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
        }
    }
}
