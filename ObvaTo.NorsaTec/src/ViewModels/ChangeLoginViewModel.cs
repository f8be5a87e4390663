/*
 * Checks a new alternative login against three rules shown live as icons, then saves it through
 * the bank client service and closes the page. Each Alias change re-announces the three icon
 * properties, and Enter re-checks the same rules before any request, so the icons and the save
 * step use the same tests.
 */
using ObvaTo.VelneLin.Services;
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Смена альтернативного логина с проверкой требований к нему
    /// </summary>
    public class ChangeLoginViewModel : BaseViewModel
    {
        private readonly ICloseViewModelPage _page;
        private readonly string _oldAlias;
        private string _alias = string.Empty;
        private bool _isVisibleIndicator;

        public ChangeLoginViewModel(ICloseViewModelPage page, string alias)
        {
            _page = page;
            // A null current login becomes empty, so the same-login rule then only requires a
            // non-empty value.
            _oldAlias = alias ?? string.Empty;
            EnterCommand = new Command(Enter);
        }

        public ICommand EnterCommand { get; }

        /// <summary>
        /// Новый логин
        /// </summary>
        public string Alias
        {
            get => _alias;
            set
            {
                if (_alias != value)
                {
                    // Null is stored as empty so the rule checks never see null.
                    _alias = value ?? string.Empty;
                    OnPropertyChanged(nameof(Alias));
                    OnPropertyChanged(nameof(ImagePrLength));
                    OnPropertyChanged(nameof(ImagePrNoOther));
                    OnPropertyChanged(nameof(ImagePrSameLogin));
                }
            }
        }

        public bool IsVisibleIndicator
        {
            get => _isVisibleIndicator;
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged(nameof(IsVisibleIndicator));
                }
            }
        }

        public string ImagePrLength => IsPrLength() ? "succes_small.png" : "error_small.png";

        public string ImagePrNoOther => IsPrNoOther() ? "succes_small.png" : "error_small.png";

        public string ImagePrSameLogin => IsPrSameLogin() ? "succes_small.png" : "error_small.png";

        private bool IsPrLength() => Alias.Length >= 3;

        /// <summary>
        /// Zero or more ASCII letters, digits, underscores or hyphens: "ab-c" passes and "ab c"
        /// fails on the space. The empty string passes here, so the length rule is what rejects it.
        /// </summary>
        private bool IsPrNoOther() => Regex.IsMatch(Alias, "^[A-Za-z0-9_-]*$");

        /// <summary>
        /// Case is ignored, so changing "Login" to "LOGIN" fails this rule.
        /// </summary>
        private bool IsPrSameLogin() => !string.IsNullOrEmpty(Alias) && !string.Equals(Alias, _oldAlias, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Сохранить логин; вход по ПИН-коду продолжает работать, если последним входили по старому логину
        /// </summary>
        private async void Enter()
        {
            if (IsVisibleIndicator)
                return;
            try
            {
                // A failed rule is thrown as an ordinary exception so it reaches the same alert as
                // a server error; that alert appears only while the session has auth.
                if (!IsPrLength() || !IsPrNoOther() || !IsPrSameLogin())
                    throw new Exception("Логин не соответствует требованиям.");

                IsVisibleIndicator = true;
                await BankClientService.ChangeLoginAsync(Alias);
                // The cached person info is reset after the change, and the stored last login is
                // replaced only when it equals the old one: a saved "abc" becomes the new login
                // only if "abc" was the old login.
                BankClientService.PersonInfoCacheReset();
                if (!string.IsNullOrEmpty(_oldAlias) && SettingService.LastLogin == _oldAlias)
                {
                    SettingService.LastLogin = Alias;
                    SettingService.SaveSettings();
                }
                // Cleared before the success alert and page close; finally clears it again on the
                // error path.
                IsVisibleIndicator = false;
                await _page.DisplayAlert(null, "Логин изменён.", "OK");
                await _page.OnClose();
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }
    }
}
