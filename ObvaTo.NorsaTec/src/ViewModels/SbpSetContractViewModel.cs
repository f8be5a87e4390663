/*
 * Sets the account for incoming SBP transfers in two server calls. Enter calls
 * SetSbpContractOperationSendAsync with operation id 0 and an empty code, and keeps the returned
 * operation id. Confirm repeats the call with that id and the digits the user typed. IsViEnter,
 * IsViConfirm and IsViState switch the visible step from input to confirmation to result.
 * _tryConfirmCount counts attempts: it is 1 after Enter and grows with each failed server
 * confirmation. The page closes once it passes 3.
 */
using ObvaTo.VelneLin.Services;
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Установка счёта для входящих переводов СБП с подтверждением кодом из SMS (три попытки),
    /// по шагам, как установка банка по умолчанию: ввод, подтверждение, итог
    /// </summary>
    public class SbpSetContractViewModel : BaseViewModel
    {
        private readonly ICloseViewModelPage _page;
        private readonly string _contractRefId;
        private bool _isViIndicator;
        private bool _isViEnter = true;
        private bool _isViConfirm;
        private bool _isViState;
        private string _confirmCode = string.Empty;
        /// <summary>
        /// Shown as "attempt N of 3"; it stays 0 until Enter succeeds.
        /// </summary>
        private int _tryConfirmCount;
        /// <summary>
        /// Returned by Enter and sent back with the code; 0 until then.
        /// </summary>
        private int _operationId;

        public SbpSetContractViewModel(ICloseViewModelPage page, string contractRefId, string contractAlias, string phone)
        {
            _page = page;
            _contractRefId = contractRefId;
            ContractAlias = contractAlias;
            Phone = phone;
            EnterCommand = new Command(Enter);
            ConfirmCommand = new Command(Confirm);
        }

        public ICommand EnterCommand { get; }

        public ICommand ConfirmCommand { get; }

        public string ContractAlias { get; }

        public string Phone { get; }

        public bool IsEditEnable => !_isViIndicator;

        public bool IsViIndicator
        {
            get => _isViIndicator;
            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                    // IsEditEnable is derived from this flag, so it needs its own notification for
                    // inputs to lock and unlock during a request.
                    OnPropertyChanged(nameof(IsEditEnable));
                }
            }
        }

        public bool IsViEnter
        {
            get => _isViEnter;
            set
            {
                _isViEnter = value;
                OnPropertyChanged(nameof(IsViEnter));
            }
        }

        public bool IsViConfirm
        {
            get => _isViConfirm;
            set
            {
                _isViConfirm = value;
                OnPropertyChanged(nameof(IsViConfirm));
            }
        }

        public bool IsViState
        {
            get => _isViState;
            set
            {
                _isViState = value;
                OnPropertyChanged(nameof(IsViState));
            }
        }

        /// <summary>
        /// Код подтверждения, только цифры
        /// </summary>
        public string ConfirmCode
        {
            get => _confirmCode;
            set
            {
                // Every non-digit is stripped, so "12-34 56" becomes "123456"; null becomes an
                // empty string.
                _confirmCode = Regex.Replace(value ?? string.Empty, @"\D", string.Empty);
                OnPropertyChanged(nameof(ConfirmCode));
            }
        }

        public string StringTryConfirmCount => $"Попытка {_tryConfirmCount} из 3";

        /// <summary>
        /// Запросить код: сервер создаёт операцию и отправляет SMS
        /// </summary>
        private async void Enter()
        {
            try
            {
                IsViIndicator = true;
                // Operation id 0 with an empty code asks the server to start a new operation.
                var result = await BankClientService.SetSbpContractOperationSendAsync(_contractRefId, Phone, 0, string.Empty);
                _operationId = result.OperationId;
                // The first confirmation after a successful Enter counts as attempt 1.
                _tryConfirmCount = 1;
                OnPropertyChanged(nameof(StringTryConfirmCount));
                // Clears any code left from before, so the confirmation field starts empty.
                ConfirmCode = string.Empty;
                IsViEnter = false;
                IsViConfirm = true;
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
            }
        }

        /// <summary>
        /// Подтвердить кодом; ошибка сервера расходует попытку, после третьей страница закрывается
        /// </summary>
        private async void Confirm()
        {
            bool serverCall = false;
            try
            {
                // A code with fewer than 6 digits is refused here, with no server call and without
                // using an attempt; longer codes are sent as they are.
                if (ConfirmCode.Length < 6)
                    throw new Exception("Неверный код подтверждения. Должно быть 6 цифр.");

                IsViIndicator = true;
                // Marks the point after which a failure comes from the server, so only server
                // failures use up an attempt.
                serverCall = true;
                await BankClientService.SetSbpContractOperationSendAsync(_contractRefId, Phone, _operationId, ConfirmCode);
                // Cached person info is reset so the next read picks up the new SBP account from
                // the server.
                BankClientService.PersonInfoCacheReset();
                IsViConfirm = false;
                IsViState = true;
            }
            catch (Exception ex)
            {
                // The indicator is turned off before the alert so the spinner is not left behind
                // the message.
                IsViIndicator = false;
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                if (serverCall)
                {
                    _tryConfirmCount++;
                    OnPropertyChanged(nameof(StringTryConfirmCount));
                }
                // After Enter the count is 1, and failed server confirmations raise it to 2, 3 and
                // then 4. The third failure gives 4 > 3 and closes the page. Short-code errors
                // never raise the count, so they never close it.
                if (_tryConfirmCount > 3)
                {
                    await _page.DisplayAlert(null, "Количество попыток исчерпано.", "OK");
                    await _page.OnClose();
                }
            }
            finally
            {
                IsViIndicator = false;
            }
        }
    }
}
