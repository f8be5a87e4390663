/*
 * Backs a PIN setup form: the view binds PinCode and ConfirmPinCode, and EnterCommand runs Enter.
 * Enter validates both entries, sends the PIN for this device to the bank service, turns on PIN
 * use in the saved settings and closes the page through the ICloseViewModelPage it was given.
 * IsVisibleIndicator and IsEditEnable are switched together, so the form is locked while the
 * request runs and unlocked again if any step throws. Validation errors and service errors take
 * one path: each is thrown as an exception and shown as an alert, but only while the session is
 * authenticated.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin;
    using ObvaTo.VelneLin.Services;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class PinCodeViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplied by the constructor; Enter uses it to show messages and to close the form after
        /// success.
        /// </summary>
        private ICloseViewModelPage _page;
       
        private bool _isEditEnable;

        /// <summary>
        /// Признак отображения индикатора (для исполнение операций).
        /// </summary>
        private bool _isVisibleIndicator;
        /// <summary>
        /// Текст пин-кода.
        /// </summary>
        private string _pinCode;
        /// <summary>
        /// Текст подтверждения пин-кода.
        /// </summary>
        private string _confirmPinCode;

        /// <summary>
        /// Команда на значение ПИН-кода.
        /// </summary>
        public ICommand EnterCommand { get; protected set; }

      
               
        public PinCodeViewModel(ICloseViewModelPage page)
        {
            this._page = page;
            
            this.EnterCommand = new Command(this.Enter);
            // The form starts editable. Enter sets this to false during the request and back to
            // true only on failure.
            this.IsEditEnable = true;
        }

 
        public bool IsEditEnable
        {
            get => this._isEditEnable;
            set
            {
                if (this._isEditEnable != value)
                {
                    this._isEditEnable = value;
                    this.OnPropertyChanged(nameof(IsEditEnable));
                }
            }
        }

        public bool IsVisibleIndicator
        {
            get => this._isVisibleIndicator;
            set
            {
                if (this._isVisibleIndicator != value)
                {
                    this._isVisibleIndicator = value;
                    this.OnPropertyChanged(nameof(IsVisibleIndicator));
                }
            }
        }

        public string PinCode
        {
            get => this._pinCode;
            set
            {
                if (this._pinCode != value)
                {
                    this._pinCode = value;
                    this.OnPropertyChanged(nameof(PinCode));
                }
            }
        }

        public string ConfirmPinCode
        {
            get => this._confirmPinCode;
            set
            {
                if (this._confirmPinCode != value)
                {
                    this._confirmPinCode = value;
                    this.OnPropertyChanged(nameof(ConfirmPinCode));
                }
            }
        }

        /// <summary>
        /// Установить ПИН-код.
        /// </summary>
        public async void Enter()
        {
            try
            {
                // Checks run in order: empty fields first, then a mismatch, then the length, so
                // the user sees only the first problem. Whitespace-only input counts as empty.
                if (string.IsNullOrWhiteSpace(this.PinCode) || string.IsNullOrWhiteSpace(this.ConfirmPinCode))
                {
                    throw new Exception("Не все поля заполнены");
                }

                if (this.PinCode != this.ConfirmPinCode)
                {
                    throw new Exception("Введённые ПИН-коды не совпадают");
                }

                // Only PinCode is measured, because at this point it equals ConfirmPinCode. For
                // example, "12345" fails here while "1234" passes.
                if(PinCode.Length != 4)
                {
                    throw new Exception("ПИН-код должен быть 4 цифры.");    
                }

                // Locks the form before the network call so the entries cannot change while it
                // runs. On success these flags are left as they are, because the page closes.
                IsVisibleIndicator = true;
                IsEditEnable = false;
                await BankClientService.SetPinCodeAsync(SettingService.DeviceID, PinCode);
                // UsePin is set and saved only after SetPinCodeAsync completes without throwing,
                // so a failed request leaves the stored setting unchanged.
                SettingService.UsePin = true;
                SettingService.SaveSettings();
                await _page?.DisplayAlert(null, "ПИН-код успешно установлен.", "OK");

                await _page?.OnClose();
            }
            catch (Exception ex)
            {
                // Restores the form so the user can correct the input and retry.
                IsVisibleIndicator = false;
                IsEditEnable = true;
                // The base exception's message is shown, and only when the session is
                // authenticated; otherwise the only visible effect is the unlocked form.
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }
    }
}
