/*
 * Drives the confirmation step of an operation. It takes the property rows of the parent
 * OperationViewModel that should appear for confirmation and holds the entered verification code.
 * On Confirm it builds the request from the parent, adds the respondent and verification codes,
 * and sends it through BankClientService.ExecuteCatalogOperation. IsVisibleIndicator is the shared
 * busy flag: setting it also flips IsEditable, Confirm refuses to start while it is on, and the
 * code-expiry alert stays silent while it is on. ReCreateVerifyCode asks the server for a new code
 * and then switches the activity flag off and back on. Results reach the user through the page,
 * first by OnNext and then by alerts.
 */
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    //  вьюмодель для работы на странице подтверждении совершения операции
    public class OperationConfirmViewModel : BaseViewModel
    {
        /// <summary>
        /// Page used for alerts and for moving on after execution; OperationConfirmView, the one
        /// creator, hands in itself.
        /// </summary>
        private IOperationViewModelPage _page;

        /// <summary>
        /// Parent operation form. Caption, the images, the confirm and info flags, the operation id
        /// and the request itself are all read from it on demand. Properties holds the same row
        /// objects as the parent's collection.
        /// </summary>
        private OperationViewModel OperationMainVM;

        /// <summary>
        /// Wraps the async void Confirm, so the command returns before the request finishes;
        /// overlapping taps are stopped only by the indicator guard inside Confirm.
        /// </summary>
        public ICommand ConfirmCommand { get; protected set; }

        /// <summary>
        /// Готовое описание операции для подтверждения, загружаем с сервера
        /// </summary>
        public OperationData CurrentOperationData { get; private set; }

        public OperationConfirmViewModel(IOperationViewModelPage page, OperationViewModel operationMainVM)
        {
            _page = page;

            OperationMainVM = operationMainVM;

            // Keeps rows that are not Action buttons and either have ConfirmView 0 or 1, or have
            // the default -1 and are visible on the main form. For example, a visible row left at
            // -1 is shown, a hidden row at -1 is dropped, a hidden row set to 0 is still shown,
            // and any other ConfirmView value is dropped. Visibility is read once here, so later
            // changes on the main form do not add or remove rows.
            Properties = new ObservableCollection<OperationPropertyViewModel>(OperationMainVM.Properties.Where(x => x.Declaration.Type != DeclarationPropertiesTypes.Action && (x.ConfirmView == -1 && x.IsVisible || x.ConfirmView == 0 || x.ConfirmView == 1)));

            // The setter also runs its IsEditable update even though the field is already false,
            // so the form starts editable.
            IsVisibleIndicator = false;

            ConfirmCommand = new Command(Confirm);

            // Empty rather than null; Confirm treats both the same through IsNullOrWhiteSpace.
            VerifyCode = String.Empty;
        }

        /// <summary>
        /// Необходимость показа информации перед исполнением
        /// </summary>
        public bool IsNeedInfoBeforeExecute => OperationMainVM.IsNeedInfoBeforeExecute;

        /// <summary>
        /// Необходимость ввода кода подтверждения
        /// </summary>
        public bool IsNeedConfirm => OperationMainVM.IsNeedConfirm;

        private bool _isEditable;

        /// <summary>
        /// Можно ли редактировать форму
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            private set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged("IsEditable");
                }
            }
        }

        private bool _isVisibleIndicator;

        /// <summary>
        /// Отображать или нет состояния процесса
        /// </summary>
        public bool IsVisibleIndicator
        {
            get
            {
                return _isVisibleIndicator;
            }
            private set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged("IsVisibleIndicator");
                }
                // Runs on every assignment, not only on a change, so IsEditable is the inverse of
                // the indicator after any set.
                IsEditable = !_isVisibleIndicator;
            }
        }

        /// <summary>
        /// Starts true, so the code sent for the operation counts as valid until something sets
        /// this to false.
        /// </summary>
        private bool _isVerificationCodeActive = true;

        /// <summary>
        /// Код подтверждения активен или нет, если активен то можно вводить код подтверждения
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
                    // The expiry alert fires only when a code is required, the flag has just
                    // turned false, and no request is running. The indicator check keeps
                    // ReCreateVerifyCode's false-then-true toggle from showing the alert, because
                    // that toggle happens while the indicator is on. The alert is posted to the
                    // main thread so this setter can be called off the UI thread, and the session
                    // is checked again when the alert runs.
                    if (IsNeedConfirm && !_isVerificationCodeActive && !IsVisibleIndicator)
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { if (BankClientService.Session.HasAuth) _page?.DisplayAlert(null, "Код подтверждения просрочен", "OK"); });
                    OnPropertyChanged("IsVerificationCodeActive");
                }
            }
        }

        /// <summary>
        /// Подготовленные на сервере параметры для выполнения операции
        /// </summary>
        public ObservableCollection<OperationPropertyViewModel> Properties { get; set; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public String Caption => OperationMainVM.Caption;

        private string _verifyCode;

        /// <summary>
        /// Код подтверждения
        /// </summary>
        public String VerifyCode
        {
            get
            {
                return _verifyCode;
            }
            set
            {
                if (_verifyCode != value)

                {
                    _verifyCode = value;
                    OnPropertyChanged("VerifyCode");

                }
            }
        }

        /// <summary>
        /// Изображение логотипа
        /// </summary>
        public String BigImage => OperationMainVM.BigImage;

        /// <summary>
        /// Нужна ли иллюстрация
        /// </summary>
        public Boolean IsViBigImage => OperationMainVM.IsViBigImage;

        /// <summary>
        /// Повторный код подтверждения
        /// </summary>
        public async void ReCreateVerifyCode()

        {
            try
            {
                // Turning the indicator on first blocks Confirm and makes the form read-only while
                // the new code is requested.
                IsVisibleIndicator = true;

                await BankClientService.ReCreateVerificationCodeAsync(OperationMainVM.OperationId);

                // Setting false and then true raises two change notifications, so anything
                // watching sees a fresh activation even when the flag was already true.
                IsVerificationCodeActive = false;
                IsVerificationCodeActive = true;
            }
            catch (Exception e)

            {
                // Errors are shown only while the session is authenticated, so failures after
                // sign-out raise no alert.
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Выполняем операцию
        /// </summary>
        public async void Confirm()
        {
            // Guards against a second execution while a request is running; it stands before the
            // try, so its finally does not clear the indicator of that running request.
            if (IsVisibleIndicator) return;

            try
            {
                // Both checks throw into the catch below, which shows the message as an alert, so
                // validation failures take the same path as server errors. They run before the
                // indicator is turned on.
                if (IsNeedConfirm && !IsVerificationCodeActive)
                    throw new Exception("Код подтверждения просрочен");

                if (IsNeedConfirm && string.IsNullOrWhiteSpace(VerifyCode))
                    throw new Exception("Не введен код подтверждения.");

                IsVisibleIndicator = true;

                // Start time for the ten-second minimum below.
                DateTime dtStart = DateTime.Now;

                var requestData = OperationMainVM.CreateOperationRequest();

                // The respondent code is copied only when the main form has a non-blank one;
                // otherwise the request keeps its own value.
                if (!String.IsNullOrWhiteSpace(OperationMainVM.RespondentCode))
                {
                    requestData.RespondentCode = OperationMainVM.RespondentCode;
                }

                // The code is attached even when IsNeedConfirm is false, in which case it holds
                // whatever was typed, empty by default.
                requestData.VerificationCode = VerifyCode;

                var (ordResp, curOper) = await BankClientService.ExecuteCatalogOperation(requestData);

                CurrentOperationData = curOper;

                // если операция принята на исполнение - сделаем чтобы все показывалось минимум 10 секунд для анимации
                if (ordResp.RequestState == RequestsStates.Executing)
                {
                    // Example: if the call took 3,200 ms, the method waits a further 6,800 ms; if
                    // it took 12,000 ms, there is no wait. The cast drops fractions of a
                    // millisecond.
                    var delay = (DateTime.Now - dtStart).TotalMilliseconds;

                    if (delay < 10000)

                        await Task.Delay(10000 - (int)delay);
                }
                // OnNext runs before any alert, so the page moves on first and the result message
                // is shown afterwards.
                _page?.OnNext();

                if (!String.IsNullOrWhiteSpace(ordResp.Message))
                    await _page?.DisplayAlert(null, ordResp.Message, "OK");

                // A status alert chosen from RequestState appears only when the server returned no
                // operation description; when a description is returned, no status alert is shown
                // here.
                if (CurrentOperationData == null)

                {
                    if (ordResp.RequestState == RequestsStates.Denied)
                        await _page?.DisplayAlert(null, "Отказано.", "OK");
                    else if (ordResp.RequestState == RequestsStates.ExecuteError)
                        await _page?.DisplayAlert(null, "Ошибка исполнения.", "OK");
                    else if (ordResp.RequestState == RequestsStates.Executing)
                        await _page?.DisplayAlert(null, "Принято на исполнение.", "OK");
                    else

                        await _page?.DisplayAlert(null, "Успешно.", "OK");

                }
            }
            catch (Exception e)

            {
                // A message starting with this text gets a fixed lockout alert and skips the
                // session check. The return still passes through finally, so the indicator is
                // cleared.
                if (e.Message.StartsWith("Зафиксирован подбор кода подтверждения"))
                {
                    await _page?.DisplayAlert(null, "Зафиксирована попытка подбора кода подтверждения. Вход в приложение временно заблокирован.", "OK");

                    return;
                }

                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
            }
            finally

            {
                // Cleared on every path past the guard, including the validation throws, which
                // never turned it on.
                IsVisibleIndicator = false;
            }
        }
    }
}
