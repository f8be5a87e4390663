/*
 * Runs a two-step login recovery. SendMainForm checks the card and phone entries and the
 * App.CheckApiData result, then sends the phone without brackets or dashes and the card without
 * spaces. It keeps the returned operation id and switches the form to its code part.
 * SendCodeConfirm sends the same data with that id and the entered code, puts the returned
 * dboLogin into the LoginViewModel in login mode, and closes the page. IsVerificationCodeActive
 * marks whether a code may still be submitted, and turning it off while no request is running
 * shows an expiry alert.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using ObvaTo.VelneLin;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class RecoveryAccountViewModel : BaseViewModel
    {
        private ICloseViewModelPage _page;
        /// <summary>
        /// Receives the recovered login after a successful confirmation.
        /// </summary>
        private LoginViewModel _loginViewModel;
        /// <summary>
        /// Operation id returned by the first request and reused by SendCodeConfirm.
        /// ReCreateVerifyCode replaces it by repeating the first request.
        /// </summary>
        private int _operationId;
        private bool _isEditEnable;
        /// <summary>
        /// Признак отображения индикатора.
        /// </summary>
        private bool _isViIndicator;
        /// <summary>
        /// Признак видимости части формы для ввода данных.
        /// </summary>
        private bool _isViEnter;
        /// <summary>
        /// Признак видимости части формы для ввода кода подтверждения.
        /// </summary>
        private bool _isViConfirm;
        /// <summary>
        /// Признак активности кода подтверждения.
        /// </summary>
        private bool _isVerificationCodeActive;     
              
        private string _login;       
        private string _code;

        public string _phoneNumber;
        public string _cardNumber;

        /// <summary>
        /// Команда для отправки заявки.
        /// </summary>
        public ICommand SendMainFormCommand { get; protected set; }    
        /// <summary>
        /// Команда для отправки кода подтверждения.
        /// </summary>
        public ICommand SendCodeFormCommand { get; protected set; }


        public RecoveryAccountViewModel(ICloseViewModelPage page, LoginViewModel loginViewModel)
        {
            this._page = page;
            this.SendMainFormCommand = new Command(this.SendMainForm);
            this.SendCodeFormCommand = new Command(this.SendCodeConfirm);
            // Initial state: the entry part is visible, the code part is hidden, editing is on and
            // the code is empty.
            this.IsEditEnable = true;           
            this.IsViConfirm = false;
            this.IsViEnter = true;
            this.Code = string.Empty;
            this._loginViewModel = loginViewModel;
        }
      
        public bool IsEditEnable
        {
            get => _isEditEnable;
            private set
            {
                if (_isEditEnable != value)
                {
                    _isEditEnable = value;
                    OnPropertyChanged(nameof(IsEditEnable));
                }
            }
        }
        public bool IsViIndicator
        {
            get => this._isViIndicator;

            set
            {
                if (this._isViIndicator != value)
                {
                    this._isViIndicator = value;
                    this.OnPropertyChanged(nameof(IsViIndicator));
                }
            }
        }
        public bool IsViEnter
        {
            get => this._isViEnter;

            set
            {
                if (this._isViEnter != value)
                {
                    this._isViEnter = value;
                    this.OnPropertyChanged(nameof(IsViEnter));
                }
            }
        }
        public bool IsViConfirm
        {
            get => this._isViConfirm;

            set
            {
                if (this._isViConfirm != value)
                {
                    this._isViConfirm = value;
                    this.OnPropertyChanged(nameof(IsViConfirm));
                }
            }
        }

        public bool IsVerificationCodeActive
        {
            get => _isVerificationCodeActive;
            set
            {
                if (_isVerificationCodeActive != value)
                {

                    _isVerificationCodeActive = value;
                    // The expiry alert appears only when the flag turns false while no request is
                    // in progress, and it is queued on the main thread instead of being awaited.
                    // Both resets inside SendMainForm and SendCodeConfirm happen while
                    // IsViIndicator is true, so they never show this alert.
                    if (!_isVerificationCodeActive && !IsViIndicator)
                        Device.BeginInvokeOnMainThread(() => _page?.DisplayAlert(null, "Код подтверждения просрочен", "OK"));
                    OnPropertyChanged(nameof(IsVerificationCodeActive));
                }
            }
        }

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
        public string Code
        {
            get => _code;
            set
            {
                if (_code != value)
                {
                    _code = value;
                    OnPropertyChanged(nameof(Code));
                }
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (_phoneNumber != value)
                {
                    _phoneNumber = value;
                    OnPropertyChanged(nameof(PhoneNumber));
                }
            }
        }
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
               
                if (_cardNumber != value)
                {
                    _cardNumber = value;
                    OnPropertyChanged(nameof(CardNumber));
                }
             

            }
        }

        /// <summary>
        /// Repeats the first request, which replaces the operation id and restarts
        /// IsVerificationCodeActive. It returns before that request finishes, because SendMainForm
        /// is async void.
        /// </summary>
        public async void ReCreateVerifyCode()
        {
            SendMainForm();
        }
      
        private async void SendMainForm()
        {
            try
            {
                // The card is checked before the phone, so when both are empty only the card
                // message is shown.
                if (string.IsNullOrWhiteSpace(CardNumber))
                {
                    throw new Exception("Не введен номер карты.");
                }

                if (string.IsNullOrWhiteSpace(PhoneNumber))
                {
                    throw new Exception("Не введен номер телефона.");
                }

                IsEditEnable = false;
                IsViIndicator = true;
                // A non-empty string from App.CheckApiData is treated as an error message and
                // stops the method before any recovery request is sent.
                var resultVerification = await App.CheckApiData();
                if (!string.IsNullOrWhiteSpace(resultVerification))
                    throw new Exception(resultVerification);

                OperationRequestData result;
                // For example, "(123)456-78-90" becomes "1234567890". Only brackets and dashes are
                // removed from the phone, while the card number has only its spaces removed.
                string phoneNumber = RemoveChars(PhoneNumber, new char[] { '(', ')', '-' });
                // The leading true and the two empty strings are the same in both requests, so the
                // execute call repeats the exact arguments of this prepare call.
                result = await BankClientService.RecoveryPasswordOrLoginPrepareOperationSendAsync(true, CardNumber.Replace(" ",string.Empty), phoneNumber, string.Empty, string.Empty);

                _operationId = result.OperationId;
                IsViEnter = false;
                IsViConfirm = true;
                // Setting false and then true raises a change even when the flag was already true,
                // so a repeated request restarts the code's active state. The false step shows no
                // alert because the indicator is on.
                IsVerificationCodeActive = false;
                IsVerificationCodeActive = true;
                // Clears a code typed for an earlier operation.
                Code = string.Empty;
            }
            catch (Exception ex)
            {
                // The alert is awaited before editing is restored. The visible part is not
                // switched, so the user stays on whichever part they were on.
                await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                IsEditEnable = true;
            }
            finally
            {
                // Runs on success and on failure, so the indicator is cleared in both cases.
                IsViIndicator = false;
            }
        }

        private async void SendCodeConfirm()
        {
            try
            {

                // Expiry is checked before the code's presence, so an expired code is reported
                // even when the field is empty.
                if (!IsVerificationCodeActive)
                {                        
                        throw new Exception("Код подтверждения просрочен");                
                }

                if (string.IsNullOrWhiteSpace(Code))
                {
                    throw new Exception("Введите код подтверждения.");
                }

                IsEditEnable = false;
                IsViIndicator = true;
                string phoneNumber = RemoveChars(PhoneNumber, new char[] { '(', ')', '-' });
                // Phone and card are read as they are now and stripped the same way as in
                // SendMainForm, then sent together with the saved operation id.
                var result = await BankClientService.RecoveryPasswordOrLoginExecuteOperationSendAsync(true, CardNumber.Replace(" ", string.Empty), phoneNumber, string.Empty, string.Empty, _operationId, Code);

                // Login mode is set before Login is assigned, and the alert then tells the user
                // that a temporary password was sent.
                _loginViewModel.SetLoginMode();
                // The recovered login is read from the result's dboLogin property.
                _loginViewModel.Login = result.GetPropertyValue("dboLogin");
                await _page?.DisplayAlert(null, "На указанный номер телефона отправлен временный пароль для входа.", "OK");
                // Cleared while the indicator is still on, so no expiry alert appears as the page
                // closes.
                IsVerificationCodeActive = false;
                await _page.OnClose();
            }
            catch (Exception ex)
            {
                await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                IsEditEnable = true;
                IsViIndicator = false;
                // A failed confirmation clears the code so it must be typed again. The operation
                // id is kept, so a new code is sent against the same operation.
                Code = string.Empty;
            }
        }

        /// <summary>
        /// Удаление указанных символов из строки.
        /// </summary>
        /// <param name="str">Исходная строка.</param>
        /// <param name="chars">Символы, которые необходимо удалить из строки.</param>
        /// <returns>Строка с удаленными символами.</returns>
        private string RemoveChars(string str, char[] chars)
        {
            // Keeps every character that is not in chars, in its original order. For example,
            // "(12)3-4" with '(', ')' and '-' gives "1234", and an empty str gives an empty
            // string.
            string result = string.Empty;
            foreach (char c in str)
            {
                bool isFind = false;
                foreach (char dC in chars)
                {
                    if (dC == c)
                    {
                        isFind = true;
                        break;
                    }
                }

                if (!isFind)
                    result += c.ToString();
            }

            return result;
        }

    }
}
