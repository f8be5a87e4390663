/*
 * Backs the profile and settings screen. The constructor registers the instance as Current, builds
 * the alias commands and starts a server refresh that fills the person data, avatar, alias buffer
 * and SBP switches. Profile fields read from the last PersonInfoData, while the PIN, biometric,
 * closed-contract and push switches read and write SettingService directly. Alias editing works on
 * TempAlias and copies the value into the person data only after the server accepts it. Changing
 * the avatar uploads the photo, drops the cached person info and reloads.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Профиль и настройки клиента
    /// </summary>
    public class InfoViewModel : BaseViewModel
    {
        private readonly IBaseViewModelPage _page;
        /// <summary>
        /// Starts empty so the bound profile properties have an object to read before the first
        /// refresh completes.
        /// </summary>
        private PersonInfoData _person = new PersonInfoData();
        private ImageSource _personAvatar = "profile.png";
        private bool _isSettings;
        private bool _aliasEditMode;
        /// <summary>
        /// Edit buffer for the alias. It is reset from Alias on cancel, after each refresh and at
        /// the end of every save attempt.
        /// </summary>
        private string _tempAlias;
        private bool _isVisibleIndicator;
        private bool _isSbpEnableIn;
        private bool _isSbpEnableOut;

        public InfoViewModel(IBaseViewModelPage page)
        {
            _page = page;
            // The SBP screens opened from the profile update its switches through Current.
            Current = this;
            AliasSaveCommand = new Command(AliasSave);
            // Cancel discards the typed text by copying the saved alias back, then leaves edit
            // mode.
            AliasCancelCommand = new Command(() => { TempAlias = Alias; AliasEditMode = false; });
            // Read once here, because the property has no setter.
            IsViBiometricId = PlatformService.BiometricGetStatus() != BiometricIdStatus.None;
            // Not awaited: the constructor returns before the data arrives, and the fields fill in
            // later through change notifications.
            Refresh();
        }

        /// <summary>
        /// Последний открытый профиль
        /// </summary>
        public static InfoViewModel Current { get; private set; }

        public ICommand AliasSaveCommand { get; }

        public ICommand AliasCancelCommand { get; }

        public ImageSource PersonAvatar
        {
            get => _personAvatar;
            private set
            {
                _personAvatar = value;
                OnPropertyChanged(nameof(PersonAvatar));
            }
        }

        public string PersonFIO => _person.FIO;

        public string PersonLogin => _person.Login;

        public string MobileTel => _person.MobileTel;

        public string RegAddress => _person.RegAddress;

        public string EMail => _person.EMail;

        /// <summary>
        /// Альтернативный логин
        /// </summary>
        public string Alias => _person.Alias;

        public string TempAlias
        {
            get => _tempAlias;
            set
            {
                if (_tempAlias != value)
                {
                    _tempAlias = value;
                    OnPropertyChanged(nameof(TempAlias));
                }
            }
        }

        public bool AliasEditMode
        {
            get => _aliasEditMode;
            private set
            {
                if (_aliasEditMode != value)
                {
                    _aliasEditMode = value;
                    OnPropertyChanged(nameof(AliasEditMode));
                    // AliasViewMode is derived from the same field, so both properties are
                    // announced together.
                    OnPropertyChanged(nameof(AliasViewMode));
                }
            }
        }

        public bool AliasViewMode => !_aliasEditMode;

        /// <summary>
        /// Вкладка "Настройки" (иначе "Профиль")
        /// </summary>
        public bool IsSettings
        {
            get => _isSettings;
            set
            {
                if (_isSettings != value)
                {
                    _isSettings = value;
                    OnPropertyChanged(nameof(IsSettings));
                    OnPropertyChanged(nameof(IsNotSettings));
                }
            }
        }

        public bool IsNotSettings => !_isSettings;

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

        public bool UsePinCode
        {
            get => SettingService.UsePin;
            set
            {
                SettingService.UsePin = value;
                // Written straight to SettingService. Unlike IsPushConfirm, this setter does not
                // call SaveSettings.
                OnPropertyChanged(nameof(UsePinCode));
            }
        }

        /// <summary>
        /// На устройстве есть биометрия
        /// </summary>
        public bool IsViBiometricId { get; }

        public bool UseBiometricId
        {
            get => SettingService.UseBiometricId;
            set
            {
                SettingService.UseBiometricId = value;
                OnPropertyChanged(nameof(UseBiometricId));
            }
        }

        public bool ShowClosedContracts
        {
            get => SettingService.ShowClosedContracts;
            set
            {
                SettingService.ShowClosedContracts = value;
                OnPropertyChanged(nameof(ShowClosedContracts));
            }
        }

        /// <summary>
        /// Подтверждение операций push-уведомлением
        /// </summary>
        public bool IsPushConfirm
        {
            get => SettingService.IsPushEnabled;
            set
            {
                SettingService.IsPushEnabled = value;
                SettingService.SaveSettings();
                OnPropertyChanged(nameof(IsPushConfirm));
            }
        }

        public bool IsSbpEnableIn
        {
            get => _isSbpEnableIn;
            set
            {
                // These setters notify even when the value is unchanged. Each one also announces
                // IsViSbp, which depends on both flags.
                _isSbpEnableIn = value;
                OnPropertyChanged(nameof(IsSbpEnableIn));
                OnPropertyChanged(nameof(IsViSbp));
            }
        }

        public bool IsSbpEnableOut
        {
            get => _isSbpEnableOut;
            set
            {
                _isSbpEnableOut = value;
                OnPropertyChanged(nameof(IsSbpEnableOut));
                OnPropertyChanged(nameof(IsViSbp));
            }
        }

        /// <summary>
        /// Банк по умолчанию и запросы из других банков настраиваются, когда переводы СБП разрешены
        /// </summary>
        public bool IsViSbp => _isSbpEnableIn || _isSbpEnableOut;

        /// <summary>
        /// Разрешение переводов СБП есть, если сервер знает эту операцию
        /// </summary>
        public bool IsViSbpAgree => !string.IsNullOrWhiteSpace(BankClientService.ApiState.OperationCodeOfSetSbpEnable);

        /// <summary>
        /// Перечитать данные клиента
        /// </summary>
        public async void Refresh()
        {
            // Without an authenticated session nothing is requested, and the current values stay.
            if (!BankClientService.Session.HasAuth)
                return;
            try
            {
                IsVisibleIndicator = true;
                _person = await BankClientService.GetPersonInfoAsync();
                // An empty avatar falls back to the default profile picture, as on the home page.
                string avatar = _person.Avatar;
                // The lambda decodes the base64 text each time the image source opens its stream,
                // not at this point.
                PersonAvatar = string.IsNullOrEmpty(avatar) ? "profile.png" : ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(avatar)));
                // TempAlias follows the fresh alias so the edit box starts from the server value.
                TempAlias = Alias;
                IsSbpEnableIn = _person.EnableSbpIn;
                IsSbpEnableOut = _person.EnableSbpOut;
                // These properties read _person, which was replaced as a whole, so each one needs
                // its own notification. The settings switches are included so the view rereads
                // SettingService.
                OnPropertyChanged(nameof(PersonFIO));
                OnPropertyChanged(nameof(PersonLogin));
                OnPropertyChanged(nameof(MobileTel));
                OnPropertyChanged(nameof(RegAddress));
                OnPropertyChanged(nameof(EMail));
                OnPropertyChanged(nameof(Alias));
                OnPropertyChanged(nameof(UsePinCode));
                OnPropertyChanged(nameof(UseBiometricId));
                OnPropertyChanged(nameof(IsViSbpAgree));
            }
            catch (Exception exp)
            {
                // The error is shown only if the session is still authenticated when the failure
                // happens.
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Сохранить выбранное фото аватаром клиента; главный экран и "Ещё" перечитывают его
        /// </summary>
        public async Task ChangeAvatar(MediaFile file)
        {
            // There is no catch here. An upload failure propagates to the caller after the
            // indicator is hidden, and the refresh and message below are skipped.
            try
            {
                IsVisibleIndicator = true;
                // The whole photo is buffered in memory so it can be sent as one base64 string.
                using (var stream = file.GetStream())
                using (var memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory);
                    await BankClientService.SetAvatarAsync(Convert.ToBase64String(memory.ToArray()));
                }
                // Dropping the cached person info makes the following Refresh, and other callers
                // of GetPersonInfoAsync, fetch the new avatar from the server.
                BankClientService.PersonInfoCacheReset();
            }
            finally
            {
                IsVisibleIndicator = false;
            }
            // Refresh is not awaited, so the message goes out while the profile is still
            // reloading.
            Refresh();
            // The sender is the page cast to Page, and it is null when the page object is not a
            // Page.
            MessagingCenter.Send(_page as Page, "OnRefreshAvatar");
        }

        private async void AliasSave()
        {
            try
            {
                // This return still passes through finally, which restores TempAlias and leaves
                // edit mode.
                if (string.IsNullOrWhiteSpace(TempAlias))
                {
                    await _page.DisplayAlert("Предупреждение.", "Логин не может быть пустым.", "OK");
                    return;
                }
                IsVisibleIndicator = true;
                // The trimmed value is sent, so " name " is saved as "name".
                await BankClientService.ChangeLoginAsync(TempAlias.Trim());
                BankClientService.PersonInfoCacheReset();
                // The local copy is updated directly, so Alias changes without another server
                // call.
                _person.Alias = TempAlias.Trim();
                OnPropertyChanged(nameof(Alias));
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
                // Runs on success and on failure alike. After a failure, the edit box falls back
                // to the last saved alias.
                TempAlias = Alias;
                AliasEditMode = false;
            }
        }
    }
}
