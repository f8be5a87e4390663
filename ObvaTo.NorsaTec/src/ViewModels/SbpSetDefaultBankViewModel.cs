/*
 * Runs the two-step SBP operation that sets the default bank for the given phone. Enter sends the
 * phone and gets back a server SBP id; Confirm sends that id together with the six-digit code the
 * user typed. The view switches between the phone, code and result panels through IsViEnter,
 * IsViConfirm and IsViState, while IsViIndicator shows the busy state and locks editing.
 * IsVerificationCodeActive tracks the code's lifetime, and turning it false while no request runs
 * raises the expiry alert. For that reason the code clears it itself only while IsViIndicator is
 * on. Each code allows three server attempts.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using System;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using ObvaTo.NorsaTec.Views;
    using Xamarin.Forms;

    /// <summary>
    /// Установка банка получателя по умолчанию для операций СБП.
    /// </summary>
    public class SbpSetDefaultBankViewModel : BaseViewModel
    {
        /// <summary>
        /// Страница.
        /// </summary>
        private SbpSetDefaultBankView _page;

        /// <summary>
        /// Доступность индикатора ожидания.
        /// </summary>
        private bool _isViIndicator;

        /// <summary>
        /// Доступность панели ввода телефона.
        /// </summary>
        private bool _isViEnter;

        /// <summary>
        /// Доступность панели ввода кода подтверждения.
        /// </summary>
        private bool _isViConfirm;

        /// <summary>
        /// Доступность панели информации.
        /// </summary>
        private bool _isViState;

        /// <summary>
        /// Доступность бизнес-процесса code-подтверждения.
        /// </summary>
        private bool _isVerificationCodeActive;

        /// <summary>
        /// СБП-идентификатор операции на сервере.
        /// </summary>
        private string _sbpId;

        /// <summary>
        /// Код подтверждения.
        /// </summary>
        private string _confirmCode;

        /// <summary>
        /// Счетчик попыток.
        /// </summary>
        private int _tryConfirmCount;

        /// <summary>
        /// Дата и время подготовки операции.
        /// </summary>
        private DateTime _dtPrepare;

        /// <summary>
        /// Счёт для получения переводов СБП.
        /// </summary>
        private string _selectedContractAlias;

        /// <summary>
        /// Команда "Ввести".
        /// </summary>
        public ICommand EnterCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Команда "Подтвердить".
        /// </summary>
        public ICommand ConfirmCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Телефон получателя.
        /// </summary>
        public string Phone
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts on the phone panel with nothing loading. No server call is made until Enter runs.
        /// </summary>
        public SbpSetDefaultBankViewModel(SbpSetDefaultBankView page, string phone)
        {
            _page = page;
            this.Phone = phone;
            this.EnterCommand = new Command(this.Enter);
            this.ConfirmCommand = new Command(this.Confirm);
            this.IsViIndicator = false;
            this.IsViEnter = true;
            this.IsViConfirm = false;
            this.IsViState = false;
        }

        /// <summary>
        /// Счёт для получения переводов СБП (счёт входящих переводов по умолчанию).
        /// </summary>
        public string SelectedContractAlias
        {
            get
            {
                return _selectedContractAlias;
            }

            private set
            {
                if (_selectedContractAlias != value)
                {
                    _selectedContractAlias = value;
                    this.OnPropertyChanged(nameof(this.SelectedContractAlias));
                }
            }
        }

        /// <summary>
        /// Активно ли редактирование полей
        /// </summary>
        public bool IsEditEnable => !this.IsViIndicator;

        /// <summary>
        /// Доступность индикатора ожидания.
        /// </summary>
        public bool IsViIndicator
        {
            get
            {
                return _isViIndicator;
            }

            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    this.OnPropertyChanged(nameof(this.IsViIndicator));
                    // IsEditEnable is derived from this flag, so both notifications are raised
                    // together.
                    this.OnPropertyChanged(nameof(this.IsEditEnable));
                }
            }
        }

        /// <summary>
        /// Доступность панели ввода телефона.
        /// </summary>
        public bool IsViEnter
        {
            get
            {
                return _isViEnter;
            }

            set
            {
                if (_isViEnter != value)
                {
                    _isViEnter = value;
                    this.OnPropertyChanged(nameof(this.IsViEnter));
                }
            }
        }

        /// <summary>
        /// Доступность панели ввода кода подтверждения.
        /// </summary>
        public bool IsViConfirm
        {
            get
            {
                return _isViConfirm;
            }

            set
            {
                if (_isViConfirm != value)
                {
                    _isViConfirm = value;
                    this.OnPropertyChanged(nameof(this.IsViConfirm));
                }
            }
        }

        /// <summary>
        /// Доступность панели информации.
        /// </summary>
        public bool IsViState
        {
            get
            {
                return _isViState;
            }

            set
            {
                if (_isViState != value)
                {
                    _isViState = value;
                    this.OnPropertyChanged(nameof(this.IsViState));
                }
            }
        }

        /// <summary>
        /// Доступность бизнес-процесса code-подтверждения.
        /// </summary>
        public bool IsVerificationCodeActive
        {
            get
            {
                return _isVerificationCodeActive;
            }

            set
            {
                if (_isVerificationCodeActive != value)
                {
                    _isVerificationCodeActive = value;

                    // Only an expiry that happens while no request runs shows the alert. The
                    // resets in Enter and Confirm happen with the indicator on and stay silent.
                    if ((!_isVerificationCodeActive) && (!this.IsViIndicator))
                    {
                        // The alert is posted to the main thread, so this setter may be called
                        // from any thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (BankClientService.Session.HasAuth)
                            {
                                _page?.DisplayAlert("Отказано", "Время ожидания операции истекло. Начните операцию заново.", "OK");
                            }
                        });
                    }

                    this.OnPropertyChanged(nameof(this.IsVerificationCodeActive));
                }
            }
        }

        /// <summary>
        /// Время действия code-подтверждения в секундах.
        /// </summary>
        public int VerificationCodeLifeTime => BankClientService.ApiState.SbpVerificationCodeLifeTime;

        /// <summary>
        /// Код подтверждения.
        /// </summary>
        public string ConfirmCode
        {
            get
            {
                return _confirmCode;
            }

            set
            {
                if (_confirmCode != value)
                {
                    // Every non-digit is stripped, so "12 34-56" is stored as "123456". Later
                    // checks can then rely on digits only.
                    Regex regex = new Regex(@"\D");
                    _confirmCode = regex.Replace(value, string.Empty);
                    this.OnPropertyChanged(nameof(this.ConfirmCode));
                }
            }
        }

        /// <summary>
        /// Счетчик попыток ввода кода подтверждения.
        /// </summary>
        public int TryConfirmCount
        {
            get
            {
                return _tryConfirmCount;
            }

            set
            {
                if (_tryConfirmCount != value)
                {
                    _tryConfirmCount = value;
                    this.OnPropertyChanged(nameof(this.TryConfirmCount));
                    this.OnPropertyChanged(nameof(this.StringTryConfirmCount));
                }
            }
        }

        /// <summary>
        /// Попытка, из.
        /// </summary>
        public string StringTryConfirmCount => $"Попытка {_tryConfirmCount} из 3";

        /// <summary>
        /// Команда "Ввести телефон".
        /// </summary>
        public async void Enter()
        {
            try
            {
                // If agreement is declined, Enter ends quietly, before the indicator turns on and
                // before any request is sent.
                if (!(await _page?.OnCheckSbpAgree()))
                {
                    return;
                }

                this.IsViIndicator = true;

                // An empty SBP id and an empty code make this the first step. The server returns
                // the new id in the "sbpID" property.
                OperationRequestData result = await BankClientService.SetSbpDefaultBankOperationSendAsync(string.Empty, string.Empty, this.Phone, null);
                _sbpId = result.GetPropertyValue("sbpID");

                if (string.IsNullOrWhiteSpace(_sbpId))
                {
                    // Without an id Confirm could not continue, so the error goes to the catch and
                    // the phone panel stays shown.
                    throw new Exception("СБП: Ошибка на сервере");
                }
                _dtPrepare = DateTime.Now;
                // Loads the display name of the person's default incoming account. An error here
                // also keeps the phone panel.
                this.SelectedContractAlias = await SetDefaultAccountViewModel.GetDefaultAccountCaption((await BankClientService.GetPersonInfoAsync()).DefaultInAccount, true);

                // лаг на раскрутку таймера кода подтверждения
                await Task.Delay(1000);
                // Setting the flag false then true forces a real change even if it was already
                // true, so a notification goes out and the code timer restarts. The false step
                // shows no alert because IsViIndicator is still on.
                this.IsVerificationCodeActive = false;
                this.IsVerificationCodeActive = true;

                // Each new code starts at attempt 1 with an empty input.
                this.TryConfirmCount = 1;
                this.ConfirmCode = string.Empty;
                // Switches from the phone panel to the code panel.
                this.IsViEnter = false;
                this.IsViConfirm = true;
                this.IsViState = false;
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                // Runs on every path, including the return after declined agreement, where the
                // indicator was never turned on.
                this.IsViIndicator = false;
            }
        }

        /// <summary>
        /// Команда "Подтвердить код подтверждения".
        /// </summary>
        public async void Confirm()
        {
            // This stays false through the local checks, so an empty or short code costs no
            // attempt. It turns true just before the server call, so only failures from that point
            // on are counted.
            bool bServerException = false;

            try
            {
                // An expired code is not sent. The user is told and the page closes, which ends
                // the operation.
                if (!this.IsVerificationCodeActive)
                {
                    await _page?.DisplayAlert("Отказано", "Время ожидания операции истекло. Начните операцию заново.", "OK");
                    await _page?.OnClose();
                    return;
                }

                if (string.IsNullOrWhiteSpace(this.ConfirmCode))
                {
                    throw new Exception("Не введен код подтверждения");
                }

                // The setter keeps digits only, so a length check is enough here. Codes longer
                // than six digits pass and are left to the server.
                if (this.ConfirmCode.Length < 6)
                {
                    throw new Exception("Неверный код подтверждения. Должно быть 6 цифр.");
                }

                this.IsViIndicator = true;

                bServerException = true;
                var result = await BankClientService.SetSbpDefaultBankOperationSendAsync(_sbpId, this.ConfirmCode, this.Phone, null);

                // лаг на раскрутку таймера кода подтверждения
                await Task.Delay(1000);

                // A Denied answer ends the operation at once without counting an attempt. The flag
                // is cleared while the indicator is still on, so no expiry alert follows the
                // refusal.
                if (result.RequestState == RequestsStates.Denied)
                {
                    var reason = string.IsNullOrWhiteSpace(result.Description) ? "Отказ." : result.Description;
                    await _page?.DisplayAlert("Отказано", reason, "OK");
                    this.IsVerificationCodeActive = false;
                    await _page?.OnClose();
                    return;
                }

                // The flag is cleared before the indicator turns off, which keeps the expiry alert
                // silent before the result panel appears.
                this.IsVerificationCodeActive = false;
                this.IsViEnter = false;
                this.IsViConfirm = false;
                this.IsViState = true;
                this.IsViIndicator = false;
            }
            catch (Exception ex)
            {
                // The indicator goes off before the alert, so the code can be edited again
                // afterwards.
                this.IsViIndicator = false;
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }

                // если это серверное исключение, то считается попыткой, иначе нет
                if (bServerException)
                {
                    this.TryConfirmCount++;
                }

                // Enter sets the counter to 1, so failed server calls move it to 2, 3 and then 4,
                // and the page closes on the third failure. Along the way the label reads "Попытка
                // 2 из 3" and "Попытка 3 из 3".
                if (this.TryConfirmCount > 3)
                {
                    await _page?.DisplayAlert(null, "Количество попыток исчерпано.", "OK");
                    await _page?.OnClose();
                }
            }
        }
    }
}
