/*
 * Runs a two-step change of the push-confirmation setting. Enter sends the requested IsPushConfirm
 * value for this device with operation id 0 and an empty code, keeps the operation id the service
 * returns, and switches the form from its entry part to its confirmation part. Confirm sends the
 * same value again with that id and the user's code, then copies the value into the shared
 * InfoViewModel and closes the page. IsViIndicator drives both the wait indicator and
 * IsEditEnable, so editing is off while a request is in flight.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using ObvaTo.VelneLin;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class PushSetsViewModel : BaseViewModel
    {
        private ICloseViewModelPage _page;
        /// <summary>
        /// Holds the setting currently applied. It is read at construction and in Enter to detect a
        /// change, and written only after Confirm succeeds.
        /// </summary>
        private InfoViewModel _infoVM;
       
        /// <summary>
        /// Признак отображения индикатора ожидания.
        /// </summary>
        private bool _isViIndicator;
        /// <summary>
        /// Признак видимости части формы для ввода данных.
        /// </summary>
        private bool _isViEnter;
        /// <summary>
        /// Признак видимости части формы для кода подтверждения операции.
        /// </summary>
        private bool _isViConfirm;

        /// <summary>
        /// Идентификатор операции.
        /// </summary>
        private int _operationId;
        /// <summary>
        /// Признак использования Push.
        /// </summary>
        private bool _isPushConfirm;
        /// <summary>
        /// Код подтверждения операции.
        /// </summary>
        private string _confirmCode;

        /// <summary>
        /// Коммандна для ввода данных.
        /// </summary>
        public ICommand EnterCommand { get; protected set; }
       
        /// <summary>
        /// Команда для подтверждения операции.
        /// </summary>
        public ICommand ConfirmCommand { get; protected set; }

        public PushSetsViewModel(ICloseViewModelPage page, InfoViewModel infoVM)
        {
            this._page = page;
            this._infoVM = infoVM;
           
            this.EnterCommand = new Command(this.Enter);
            this.ConfirmCommand = new Command(this.Confirm);

            this.IsViIndicator = false;
            this.IsViEnter = true;
            this.IsViConfirm = false;
            // The form starts from the stored value, so pressing Enter with no edits reports that
            // nothing changed.
            this.IsPushConfirm = _infoVM.IsPushConfirm;
        }

        /// <summary>
        /// Редактирование включено.
        /// </summary>
        public bool IsEditEnable => !this._isViIndicator;
      
     
        public bool IsViIndicator
        {
            get => this._isViIndicator;

            set
            {
                if (this._isViIndicator != value)
                {
                    this._isViIndicator = value;
                    this.OnPropertyChanged("IsViIndicator");
                    // IsEditEnable is computed from this flag, so it must be raised here too, or
                    // the view would keep the old enabled state.
                    this.OnPropertyChanged("IsEditEnable");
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
                    this.OnPropertyChanged("IsViEnter");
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
                    this.OnPropertyChanged("IsViConfirm");
                }
            }
        }

        public bool IsPushConfirm
        {
            get => this._isPushConfirm;

            set
            {
                if (this._isPushConfirm != value)
                {
                    this._isPushConfirm = value;
                    this.OnPropertyChanged("IsPushConfirm");
                }
            }
        }

        public string ConfirmCode
        {
            get => this._confirmCode;

            set
            {
                if (this._confirmCode != value)
                {
                    this._confirmCode = value;
                    this.OnPropertyChanged("ConfirmCode");
                }
            }
        }

        public async void Enter()
        {
            try
            {
                // Toggling back to the stored value also counts as no change, so a request is sent
                // only when the value differs from _infoVM.
                if(IsPushConfirm == _infoVM.IsPushConfirm)
                {
                    throw new Exception("Нет изменений.");
                }

                this.IsViIndicator = true;

                // First call, with id 0 and an empty code. The OperationId it returns is kept for
                // the second call in Confirm.
                OperationRequestData result = await BankClientService.SetPushNotificationOperationSendAsync(SettingService.DeviceID,IsPushConfirm,0,string.Empty);
                this._operationId =result.OperationId;

                // Clears any code left over from an earlier attempt before the confirmation part
                // appears.
                this.ConfirmCode = string.Empty;
                this.IsViEnter = false;
                this.IsViConfirm = true;
            }
            catch (Exception ex)
            {
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                // Runs on success and on failure, so editing is re-enabled in both cases. On
                // failure the entry part stays visible.
                this.IsViIndicator = false;
            }
        }

        /// <summary>
        /// Подтверждение выполнения операции.
        /// </summary>
        public async void Confirm()
        {
            try
            {
                // Only emptiness is checked here. Whether the code is correct is decided by the
                // service call, whose exception is shown below.
                if (string.IsNullOrWhiteSpace(this.ConfirmCode))
                {
                    throw new Exception("Не введен код подтверждения");
                }

                this.IsViIndicator = true;
                // Second call, with the saved operation id and the entered code. If it throws, the
                // setting held in _infoVM is left unchanged.
                await BankClientService.SetPushNotificationOperationSendAsync(SettingService.DeviceID, IsPushConfirm, _operationId, this.ConfirmCode);
                _page?.DisplayAlert(null, "Настройки PUSH установлены.", "OK");
                // The shared InfoViewModel is updated only after the service call has completed
                // without throwing.
                _infoVM.IsPushConfirm = IsPushConfirm;
                await _page.OnClose();
            }        
            catch (Exception ex)
            {
                // The indicator is cleared only on failure; on success the page closes instead.
                this.IsViIndicator = false;
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }
    }
}
