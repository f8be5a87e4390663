/*
 * Changes the person's permissions to receive and send SBP transfers, confirmed by a code. The
 * first Enter compares the toggles with the server's person info, sends the new values and
 * switches to confirmation mode with the returned operation id. The next Enter sends the toggles,
 * that id and the typed code, then updates the shared InfoViewModel and leaves the page.
 * ReCreateVerifyCode requests a fresh code for the current toggles. IsVerificationCodeActive
 * tracks the code's lifetime and shows an expiry alert when it turns false while no request is
 * running.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using ObvaTo.VelneLin.Controls;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using Xamarin.Forms;

    /// <summary>
    /// Установка разрешений на прием/списание через СБП.
    /// </summary>
    public class SbpSetEnableViewModel : FsBasePageViewModel
    {
        /// <summary>
        /// Модель представления информации о счетах.
        /// </summary>
        private InfoViewModel _infoVM;

        /// <summary>
        /// Идентификатор запроса.
        /// </summary>
        private int _operationId;

        /// <summary>
        /// Подтверждение.
        /// </summary>
        private bool _isConfirmation;

        /// <summary>
        /// Код подтверждения.
        /// </summary>
        private string _confirmationCode;

        /// <summary>
        /// Доступность бизнес-процесса code-подтверждения.
        /// </summary>
        private bool _isVerificationCodeActive;

        /// <summary>
        /// Получить команду "Ввести".
        /// </summary>
        public ICommand EnterCommand { get; }

        /// <summary>
        /// The old flags seed the toggles. infoVM may be null, in which case nothing is copied back
        /// after success.
        /// </summary>
        public SbpSetEnableViewModel(ContentPage page, InfoViewModel infoVM, bool oldSbpEnableIn, bool oldSbpEnableOut)
            : base(page)
        {
            _infoVM = infoVM;
            this.EnterCommand = new Command(this.Enter);

            this.SbpEnabling = new SbpEnablingViewModel(true)
            {
                IsSbpInToggled = oldSbpEnableIn,
                IsSbpOutToggled = oldSbpEnableOut
            };
        }

        /// <summary>
        /// Разрешения на прием/списание через СБП.
        /// </summary>
        public SbpEnablingViewModel SbpEnabling { get; }

        /// <summary>
        /// Вводится код подтверждения.
        /// </summary>
        public bool IsConfirmation
        {
            get
            {
                return _isConfirmation;
            }

            set
            {
                if (_isConfirmation != value)
                {
                    _isConfirmation = value;
                    this.OnPropertyChanged(nameof(this.IsConfirmation));
                    // EnterButtonText is derived from this flag, so the button label changes with
                    // it.
                    this.OnPropertyChanged(nameof(this.EnterButtonText));
                }
            }
        }

        /// <summary>
        /// Код подтверждения.
        /// </summary>
        public string ConfirmationCode
        {
            get
            {
                return _confirmationCode;
            }

            set
            {
                if (_confirmationCode != value)
                {
                    _confirmationCode = value;
                    this.OnPropertyChanged(nameof(this.ConfirmationCode));
                }
            }
        }

        /// <summary>
        /// Текст на командной кнопке ввода.
        /// </summary>
        public string EnterButtonText => IsConfirmation ? "Подтвердить" : "Установить";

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

                    // ReCreateVerifyCode and Enter reset this flag with the indicator on, so only
                    // an expiry that happens on its own shows the alert.
                    if ((!_isVerificationCodeActive) && (!this.IsVisibleIndicator))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (BankClientService.Session.HasAuth)
                            {
                                this.Page.DisplayAlert(null, "Код подтверждения просрочен", "OK");
                            }
                        });
                    }

                    this.OnPropertyChanged(nameof(this.IsVerificationCodeActive));
                }
            }
        }

        /// <summary>
        /// Новый код подтверждения.
        /// </summary>
        public async Task ReCreateVerifyCode()
        {
            try
            {
                this.IsVisibleIndicator = true;

                // Operation id 0 with an empty code starts a new operation. The returned id
                // replaces the stored one, so Enter confirms against the latest code.
                OperationRequestData value = await BankClientService.SetSbpEnableOperationSendAsync(this.SbpEnabling.IsSbpInToggled, this.SbpEnabling.IsSbpOutToggled, 0, string.Empty);
                _operationId = value.OperationId;

                // Setting the flag false then true forces a change notification even if it was
                // already true, which restarts the code lifetime. The false step is silent because
                // the indicator is on.
                this.IsVerificationCodeActive = false;
                this.IsVerificationCodeActive = true;
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await this.Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                this.IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Команда "Ввести".
        /// </summary>
        public async void Enter()
        {
            try
            {
                // The inner try reports errors, and the outer finally hides the indicator even if
                // showing that alert fails.
                try
                {
                    this.IsVisibleIndicator = true;

                    if (this.IsConfirmation)
                    {
                        if (string.IsNullOrWhiteSpace(this.ConfirmationCode))
                        {
                            throw new Exception("Не введен код подтверждения.");
                        }

                        // An expired code is refused locally, before any server call.
                        if (!this.IsVerificationCodeActive)
                        {
                            throw new Exception("Код подтверждения просрочен");
                        }

                        // Sends the current toggles together with the stored operation id and the
                        // typed code.
                        await BankClientService.SetSbpEnableOperationSendAsync(this.SbpEnabling.IsSbpInToggled, this.SbpEnabling.IsSbpOutToggled, _operationId, this.ConfirmationCode);
                        // This alert is not awaited, so the info update and page pop go ahead
                        // without waiting for the user to dismiss it.
                        this.Page.DisplayAlert(null, "Настройки СБП установлены.", "OK");

                        if (_infoVM != null)
                        {
                            _infoVM.IsSbpEnableIn = this.SbpEnabling.IsSbpInToggled;
                            _infoVM.IsSbpEnableOut = this.SbpEnabling.IsSbpOutToggled;
                        }

                        // The flag is cleared while the indicator is on, so no expiry alert
                        // follows a successful change.
                        this.IsVerificationCodeActive = false;
                        await this.Page.Navigation.PopAsync();
                    }
                    else
                    {
                        var info = await BankClientService.GetPersonInfoAsync();
                        // When both toggles already match the server values, nothing is sent; for
                        // example, receive on and send off on both sides stops here.
                        if (this.SbpEnabling.IsSbpInToggled == info.EnableSbpIn && this.SbpEnabling.IsSbpOutToggled == info.EnableSbpOut)
                        {
                            throw new Exception("Нет изменений.");
                        }

                        try
                        {
                            // The toggles' enabled flags are turned off for the pending request.
                            // If the request fails, the catch turns them back on and rethrows the
                            // error to the outer handler.
                            this.SbpEnabling.IsSbpInEnabled = false;
                            this.SbpEnabling.IsSbpOutEnabled = false;
                            OperationRequestData value = await BankClientService.SetSbpEnableOperationSendAsync(this.SbpEnabling.IsSbpInToggled, this.SbpEnabling.IsSbpOutToggled, 0, string.Empty);
                            _operationId = value.OperationId;
                            // Confirmation mode switches the button label, and the next Enter
                            // takes the confirm branch.
                            this.IsConfirmation = true;
                            this.IsVerificationCodeActive = true;
                        }
                        catch
                        {
                            this.SbpEnabling.IsSbpInEnabled = true;
                            this.SbpEnabling.IsSbpOutEnabled = true;
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (BankClientService.Session.HasAuth)
                    {
                        await this.Page.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                    }
                }
            }
            finally
            {
                this.IsVisibleIndicator = false;
            }
        }
    }
}
