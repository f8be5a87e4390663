/*
 * Drives a Xamarin.Forms login screen. It holds the bound state for PIN, login-and-password,
 * one-time-password and two-factor entry, plus a registration form, and turns button presses into
 * calls on BankClientService, SettingService and PlatformService. The private _modeAuth value
 * picks which branch Enter, Accept and Cancel take, while the IsVi* flags only drive what the view
 * shows; SetLoginMode, SetPinMode and SetInputForOneTimePassMode keep the two in step. Enter
 * builds an Auth request and maps server error texts to mode switches. On success it saves the
 * login to settings and closes the page through ICloseViewModelPage, and registration and rules
 * acceptance branch off the same flow.
 */
using ObvaTo.VelneLin.Services;
using System;
using System.Net.Cache;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Page used to show alerts and, after a successful login or acceptance, to close the
        /// screen through OnClose.
        /// </summary>
        ICloseViewModelPage _page;

        /// <summary>
        /// Биометрическая аутентификация прошла успешно
        /// </summary>
        private bool IsBiometricIdSuccess;

        /// <summary> Кнопка "Очистить" пин-код </summary>
        private bool _isPinDelVisible;

        /// <summary>
        /// Режим аутентификации по ПИН-коду
        /// </summary>
        private bool _isViAuthPin;

        /// <summary>
        /// Режим аутентификации по логину-паролю
        /// </summary>
        private bool _isViAuthLogin;

        /// <summary> Действия регистрации (или входа), после нажатия кнопки "Регистрация" (или "Назад") </summary>
        private bool _isRegistration;

        /// <summary>
        /// Пользоваетель подтвердил знакомство с условиями работы
        /// </summary>
        private bool _acceptWithRules;

        /// <summary>
        /// Запрос на подтверждением (ознакомлением с правилами) после удачного входа
        /// </summary>
        private bool _isAccept;

        /// <summary>
        /// Режим аутентификации по одноразовому паролю
        /// </summary>
        private bool _isViAuthOneTimePassword;

        /// <summary> Режим аутентификации двухфакторной (вводиться код подтверждения из смс) </summary>
        private bool _isViDFA;

        /// <summary>
        /// Отображение недоступного состоянии области Switch
        /// </summary>
        private bool _isViSwitch;

        /// <summary> Идет обработка, отображается индикатор </summary>
        private bool _isVisibleIndicator;

        /// <summary>
        /// Image file name for the biometric button, set to the face or fingerprint picture by the
        /// login and PIN mode setters.
        /// </summary>
        private string _biometricImage;
        private string _login;
        private string _logoFIO;
        private string _password;
        private string _confirmPassword;
        private string _newPassword;
        private bool _isExistPinCode;
        private string _surname;
        private string _name;
        private string _patronymic;
        private string _documentSN;
        private string _phone;
        private string _codeWord;
        private string _pan;
        /// <summary>
        /// True only while ReCreateVerifyCode runs Enter, letting the two-factor branch send a
        /// login request with a blank confirmation code.
        /// </summary>
        private bool _isVerificationCodeReCreating;
        /// <summary>
        /// Whether SMS code entry is live; turning it off in two-factor mode raises the
        /// expired-code alert in its setter.
        /// </summary>
        private bool _isVerificationCodeActive;

        /// <summary>
        /// Bound commands. The public constructor creates all of them, while the protected
        /// constructor creates only EnterCommand.
        /// </summary>
        public ICommand EnterCommand { get; protected set; }
        public ICommand AcceptCommand { get; protected set; }
        public ICommand CancelCommand { get; protected set; }
        public ICommand PinSetCommand { get; protected set; }
        public ICommand BackToLoginModeCommand { get; protected set; }
        public ICommand BiometricCommand { get; protected set; }
        public ICommand SetModeCommand { get; protected set; }


        /// <summary>
        /// Restores the last login from settings, wires the commands and picks the starting mode.
        /// PIN mode is chosen only when PIN use is enabled and a last login is saved; otherwise
        /// login-and-password mode is used. SetPinMode may start biometric prompting immediately.
        /// </summary>
        public LoginViewModel(ICloseViewModelPage page)
        {
            _page = page;
            Login = SettingService.LastLogin;
            Password = string.Empty;
            ConfirmPassword = string.Empty;
            AcceptWithRules = false;

            NewPassword = string.Empty;

            EnterCommand = new Command(Enter);
            AcceptCommand = new Command(Accept);
            CancelCommand = new Command(Cancel);
            PinSetCommand = new Command(PinSet);
            BiometricCommand = new Command(BiometricStart);
            // The view passes a command parameter; "P" selects PIN mode and any other value
            // selects login mode.
            SetModeCommand = new Command((param) =>
            {
                if (param.ToString() == "P")
                    SetPinMode();
                else
                    SetLoginMode();
            });

            // Leaves two-factor or one-time input by resetting to login mode. SetLoginMode has
            // already set IsViDFA false, so clearing IsVerificationCodeActive afterwards shows no
            // expired-code alert.
            BackToLoginModeCommand = new Command(() => 
            {
                SetLoginMode();
                IsVerificationCodeActive = false;
            });

            IsBiometricIdSuccess = false;
            BiometricImage = string.Empty;

            // IsViSwitch is assigned only here, so the PIN/login switch state is fixed for the
            // life of this view model.
            IsViSwitch = SettingService.UsePin && !string.IsNullOrWhiteSpace(SettingService.LastLogin);
            if (IsViSwitch)
                SetPinMode();
            else
                SetLoginMode();

            // Rules and tariff links are fetched in the background only when the API state is not
            // marked failed and a connection is reported; otherwise the URLs are re-raised after
            // Enter refreshes the API data.
            if (!BankClientService.ApiStateFailed && BankClientService.HasInternetConnection)

                GetRulesAndTarifs();

        }

        /// <summary>
        /// Смена пароля в сеансе (ChangePasswordViewModel): вход по логину с текущим и новым паролем,
        /// как при одноразовом пароле, без ПИН-кода и биометрии
        /// </summary>
        protected LoginViewModel(ICloseViewModelPage page, string login)
        {
            _page = page;
            Login = login;
            Password = string.Empty;
            // Only EnterCommand is created here and saved login settings are not read. Password
            // keeps the current password, while NewPassword and ConfirmPassword receive the new
            // one.
            EnterCommand = new Command(Enter);
            SetInputForOneTimePassMode();
        }

        /// <summary>
        /// Runs fire-and-forget from the constructor. App.CheckApiData returns an error text, blank
        /// when fine, which is rethrown so a single catch shows it as an alert. On success the two
        /// URL properties are re-raised so bindings read the fresh ApiState.
        /// </summary>
        private async void GetRulesAndTarifs()
        {
            try
            {
                var Err = await App.CheckApiData();
                if (!string.IsNullOrWhiteSpace(Err))
                    throw new Exception(Err);

                OnPropertyChanged("RulesUrl");
                OnPropertyChanged("TarifsUrl");
            }
            catch (Exception ex)
            {
                await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }

        /// <summary>
        /// Отображается ли кнока "Сброс"
        /// </summary>
        public bool IsPinDelVisible
        {
            // Shares one slot with the biometric button: raising both names keeps the view showing
            // exactly one of them. PinSet turns it on with the first digit and off when the last
            // digit is deleted.
            get => _isPinDelVisible;
            set
            {
                _isPinDelVisible = value;
                OnPropertyChanged(nameof(IsPinDelVisible));
                OnPropertyChanged(nameof(IsBiometricButtonVisible));
            }
        }

        /// <summary>
        /// Отображается ли кнока "Биометрия"
        /// </summary>
        public bool IsBiometricButtonVisible { get => !IsPinDelVisible; }

        /// <summary>
        /// Отображения состояния режима Входа по ПИН-коду
        /// </summary>
        public bool IsViAuthPin
        {
            get => _isViAuthPin;
            private set
            {
                // Mode flags raise a change only when the value differs, so the mode setters can
                // reassign them freely without extra notifications.
                if (_isViAuthPin != value)
                {
                    _isViAuthPin = value;
                    OnPropertyChanged(nameof(IsViAuthPin));
                }
            }
        }

        /// <summary>
        ///  Отображения состояния режима аутентификации Логин с Паролем
        /// </summary>
        public bool IsViAuthLogin
        {
            get => _isViAuthLogin;
            private set
            {
                if (_isViAuthLogin != value)
                {
                    _isViAuthLogin = value;
                    OnPropertyChanged(nameof(IsViAuthLogin));
                }
            }
        }

        /// <summary>
        /// Регистрация
        /// </summary>
        public bool IsRegistration
        {
            get => _isRegistration;
            set
            {
                // IsNotRegistration is computed from the same field, so its change is raised here
                // too. Enter uses IsRegistration together with IsViAuthLogin to route to Register
                // instead of logging in.
                if (_isRegistration != value)
                {
                    _isRegistration = value;
                    OnPropertyChanged(nameof(IsRegistration));
                    OnPropertyChanged(nameof(IsNotRegistration));
                }
            }
        }

        /// <summary>
        /// Checkbox state for agreeing with the terms; Register refuses to send the form while it
        /// is false.
        /// </summary>
        public bool AcceptWithRules
        {
            get => _acceptWithRules; set
            {
                _acceptWithRules = value;
                OnPropertyChanged(nameof(AcceptWithRules));
            }
        }

        public bool IsNotRegistration { get => !_isRegistration; }
        /// <summary>
        /// Set true after a successful login when the session requires rules acceptance and
        /// settings do not skip it. The view then shows the accept step, and Accept or Cancel
        /// finishes it.
        /// </summary>
        public bool IsAccept
        {
            get => _isAccept;
            set
            {
                if (_isAccept != value)
                {
                    _isAccept = value;
                    OnPropertyChanged(nameof(IsAccept));
                    OnPropertyChanged(nameof(IsNotAccept));
                }
            }
        }

        public bool IsNotAccept { get => !_isAccept; }

        /// <summary>
        /// Read live from BankClientService.ApiState on each access, which is why code that
        /// refreshes API data raises these names by string.
        /// </summary>
        public string RulesUrl { get => BankClientService.ApiState.RulesFile; }
        public string TarifsUrl { get => BankClientService.ApiState.TarifsFile; }



        public bool IsViAuthOneTimePassword
        {
            get => _isViAuthOneTimePassword;
            private set
            {
                if (_isViAuthOneTimePassword != value)
                {
                    _isViAuthOneTimePassword = value;
                    OnPropertyChanged(nameof(IsViAuthOneTimePassword));
                }
            }
        }

        /// <summary>
        /// Two-factor mode: set by Enter when the server message starts with the two-factor text,
        /// and cleared only by SetLoginMode. In this mode ConfirmPassword holds the SMS code.
        /// </summary>
        public bool IsViDFA
        {
            get => _isViDFA;
            private set
            {
                if (_isViDFA != value)
                {
                    _isViDFA = value;
                    OnPropertyChanged(nameof(IsViDFA));
                    OnPropertyChanged(nameof(IsViNotDFA));
                }
            }
        }

        public bool IsViNotDFA => !_isViDFA;

        /// <summary>
        /// Недоступно состояние кнопки Switch (мнимое, т.к. кнопка одна, а установить значение свойство IsToggled
        /// можно только програмно из кода. Чтобы нельзя было менять состояние виджета Switch, его необходимо заблокировать (IsEnabled = false).
        /// Однако, как будет это отобржено? Поэтому используется это свойству, и в стиле вместо виджета Swtich отображается допольнительный виджет Image,
        /// который можно сделать превратить в недоступный.
        /// </summary>
        public bool IsViSwitch
        {
            get => _isViSwitch;
            private set
            {
                if (_isViSwitch != value)
                {
                    _isViSwitch = value;
                    OnPropertyChanged(nameof(IsViSwitch));
                }
            }
        }

        /// <summary>
        /// Busy flag shown as an indicator. EnterEnable is its inverse, so the enter button is
        /// disabled while a request runs, and IsVerificationCodeActive checks it to suppress the
        /// expired-code alert during processing.
        /// </summary>
        public bool IsVisibleIndicator
        {
            get => _isVisibleIndicator;
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged(nameof(IsVisibleIndicator));
                    OnPropertyChanged(nameof(EnterEnable));
                }
            }
        }

        public bool EnterEnable => !_isVisibleIndicator;

        public string BiometricImage
        {
            get => _biometricImage;
            set
            {
                if (_biometricImage != value)
                {
                    _biometricImage = value;
                    OnPropertyChanged(nameof(BiometricImage));
                }
            }
        }

        /// <summary>
        /// Resets to login-and-password entry. It stops any running biometric prompt, clears the
        /// other mode flags and the typed values, and restores the saved login. The biometric image
        /// is chosen when biometrics are active and enabled, but unlike SetPinMode no prompt is
        /// started here.
        /// </summary>
        public void SetLoginMode()
        {
            _modeAuth = ModeAuth.Login;
            PlatformService.BiometricCancelAuthenticate();
            IsViAuthOneTimePassword = false;
            IsViAuthPin = false;
            IsViAuthLogin = true;
            IsRegistration = false;
            IsViDFA = false;
            IsAccept = false;
            LogoFIO = string.Empty;

            Login = SettingService.LastLogin;
            Password = string.Empty;
            ConfirmPassword = string.Empty;
            NewPassword = string.Empty;

            if (PlatformService.BiometricGetStatus() == BiometricIdStatus.Active && SettingService.UseBiometricId)
            {
                if (PlatformService.BiometricGetTypes() == BiometricTypes.FaceId)
                    BiometricImage = "faceid.png";
                else
                    BiometricImage = "finger_b.png";
            }
        }

        /// <summary>
        /// Switches to PIN entry for the saved user, showing App.LastIF as the greeting name. When
        /// biometrics are active and enabled in settings, it starts the prompt at once, so a
        /// matched face or fingerprint logs in through Enter without typing digits.
        /// </summary>
        private void SetPinMode()
        {
            _modeAuth = ModeAuth.Pin;
            IsViAuthOneTimePassword = false;
            IsViAuthLogin = false;
            IsViAuthPin = true;
            LogoFIO = App.LastIF;
            Password = string.Empty;
            IsPinDelVisible = false;
            ConfirmPassword = string.Empty;
            NewPassword = string.Empty;

            if (PlatformService.BiometricGetStatus() == BiometricIdStatus.Active && SettingService.UseBiometricId)
            {
                if (PlatformService.BiometricGetTypes() == BiometricTypes.FaceId)
                    BiometricImage = "faceid.png";
                else
                    BiometricImage = "finger_b.png";

                BiometricStart();
            }
        }

        /// <summary>
        /// Entered when the server reports a one-time password. Password is not cleared, so it
        /// still holds the current password, while NewPassword and ConfirmPassword are emptied for
        /// the new one typed twice. Any pending biometric prompt is cancelled first.
        /// </summary>
        protected void SetInputForOneTimePassMode()
        {
            PlatformService.BiometricCancelAuthenticate();
            _modeAuth = ModeAuth.OneTimePassword;
            IsViAuthLogin = false;
            IsViAuthPin = false;
            IsViAuthOneTimePassword = true;
            ConfirmPassword = string.Empty;
            NewPassword = string.Empty;
        }

        /// <summary>
        /// Selects which branch Enter, Accept and Cancel follow. It is separate from the IsVi* view
        /// flags and is set only by the three mode methods.
        /// </summary>
        private ModeAuth _modeAuth { get; set; }

        public string Login
        {
            get => _login;
            set
            {
                if (_login != value)
                {
                    _login = value;
                    OnPropertyChanged(nameof(Login));
                }
            }
        }
        public string LogoFIO
        {
            get => _logoFIO;
            set
            {
                if (_logoFIO != value)
                {
                    _logoFIO = value;
                    OnPropertyChanged(nameof(LogoFIO));
                }
            }
        }

        /// <summary>
        /// Instance wrapper so the view can bind to the static greeting.
        /// </summary>
        public string Hello => HelloText;

        /// <summary>
        /// Приветствие по времени суток
        /// </summary>
        public static string HelloText
        {
            // Picks the greeting from the local hour: 23 to 3 is night, 17 to 22 evening and 4 to
            // 11 morning, while 12 to 16 falls through to the daytime default. For example, 14:30
            // gives hour 14, which matches no branch and keeps the daytime text.
            get
            {
                string hello = "Добрый день,";
                DateTime dateTime = DateTime.Now;
                if ((dateTime.Hour >= 23 || dateTime.Hour <= 3))
                    hello = "Доброй ночи,";
                else
                    if ((dateTime.Hour >= 17 && dateTime.Hour <= 22))
                    hello = "Добрый вечер,";
                else
                    if ((dateTime.Hour >= 4 && dateTime.Hour <= 11))
                    hello = "Доброе утро,";

                return hello;

            }
        }

        /// <summary>
        /// Holds the password in login modes and the typed digits in PIN mode. PasswordPin is
        /// raised with it so the dot display follows each digit.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged(nameof(Password));
                    OnPropertyChanged(nameof(PasswordPin));
                }
            }
        }

        public string PasswordPin
        {
            // Writes one filled dot per typed character, then pads with empty dots to four. With
            // Password "12" the result is "●●○○"; with four digits no empty dots remain.
            get => string.Empty.PadRight(Password.Length, '●').PadRight(4, '○');
        }
        /// <summary>
        /// Holds the SMS code in two-factor mode and the repeat of the new password in one-time
        /// password mode, which is why ImagePrPswEq is raised from here.
        /// </summary>
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (_confirmPassword != value)
                {
                    _confirmPassword = value;
                    OnPropertyChanged(nameof(ConfirmPassword));
                    OnPropertyChanged(nameof(ImagePrPswEq));
                }
            }
        }

        /// <summary>
        /// Each change re-raises every rule indicator image, since each one is computed from
        /// NewPassword on every read.
        /// </summary>
        public string NewPassword
        {
            get => _newPassword;
            set
            {
                if (_newPassword != value)
                {
                    _newPassword = value;
                    OnPropertyChanged(nameof(NewPassword));
                    OnPropertyChanged(nameof(ImagePrLength));
                    OnPropertyChanged(nameof(ImagePrMinOneUpLat));
                    OnPropertyChanged(nameof(ImagePrMinOneLwLat));
                    OnPropertyChanged(nameof(ImagePrMinOneDigit));
                    OnPropertyChanged(nameof(ImagePrMinOneSpec));
                    OnPropertyChanged(nameof(ImagePrNoOther));
                    OnPropertyChanged(nameof(ImagePrPswEq));
                }
            }
        }

        /// <summary>
        /// Установлен пин-код
        /// </summary>
        public bool IsExistPinCode
        {
            get => _isExistPinCode;
            private set
            {
                if (_isExistPinCode != value)
                {
                    _isExistPinCode = value;
                    OnPropertyChanged(nameof(IsExistPinCode));
                    OnPropertyChanged(nameof(IsViSwitch));
                }
            }
        }

        /// <summary>
        /// Indicator images for the new-password rules. Each getter runs its check on NewPassword
        /// at read time and maps true to the success image and false to the error image.
        /// </summary>
        public string ImagePrLength
        {
            get => IsPrLength() ? "succes_small.png" : "error_small.png";
        }
        public string ImagePrMinOneUpLat
        {
            get => IsPrMinOneUpLat() ? "succes_small.png" : "error_small.png";
        }
        public string ImagePrMinOneLwLat
        {
            get => IsPrMinOneLwLat() ? "succes_small.png" : "error_small.png";
        }
        public string ImagePrMinOneDigit
        {
            get => IsPrMinOneDigit() ? "succes_small.png" : "error_small.png";
        }
        public string ImagePrMinOneSpec
        {
            get => IsPrMinOneSpec() ? "succes_small.png" : "error_small.png";
        }
        public string ImagePrNoOther
        {
            get => IsPrNoOther() ? "succes_small.png" : "error_small.png";
        }
        public string ImagePrPswEq
        {
            get => IsPrPswEq() ? "succes_small.png" : "error_small.png";
        }

        /// <summary>
        /// Registration form fields. Their setters raise a change on every assignment, and Register
        /// and Accept read them when sending the form.
        /// </summary>
        public string Surname
        {
            get => _surname;
            set { _surname = value; OnPropertyChanged(nameof(Surname)); }
        }


        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public string Patronymic
        {
            get => _patronymic;
            set { _patronymic = value; OnPropertyChanged(nameof(Patronymic)); }
        }

        public string DocumentSN
        {
            get => _documentSN;
            set { _documentSN = value; OnPropertyChanged(nameof(DocumentSN)); }
        }

        public string Phone
        {
            get => _phone;
            set { _phone = value; OnPropertyChanged(nameof(Phone)); }
        }

        public string CodeWord
        {
            get => _codeWord;
            set { _codeWord = value; OnPropertyChanged(nameof(CodeWord)); }
        }

        public string Pan
        {
            get => _pan;
            set { _pan = value; OnPropertyChanged(nameof(Pan)); }
        }

        /// <summary>
        /// Turning this off while two-factor entry is shown and no request is running shows the
        /// expired-code alert on the main thread. Enter turns it off while the indicator is still
        /// on, so its own resets do not trigger the alert.
        /// </summary>
        public bool IsVerificationCodeActive
        {
            get => _isVerificationCodeActive;
            set
            {
                if (_isVerificationCodeActive != value)
                {
                    _isVerificationCodeActive = value;

                    if (!_isVerificationCodeActive && IsViDFA && !IsVisibleIndicator)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _page?.DisplayAlert(null, "Код подтверждения просрочен", "OK");
                        });
                    }

                    OnPropertyChanged(nameof(IsVerificationCodeActive));
                }
            }
        }

        /// <summary>
        /// Runs Enter with the flag set so the two-factor branch accepts a blank code. The flag is
        /// cleared as soon as Enter returns. This still works because Enter is async void and
        /// performs the code check synchronously, before its first await.
        /// </summary>
        public void ReCreateVerifyCode()
        {
            _isVerificationCodeReCreating = true;
            Enter();
            _isVerificationCodeReCreating = false;
        }

        /// <summary>
        /// Completes the rules-acceptance step and does nothing in one-time password mode. After a
        /// normal login or in PIN mode, it stores the login and the person's FIO, marks acceptance
        /// as done and closes the page. Otherwise it sends the registration form without a card
        /// number and uses the normalized phone as the new login.
        /// </summary>
        private async void Accept()
        {
            if (_modeAuth == ModeAuth.OneTimePassword)
                return;

            try
            {
                IsVisibleIndicator = true;

                if (IsNotRegistration || _modeAuth == ModeAuth.Pin)
                {
                    SettingService.LastLogin = Login;
                    SettingService.LastFIO = (await BankClientService.GetPersonInfoAsync()).FIO;
                    SettingService.NotUseAccept = true;

                    SettingService.SaveSettings();
                    await _page.OnClose();
                    return;
                }

                var phoneNumber = NormalizePhone(Phone);

                await BankClientService.RegisterOperationSendAsync(Surname, Name, Patronymic, DocumentSN,
                    string.Empty, string.Empty, null, CodeWord, phoneNumber);

                Login = phoneNumber;
                IsAccept = false;
                IsRegistration = false;

                SettingService.NotUseAccept = true;
                SettingService.LastLogin = phoneNumber;
                SettingService.SaveSettings();

            }
            catch (Exception ex)
            {
                await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                // The indicator is cleared whether the page closed or the request failed.
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Declines the accept step. It clears the typed PIN or password and, outside registration
        /// or in PIN mode, clears the server session and returns to the current mode's starting
        /// state; in PIN mode that can start biometrics again.
        /// </summary>
        private void Cancel()
        {
            if (_modeAuth == ModeAuth.OneTimePassword)
                return;

            IsAccept = false;
            Password = string.Empty;
            IsPinDelVisible = false;

            if (IsNotRegistration || _modeAuth == ModeAuth.Pin)
            {
                BankClientService.Session.Clear();

                if (_modeAuth == ModeAuth.Pin)
                    SetPinMode();
                else
                    SetLoginMode();
            }
        }

        /// <summary>
        /// Main login path, reached from the enter button, from PinSet on the fourth digit, from
        /// the biometric success callback and from ReCreateVerifyCode. It validates input for the
        /// current mode, builds an Auth request, refreshes API data and logs in, then either opens
        /// the accept step or saves the login and closes the page. Server errors that begin with
        /// known phrases switch the screen to one-time password or two-factor entry.
        /// </summary>
        private async void Enter()
        {
            // Captured before any await, so later edits to Login do not change what is sent and
            // saved.
            var LoginTmp = Login;

            try
            {
                // Registration uses the same button. This return happens before the indicator is
                // set, and the finally block only resets flags.
                if (IsViAuthLogin && IsRegistration)
                {
                    await Register();
                    return;
                }

                IsVisibleIndicator = true;
                ObvaTo.VelneLin.Data.Auth Auth = new ObvaTo.VelneLin.Data.Auth();
                var devID = SettingService.DeviceID;
                Auth.DevId = devID;

                if (_modeAuth == ModeAuth.Pin)
                {
                    // After a biometric match the typed PIN is not checked, because Password may
                    // still be empty.
                    if (!IsBiometricIdSuccess)
                    {
                        if (string.IsNullOrWhiteSpace(Password))
                            throw new Exception("ПИН-код не введён");
                        if (Password.Length != 4)
                            throw new Exception("ПИН-код д.б. 4 цифры");
                    }

                    Auth.Login = SettingService.LastLogin;
                    // A biometric login sends the device ID, encoded as UTF-8 and then Base64,
                    // instead of digits; for an ID of "abc" that value is "YWJj".
                    Auth.Pin = !IsBiometricIdSuccess ? Password : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(devID));
                }
                else if (_modeAuth == ModeAuth.Login || _modeAuth == ModeAuth.OneTimePassword)
                {
                    if (string.IsNullOrWhiteSpace(LoginTmp))
                        throw new Exception("Логин не введён");
                    if (string.IsNullOrWhiteSpace(Password))
                        throw new Exception("Пароль не введён");

                    Auth.Login = LoginTmp;
                    Auth.Password = Password;

                    // In one-time password mode Password is the current password and NewPassword
                    // the replacement, which must equal its repeat in ConfirmPassword.
                    if (_modeAuth == ModeAuth.OneTimePassword)
                    {
                        if (!IsPrPswEq())
                            throw new Exception("Новые пароли не совпадают!");
                        Auth.NewPassword = NewPassword;
                    }
                    else if (_modeAuth == ModeAuth.Login && IsViDFA)
                    {
                        // The blank-code check is skipped while ReCreateVerifyCode runs, so the
                        // request goes out with an empty ConfirmCode.
                        if (string.IsNullOrWhiteSpace(ConfirmPassword) && !_isVerificationCodeReCreating)
                            throw new Exception("Код подтверждения не введен!");
                        Auth.ConfirmCode = ConfirmPassword;
                    }
                }

                // API data is checked before every login, and a non-blank error text aborts the
                // attempt through the catch below.
                var Err = await App.CheckApiData();
                if (!string.IsNullOrWhiteSpace(Err))
                    throw new Exception(Err);

                OnPropertyChanged("RulesUrl");
                OnPropertyChanged("TarifsUrl");

                await BankClientService.LoginAsync(Auth);



                // A login-and-password or one-time password sign-in turns off saved PIN and
                // biometric use and clears the stored FIO. When the login differs from the saved
                // one, the offer and acceptance flags are reset as well, so the accept step can
                // appear for the new login.
                if (_modeAuth != ModeAuth.Pin)
                {
                    SettingService.LastFIO = string.Empty;
                    SettingService.UseBiometricId = false;
                    SettingService.UsePin = false;

                    if ((SettingService.LastLogin != LoginTmp))
                    {
                        SettingService.NotOfferSettings = false;
                        SettingService.NotUseAccept = false;
                        SettingService.SetSetting("NotOfferSetLoginOptions", "false");
                        SettingService.LastLogin = LoginTmp;
                    }
                    SettingService.SaveSettings();
                }

                if (_modeAuth != ModeAuth.OneTimePassword)
                {
                    // When rules acceptance is needed, the method returns inside the try. The
                    // finally block still clears the indicator, but the page stays open until
                    // Accept or Cancel.
                    if (BankClientService.Session.NeedAcceptRules && !SettingService.NotUseAccept)
                    {
                        IsVerificationCodeActive = false;
                        IsAccept = true;  return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Messages are matched by their lowercase start, so the server text decides which
                // input mode comes next.
                string Text = ex.GetBaseException().Message;

                if (Text.ToLower().StartsWith("попытка доступа с одноразовым"))
                {
                    SetInputForOneTimePassMode();
                }
                else if (Text.ToLower().StartsWith("действует двухфакторная"))
                {
                    // The code-active flag goes false and then true, so its change is raised even
                    // if it was already on. The indicator is still shown here because finally has
                    // not run yet, so the false step shows no expiry alert.
                    IsVerificationCodeActive = false;
                    IsViDFA = true;
                    IsViAuthLogin = false;
                    ConfirmPassword = string.Empty;

                    IsVerificationCodeActive = true;
                }
                else
                {
                    if (_modeAuth == ModeAuth.Pin)
                    {
                        // These two PIN error texts get a hint appended before the alert.
                        if (Text.StartsWith("Неверный ПИН") || Text.StartsWith("Ошибка авторизации"))
                        {
                            Text += "\n Если вы меняли пароль, то войдите по логину с паролем и установите новый ПИН.";
                        }
                    }

                    await _page.DisplayAlert(null, Text, "OK");

                    if (IsViDFA)
                        ConfirmPassword = string.Empty;
                }

                // A failed PIN attempt clears the digits, so the next four presses start a new
                // attempt.
                if (_modeAuth == ModeAuth.Pin)
                {
                    Password = string.Empty;
                    IsPinDelVisible = false;
                }
                // Skips the success steps below; the finally block still runs.
                return;
            }
            finally
            {
                // Reset after every attempt, so a biometric match applies to one login attempt
                // only.
                IsVisibleIndicator = false;
                IsBiometricIdSuccess = false;
            }

            // Reached only after a login that needs no accept step: the prompt is stopped, the
            // login and FIO are stored and the page closes.
            PlatformService.BiometricCancelAuthenticate();

            SettingService.LastLogin = LoginTmp;
            SettingService.LastFIO = (await BankClientService.GetPersonInfoAsync()).FIO;
            SettingService.SaveSettings();

            await _page.OnClose();



        }

        /// <summary>
        /// Keypad handler. "-1" deletes the last digit and hides the reset button once no digits
        /// remain; any other non-blank parameter is appended. When the fourth digit arrives, Enter
        /// runs at once: presses 1, 2, 3, 4 give Password "1234" and start the login.
        /// </summary>
        void PinSet(object param)
        {
            string par = param as string;
            if (string.IsNullOrWhiteSpace(par))
                return;

            if (par == "-1")
            {
                if (string.IsNullOrWhiteSpace(Password))
                    return;
                Password = Password.Substring(0, Password.Length - 1);
                if (Password.Length == 0)
                    IsPinDelVisible = false;
                return;
            }

            IsPinDelVisible = true;
            Password += par;

            if (Password.Length == 4)
            {
                EnterCommand.Execute(null);
            }
        }

        /// <summary>
        /// начало биометрической аутентификации
        /// </summary>
        void BiometricStart()
        {
            // Clears the success flag before prompting. The success callback sets the flag and
            // calls Enter directly, which then sends the device-derived value instead of digits.
            // The failure callback does nothing, leaving the PIN keypad for the user.
            IsBiometricIdSuccess = false;
            PlatformService.BiometricStartAuthenticate(() =>
            {
                IsBiometricIdSuccess = true;
                Enter();

            }, () =>
            {
            });
        }
        /// <summary>
        /// True only for a non-blank new password of 8 or more characters.
        /// </summary>
        private bool IsPrLength()
        {
            return string.IsNullOrWhiteSpace(NewPassword) ? false : NewPassword.Length >= 8;
        }

        private bool IsPrMinOneUpLat()
        {
            // Each letter or digit check passes when at least one matching character appears
            // anywhere, and a blank NewPassword always fails.
            Regex regEx = new Regex("[A-Z]+");
            return string.IsNullOrWhiteSpace(NewPassword) ? false : regEx.IsMatch(NewPassword);
        }

        private bool IsPrMinOneLwLat()
        {
            Regex regEx = new Regex("[a-z]+");
            return string.IsNullOrWhiteSpace(NewPassword) ? false : regEx.IsMatch(NewPassword);
        }

        private bool IsPrMinOneDigit()
        {
            Regex regEx = new Regex("[0-9]+");
            return string.IsNullOrWhiteSpace(NewPassword) ? false : regEx.IsMatch(NewPassword);
        }

        private bool IsPrMinOneSpec()
        {
            // The special set is the listed punctuation and symbols, including №. For example,
            // "Pass1!" passes because of the "!".
            Regex regEx = new Regex(@"[\.\^\$\*\+\?\{\}\[\]\\\|\(\)\/\-,:;!%<>@_#'""№&=`~]+");
            return string.IsNullOrWhiteSpace(NewPassword) ? false : regEx.IsMatch(NewPassword);
        }

        private bool IsPrNoOther()
        {
            // Looks for any character outside A-Z, a-z, digits and the same special set. A space
            // or a Cyrillic letter makes it fail, while a blank NewPassword passes because it has
            // no characters to reject.
            Regex regEx = new Regex(@"[^A-Za-z0-9\.\^\$\*\+\?\{\}\[\]\\\|\(\)\/\-,:;!%<>@_#'""№&=`~]+");
            return string.IsNullOrWhiteSpace(NewPassword) ? true : !regEx.IsMatch(NewPassword);
        }

        private bool IsPrPswEq()
        {
            // Plain string equality, so two empty values count as equal.
            return NewPassword == ConfirmPassword;
        }

        /// <summary>
        /// Validates the registration form, then sends it with the normalized card number and
        /// phone. The login property from the reply is shown to the user and placed in Login, the
        /// form closes, and settings store the new login with acceptance marked done.
        /// </summary>
        private async Task Register()
        {
            if (!IsViAuthLogin || !IsRegistration)
                return;

            try
            {
                // The card number goes through the same filter as phones, which keeps digits and
                // '+'; "1234 5678 9012 3456" becomes 16 digits and passes.
                var cardNumber = NormalizePhone(Pan);
                if (string.IsNullOrWhiteSpace(cardNumber) || cardNumber.Length < 16)
                    throw new Exception("Некорректный номер карты.");

                // For example, "+7 (900) 123-45-67" becomes "+79001234567", which is 12 characters
                // and passes the 11-character minimum.
                var phoneNumber = NormalizePhone(Phone);
                if (string.IsNullOrWhiteSpace(phoneNumber) || phoneNumber.Length < 11)
                    throw new Exception("Некорректный номер телефона.");

                // The agreement check comes after the input checks and returns before the
                // indicator is shown.
                if (!AcceptWithRules)
                {
                    await _page?.DisplayAlert(null, "Необходимо ознакомиться и согласиться с условиями работы в ДБО", "OK");
                    return;
                }

                IsVisibleIndicator = true;
                var data = await BankClientService.RegisterOperationSendAsync(Surname, Name, Patronymic, DocumentSN,
                    string.Empty,string.Empty, cardNumber, CodeWord, phoneNumber);


                var newLogin = data.GetPropertyValue("login");

                await _page?.DisplayAlert(null, $"Ваш логин: {newLogin}\nЗапомните или запишите его.\nПароль придет в SMS на телефон.", "OK");

                Login = newLogin;
                IsAccept = false;
                IsRegistration = false;

                SettingService.NotUseAccept = true;
                SettingService.LastLogin = newLogin;
                SettingService.SaveSettings();
            }
            catch (Exception ex)
            {
                await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                return;
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Strips every character except digits and '+'. Null or whitespace input gives an empty
        /// string, which Register treats as invalid.
        /// </summary>
        internal static string NormalizePhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
                return string.Empty;

            Regex regEx = new Regex("[^0-9+]");
            return regEx.Replace(phone, string.Empty);
        }
    }
}
