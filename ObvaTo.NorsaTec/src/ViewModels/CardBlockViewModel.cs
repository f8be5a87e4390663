/*
 * Drives two two-step card dialogs: changing a card's PIN, and blocking or unblocking a card. Each
 * view model first sends a prepare request and keeps the operation id the server returns. It then
 * switches the page from the prepare step to the confirm step, where a second request sends back
 * that id with the confirmation code. The PrepareStep and ConfirmStep setters keep the two flags
 * opposite, and the busy flag IsViIndicator drives IsEditable. Errors from either step are shown
 * as an alert only while the session is authorised, and a finished confirm closes the page through
 * ICloseViewModelPage.
 */
using System;
using System.Windows.Input;
using ObvaTo.VelneLin.Data;
using Xamarin.Forms;
using ObvaTo.VelneLin.Services;
using System.Text.RegularExpressions;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class CardPinCodeViewModel : BaseViewModel
    {
        private readonly ICloseViewModelPage _page;

        #region Свойства

        /// <summary>
        /// Both values come from the Prepare response and are sent back with Confirm, so the second
        /// request refers to the same operation.
        /// </summary>
        private int _operationId;
        private string _operationReferenceId = null;

        private bool _prepareStep;
        private string _newPin;

        private bool _confirmStep;

        private bool _isViIndicator;
        private bool _isEditable;
        private string _confirmCode;

        private ELCardViewModel ELCard { get; }
        private CardViewModel Card { get; }
        private ELContractViewModel ELContract { get; }

        public ICommand PrepareCommand { get; }
        public ICommand ConfirmCommand { get; }

        #endregion

        public CardPinCodeViewModel(ICloseViewModelPage page, ELCardViewModel elCard)
        {
            _page = page;

            ELCard = elCard;
            PrepareCommand = new Command(Prepare);
            ConfirmCommand = new Command(Confirm);

            PrepareStep = true;
            // Set directly because IsViIndicator starts false and its setter, which normally
            // drives IsEditable, has not run yet.
            IsEditable = true;
        }

        public bool PrepareStep
        {
            get
            {
                return _prepareStep;
            }
            set
            {
                // Setting either step flips the other, and the recursion stops because the field
                // is stored first. For example, PrepareStep = false sets ConfirmStep = true, whose
                // setter sets PrepareStep = false again; that value is already stored, so the call
                // returns.
                if (_prepareStep != value)
                {
                    _prepareStep = value;
                    ConfirmStep = !_prepareStep;
                    OnPropertyChanged(nameof(PrepareStep));
                }
            }
        }

        public string NewPin
        {
            get
            {
                return _newPin;
            }
            set
            {
                if (_newPin != value)
                {
                    _newPin = value;
                    OnPropertyChanged(nameof(NewPin));
                }
            }
        }

        public bool ConfirmStep
        {
            get
            {
                return _confirmStep;
            }
            set
            {
                if (_confirmStep != value)
                {
                    _confirmStep = value;
                    PrepareStep = !_confirmStep;
                    OnPropertyChanged(nameof(ConfirmStep));
                }
            }
        }

        /// <summary>
        /// Признак обновления данных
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
                    // Unlike the statement screens, IsEditable changes here only when the
                    // indicator value actually changes.
                    IsEditable = !_isViIndicator;
                    OnPropertyChanged(nameof(IsViIndicator));
                }
            }
        }

        /// <summary>
        /// Признак доступности редактирования
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }

        /// <summary>
        /// Код подтверждения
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
                    Regex regexp = new Regex(@"\D");
                    // Strips every non-digit, so "12-34 " is stored as "1234". The change
                    // notification then lets the entry show the cleaned text.
                    _confirmCode = regexp.Replace(value, string.Empty);
                    OnPropertyChanged(nameof(ConfirmCode));
                }
            }
        }

        public async void Prepare()
        {
            try
            {
                IsViIndicator = true;
                // The first call sends only the card reference and the new PIN; Confirm passes the
                // same empty string in the same position.
                var operationData = await BankClientService.SetCardPinCodeOperationSendAsync(ELCard.Data.ReferenceId, string.Empty, NewPin);
                _operationId = operationData.OperationId;
                // The operation reference is read as a named property of the response and is
                // needed by Confirm.
                _operationReferenceId = operationData.GetPropertyValue("operationReferenceId");
                ConfirmStep = true;
            }
            catch (Exception exception)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsViIndicator = false;
            }
        }

        public async void Confirm()
        {
            try
            {
                // Checked before the busy flag is set, so this error goes straight to the catch
                // alert.
                if (string.IsNullOrWhiteSpace(ConfirmCode))
                    throw new Exception("Не введен код подтверждения");

                IsViIndicator = true;

                // Sends the same card and PIN again, together with the id and reference from
                // Prepare and the cleaned code.
                var data = await BankClientService.SetCardPinCodeOperationSendAsync(ELCard.Data.ReferenceId, string.Empty, NewPin, _operationId, null, ConfirmCode, _operationReferenceId);
                // Executed shows success and Denied shows a refusal that asks the user to start
                // over; any other state throws to the catch.
                if (data.RequestState != RequestsStates.Executed)
                {
                    if (data.RequestState == RequestsStates.Denied)
                    {
                        _page?.DisplayAlert("Отказано", "Попробуйте начать операцию заново", "Ok");
                    }
                    else
                        throw new Exception("Технические проблемы на сервере");
                }
                else
                    _page?.DisplayAlert(null, "PIN успешно изменен", "Ok");


                // Reached after success or denial; a thrown error skips the close, so the dialog
                // stays open.
                _page.OnClose();
            }
            catch (Exception exception)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsViIndicator = false;
            }
        }


    }

    public class CardBlockUnblockConfirmViewModel : BaseViewModel
    {
        private readonly ICloseViewModelPage _page;

        #region Свойства

        /// <summary>
        /// Id of the prepared operation, reused by ReCreateVerifyCode and Confirm.
        /// </summary>
        private int _operationId;

        private bool _prepareStep;

        private bool _confirmStep;

        /// <summary>
        /// Becomes true only when the prepare response asks for a code; nothing here sets it back
        /// to false.
        /// </summary>
        private bool _needConfirm;

        private bool _isViIndicator;
        private bool _isEditable;
        private bool _isVerificationCodeActive;
        private string _confirmCode;

        private ELCardViewModel ELCard { get; }
        private CardViewModel Card { get; }
        private ELContractViewModel ELContract { get; }

        public ICommand PrepareCommand { get; }
        public ICommand ConfirmCommand { get; }

        #endregion

        public CardBlockUnblockConfirmViewModel(ICloseViewModelPage page, ELCardViewModel elCard, ELContractViewModel elContract, CardViewModel card)
        {
            _page = page;

            ELCard = elCard;
            ELContract = elContract;
            Card = card;

            PrepareCommand = new Command(Prepare);
            ConfirmCommand = new Command(Confirm);

            PrepareStep = true;
            // Set directly because the IsViIndicator setter, which normally drives it, has not run
            // yet.
            IsEditable = true;
        }
        /// <summary>
        /// An active card is offered blocking; any other
        /// state offers unblocking.
        /// </summary>
        public string Caption => ELCard.Data.CardState == CardsStates.Active ? "Заблокировать карту" : "Разблокировать карту";

        public bool PrepareStep
        {
            get
            {
                return _prepareStep;
            }
            set
            {
                if (_prepareStep != value)
                {
                    _prepareStep = value;
                    // Flips ConfirmStep the same way as in the PIN dialog; the field is stored
                    // first, so the mutual calls stop after one round.
                    ConfirmStep = !_prepareStep;
                    OnPropertyChanged(nameof(PrepareStep));
                }
            }
        }

        public bool ConfirmStep
        {
            get
            {
                return _confirmStep;
            }
            set
            {
                if (_confirmStep != value)
                {
                    _confirmStep = value;
                    PrepareStep = !_confirmStep;
                    OnPropertyChanged(nameof(ConfirmStep));
                }
            }
        }

        public bool NeedConfirm
        {
            get
            {
                return _needConfirm;
            }
            set
            {
                if (_needConfirm != value)
                {
                    _needConfirm = value;
                    OnPropertyChanged(nameof(NeedConfirm));
                }
            }
        }

        /// <summary>
        /// Признак обновления данных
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
                    IsEditable = !_isViIndicator;
                    OnPropertyChanged(nameof(IsViIndicator));
                }
            }
        }

        /// <summary>
        /// Признак доступности редактирования
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }

        public bool IsVerificationCodeActive
        {
            get { return _isVerificationCodeActive; }
            set
            {
                if (_isVerificationCodeActive != value)
                {
                    _isVerificationCodeActive = value;
                    // A change to false while no request runs is treated as expiry and raises an
                    // alert on the main thread, only while authorised. The same change made while
                    // the indicator is on, as in ReCreateVerifyCode and Confirm, shows nothing.
                    if (!_isVerificationCodeActive && !IsViIndicator)
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (BankClientService.Session.HasAuth)
                            {
                                _page?.DisplayAlert(null, "Код подтверждения просрочен", "OK");
                            }
                        });

                    OnPropertyChanged(nameof(IsVerificationCodeActive));
                }
            }
        }

        /// <summary>
        /// Код подтверждения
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
                    Regex regexp = new Regex(@"\D");
                    // Keeps digits only, so the length check in Confirm counts digits; "12a" is
                    // stored as "12".
                    _confirmCode = regexp.Replace(value, string.Empty);
                    OnPropertyChanged(nameof(ConfirmCode));
                }
            }
        }

        /// <summary>
        /// Card number and alias for display, read from the CardViewModel passed to the
        /// constructor.
        /// </summary>
        public string Number => Card.Number;
        public string Alias => Card.Alias;

        public async void Prepare()
        {
            try
            {
                IsViIndicator = true;
                // The last argument is true for an active card, so the same call prepares a block
                // for an active card and an unblock for any other state.
                var operationData = await BankClientService.BlockUnblockCardPrepareOperationSendAsync(ELContract.Data.ReferenceId, ELCard.Data.ReferenceId, ELCard.Data.CardState == CardsStates.Active);
                _operationId = operationData.OperationId;

                if (operationData.NeedConfirm)
                {
                    NeedConfirm = true;
                }

                ConfirmStep = true;
                // The code counts as valid only when one is needed. When none is required the flag
                // stays false and Confirm skips every code check.
                IsVerificationCodeActive = NeedConfirm;
            }
            catch (Exception exception)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsViIndicator = false;
            }
        }

        public async void ReCreateVerifyCode()
        {
            try
            {
                IsViIndicator = true;
                await BankClientService.ReCreateVerificationCodeAsync(_operationId);
                // The change to false raises no expiry alert because the indicator is still on;
                // subscribers then see the code become active again.
                IsVerificationCodeActive = false;
                IsVerificationCodeActive = true;
            }
            catch (Exception exception)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsViIndicator = false;
            }
        }

        public async void Confirm()
        {
            try
            {
                // These checks apply only when a code is needed and run in order: expired, empty,
                // then shorter than four digits. For example, a stored "12" passes the first two
                // and fails the third.
                if (NeedConfirm && !IsVerificationCodeActive)
                    throw new Exception("Код подтверждения просрочен");

                if (NeedConfirm && string.IsNullOrWhiteSpace(ConfirmCode))
                    throw new Exception("Не введен код подтверждения");

                if (NeedConfirm && ConfirmCode.Length < 4)
                    throw new Exception("Неверный код подтверждения. Должно быть 4 цифры.");

                IsViIndicator = true;
                // The card state has not been changed yet, so the block flag matches the one sent
                // by Prepare.
                var data = await BankClientService.BlockUnblockCardExecuteOperationSendAsync(ELContract.Data.ReferenceId, ELCard.Data.ReferenceId, ELCard.Data.CardState == CardsStates.Active, _operationId, ConfirmCode);
                if (data.RequestState != RequestsStates.Executed)
                {
                    throw new Exception("Технические проблемы на сервере");
                }

                // The message is chosen before the state flips below, so an active card reports
                // that it was blocked.
                _page?.DisplayAlert("Успешно", ELCard.Data.CardState == CardsStates.Active ? "Ваша карта заблокирована" : "Ваша карта разблокирована", "OK");
                // The local state flips between Active and Issued; any other starting state
                // becomes Active.
                ELCard.Data.CardState = ELCard.Data.CardState == CardsStates.Active ? CardsStates.Issued : CardsStates.Active;
                // Broadcasts OnRefreshContracts with the page as sender, then updates the card
                // view model and, if present, its contract from the new state.
                MessagingCenter.Send(_page as Page, "OnRefreshContracts");
                Card.UpdateCardState();
                Card.CardContract?.UpdateFromCard();
                
                // Cleared while the indicator is still on, so no expiry alert appears.
                IsVerificationCodeActive = false;

                // Reached only after an executed request; failures keep the dialog open through
                // the catch.
                _page.OnClose();
            }
            catch (Exception exception)
            {
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, exception.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                IsViIndicator = false;
            }
        }


    }
}
