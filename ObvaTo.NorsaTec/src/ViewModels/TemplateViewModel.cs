/*
 * Edits a template and saves it, either from a completed operation (Operation with its details) or
 * from an existing template whose operation fields are edited through the embedded OperationVM.
 * Save checks the name and, on the template path, rejects a save where nothing changed. It then
 * writes the form into Template and sends it. When the service answers that confirmation is
 * needed, the confirm-code section is shown, and SendConfirmCode sends the same data again with
 * the code. The page closes after a save that needs no confirmation, or after a successful
 * confirmation. Several setters keep a partner flag in step: IsDataMode drives IsTemplateMode,
 * IsDeclarationViewMode drives IsDetailsViewMode, IsViIndicator drives IsEditable, and Period
 * drives IsViPeriod. OperationVM's InitCompleteEvent takes the snapshot that Save compares
 * against.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class TemplateViewModel : BaseViewModel
    {
        /// <summary>
        /// Used to show alerts and to close the page through OnClose.
        /// </summary>
        ICloseViewModelPage _page;
        /// <summary>
        /// Non-null selects the operation path in Save, SendConfirmCode and LoadDetails.
        /// </summary>
        public OperationData Operation { get; private set; }
        /// <summary>
        /// Never null after the constructor. Save writes the form values into it through
        /// SetTemplateData before sending it.
        /// </summary>
        public TemplateData Template { get; private set; }
        bool _isEditable;
        bool _isViIndicator;
        bool _isViPeriod;
        bool _isViConfirmCode;
        bool _isDataMode;
        bool _isTemplateMode;
        bool _isDeclarationViewMode;
        bool _isDetailsViewMode;
        bool _isButtonSaveEnabled;
        bool _isVerificationCodeActive;
        string _name;
        string _caption;
        int _operationId;
        ELKeyValueViewModel _period;
        DateTime _nextDate;
        string _confirmCode;
        /// <summary>
        /// Snapshot of OperationVM's request, taken by InitCompleteHandler. Save compares the
        /// current request with it to detect edits.
        /// </summary>
        public OperationRequestData OldOperationRequest;
        public System.Windows.Input.ICommand SaveCommand { get; protected set; }
        public System.Windows.Input.ICommand SendConfirmCodeCommand { get; protected set; }
        public ObservableCollection<ELKeyValueViewModel> Periods { get; private set; }
        public ObservableCollection<ELKeyValueViewModel> Details { get; private set; }
        public OperationViewModel OperationVM { get; private set; }
        /// <summary>
        /// When od and details are both given, the details are copied, caption replaces the
        /// template's caption, the details view is shown and Save is enabled at once. Otherwise the
        /// declaration view stays on and Save waits for OperationVM's InitCompleteEvent.
        /// OperationVM is created on both paths.
        /// </summary>
        public TemplateViewModel(IOperationViewModelPage page, OperationData od, List<ELKeyValueViewModel> details, string caption, TemplateData td)
        {
            _page = page;
            Operation = od;
            Template = td;
            // Set before the null check. Its setter also turns IsDetailsViewMode off.
            IsDeclarationViewMode = true;
            if (Template == null)
                Template = new TemplateData();
            OperationVM = new OperationViewModel(page, 0, Template.Id, 0, Template.Caption, string.Empty, null,"");
            OperationVM.InitCompleteEvent += InitCompleteHandler;
            Details = new ObservableCollection<ELKeyValueViewModel>();
            if (Operation != null && details != null)
            {
                foreach (var detail in details)
                    Details.Add(detail);
                Template.Caption = caption;
                IsDeclarationViewMode = false;
                IsButtonSaveEnabled = true;
            }
            SaveCommand = new Xamarin.Forms.Command(Save);
            SendConfirmCodeCommand = new Xamarin.Forms.Command(SendConfirmCode);
            // The keys are parsed as ints and compared with Template.Period. SetTemplateData
            // treats 2 as weekly, 3 as monthly and 0 as no repetition.
            Periods = new ObservableCollection<ELKeyValueViewModel>
            {
                new ELKeyValueViewModel("0", "Нет"),
                new ELKeyValueViewModel("1", "Ежедневно"),
                new ELKeyValueViewModel("2", "Еженедельно"),
                new ELKeyValueViewModel("3", "Ежемесячно")
            };
            Caption = Template.Caption;
            Name = Template.Name;
            // Picks the entry whose key equals Template.Period. A period outside 0 to 3 leaves
            // Period null and IsViPeriod false.
            Period = Periods.Where(x => x.Key == Template.Period.ToString()).FirstOrDefault();
            // A template without a next date defaults to tomorrow.
            NextDate = Template.NextDate.HasValue ? Template.NextDate.Value : DateTime.Today.AddDays(1);
            IsEditable = true;
            // The IsViIndicator setter recomputes IsEditable. The true set just above lasts only
            // if the template is active and any operation's respondent is active and not direct.
            IsViIndicator = false;
            IsViConfirmCode = false;
            IsVerificationCodeActive = false;
            // The IsDataMode setter always raises its change and sets IsTemplateMode to true here.
            IsDataMode = false;
        }
        public bool IsEditable 
        { 
            get 
            { 
                return _isEditable; 
            }
            private set 
            { 
                if(_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }
        public bool IsViIndicator 
        { 
            get 
            { 
                return _isViIndicator;
            }
            set 
            { 
                if(_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                }
                // Runs on every set, even an unchanged one. For example, an inactive template is
                // never editable, and with an operation whose respondent is direct the form stays
                // read-only.
                IsEditable = !_isViIndicator && Template.IsActive && (Operation == null || (Operation.IsRespondentActive && !Operation.IsRespondentDirect));
            }
        }
        public bool IsViPeriod 
        { 
            get 
            { 
                return _isViPeriod; 
            }
            set 
            { 
                if(_isViPeriod !=  value)
                {
                    _isViPeriod = value; 
                    OnPropertyChanged(nameof(IsViPeriod));
                }
            }
        }
        public bool IsViConfirmCode
        {
            get
            {
                return _isViConfirmCode;
            }
            private set
            {
                if(_isViConfirmCode != value)
                {
                    _isViConfirmCode = value; 
                    OnPropertyChanged(nameof(IsViConfirmCode));
                    OnPropertyChanged(nameof(IsViEnter));
                }
            }
        }
        /// <summary>
        /// Raised through the IsViConfirmCode setter, because it has no field of its own.
        /// </summary>
        public bool IsViEnter => !IsViConfirmCode;

        public bool IsDataMode 
        { 
            get 
            {
                return _isDataMode;
            }
            set
            {
                // No equality check, so each set raises the change and rewrites IsTemplateMode.
                _isDataMode = value;
                OnPropertyChanged(nameof(IsDataMode));
                IsTemplateMode = !_isDataMode;
            }
        }
        public bool IsTemplateMode
        {
            get
            {
                return _isTemplateMode;
            }
            set
            {
                if(_isTemplateMode != value)
                {
                    _isTemplateMode = value;
                    OnPropertyChanged(nameof(IsTemplateMode));
                }
            }
        }
        public bool IsDeclarationViewMode 
        {
            get
            {
                return _isDeclarationViewMode;
            }
            set
            {
                // No equality check. IsDetailsViewMode always ends up as the opposite value.
                _isDeclarationViewMode = value;
                OnPropertyChanged(nameof(IsDeclarationViewMode));
                IsDetailsViewMode = !IsDeclarationViewMode;
            }
        }
        public bool IsDetailsViewMode
        {
            get
            {
                return _isDetailsViewMode;
            }
            set
            {
                if(_isDetailsViewMode != value)
                {
                    _isDetailsViewMode = value;
                    OnPropertyChanged(nameof(IsDetailsViewMode));
                }
            }
        }
        public bool IsButtonSaveEnabled 
        { 
            get 
            { 
                return _isButtonSaveEnabled; 
            } 
            set 
            { 
                if(_isButtonSaveEnabled != value)
                {
                    _isButtonSaveEnabled = value;
                    OnPropertyChanged(nameof(IsButtonSaveEnabled));
                } 
            } 
        }
        /// <summary>
        /// Turning the flag off while not busy posts an "expired" alert to the main thread when the
        /// session still has auth. ReCreateVerifyCode and SendConfirmCode turn it off while
        /// IsViIndicator is true, so they raise no alert.
        /// </summary>
        public bool IsVerificationCodeActive 
        { 
            get 
            { 
                return _isVerificationCodeActive; 
            } 
            set 
            { 
                if(_isVerificationCodeActive != value)
                {
                    _isVerificationCodeActive = value;
                    if (!_isVerificationCodeActive && !IsViIndicator)
                        Device.BeginInvokeOnMainThread(() => 
                        { 
                            if(BankClientService.Session.HasAuth)
                                _page?.DisplayAlert(null, "Код подтверждения просрочен", "OK"); 
                        });
                    OnPropertyChanged(nameof(IsVerificationCodeActive));
                }
            }
        }
        public string Name 
        { 
            get 
            { 
                return _name;
            } 
            set 
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            } 
        }
        public string Caption 
        { 
            get 
            { 
                return _caption; 
            }
            set
            {
                if(_caption != value)
                {
                    _caption = value;
                    OnPropertyChanged(nameof(Caption));
                }
            }
        }
        public int OperationId 
        { 
            get
            {
                return _operationId;
            }
            set
            {
                if(_operationId != value)
                {
                    _operationId = value;
                    OnPropertyChanged(nameof(OperationId));
                }
            }
        }
        public ELKeyValueViewModel Period 
        { 
            get 
            { 
                return _period; 
            } 
            set 
            {
                if (_period != value)
                {
                    _period = value;
                    OnPropertyChanged(nameof(Period));
                }
                // Evaluated on every set. For example, key "0" gives false and key "2" gives true,
                // so the date picker shows only for repeating periods.
                IsViPeriod = Period != null && int.Parse(Period.Key) > 0;
            } 
        }
        public DateTime NextDate 
        { 
            get 
            { 
                return _nextDate;
            }
            set
            {
                if(_nextDate != value)
                {
                    _nextDate = value;
                    OnPropertyChanged(nameof(NextDate));
                }
            }
        }
        public string ConfirmCode 
        { 
            get 
            { 
                return _confirmCode; 
            }
            set
            {
                if(_confirmCode != value)
                {
                    _confirmCode = value;
                    OnPropertyChanged(nameof(ConfirmCode));
                }
            }
        }
        /// <summary>
        /// Asks the service for a new code for the OperationId set by Save. The flag goes false and
        /// then true, so its change is raised even if it was already true. The false step happens
        /// while busy, so it shows no alert.
        /// </summary>
        public async void ReCreateVerifyCode()
        {
            try
            {
                IsViIndicator = true;
                await BankClientService.ReCreateVerificationCodeAsync(OperationId);
                IsVerificationCodeActive = false;
                IsVerificationCodeActive = true;
            }
            catch (Exception ex)
            {
                if(BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
            }
        }
        /// <summary>
        /// On the template path it validates, checks for changes, prepares the operation, then
        /// edits the template. On the operation path it saves the template from the operation.
        /// Either way, the service's NeedConfirm answer decides whether the page closes or the
        /// confirm-code section opens. Thrown messages, including the validation ones, reach the
        /// user as alerts.
        /// </summary>
        async void Save()
        {
            IsViIndicator = true;
            try
            {
                if (String.IsNullOrWhiteSpace(Name))
                    throw new Exception("Не указано наименование!");
                // The keys in Periods are numeric, so this parse maps the selected period to 0 to
                // 3.
                int period = int.Parse(Period.Key);
                OperationRequestData odr;
                if (Operation == null)
                {
                    OperationRequestData ordOperation = OperationVM.CreateOperationRequest();
                    // True when the operation fields differ from the snapshot taken at init.
                    bool isOperationChanges = !OperationRequestData.CompareValues(ordOperation, OldOperationRequest);
                    bool next_date = true;
                    // For a repeating period the date counts as unchanged only if the template has
                    // a next date with the same calendar day. For example, template next date the
                    // 15th and NextDate the 15th is unchanged. With period 0 the date is ignored.
                    if (period != 0)
                        next_date = (Template.NextDate.HasValue && NextDate.Date == Template.NextDate.Value.Date);
                    // A save where name (trimmed), period, date and operation fields all match is
                    // rejected with an alert, and nothing is sent.
                    if (Name.Trim() == Template.Name.Trim() && period == Template.Period && next_date && !isOperationChanges)
                        throw new Exception("Данные не изменились!");
                    // The prepared operation provides the OperationId that ReCreateVerifyCode
                    // later uses.
                    OperationRequestData tempOdr = await BankClientService.PrepareOperationSendAsync(ordOperation);
                    OperationId = tempOdr.OperationId;
                    // Must run before EditTemplateAsync, which sends Template itself.
                    SetTemplateData(period);
                    odr = await BankClientService.EditTemplateAsync(Template, ordOperation);
                }
                else
                {
                    SetTemplateData(period);
                    odr = await BankClientService.SaveTemplateByOperationAsync(Operation.Id, Template, String.Empty);
                    // The Id the service returns becomes both the template's Id and OperationId.
                    Template.Id = odr.OperationId;
                    OperationId = odr.OperationId;
                }
                if (!odr.NeedConfirm)
                {
                	// The busy flag is left set while the page closes.
                	_page?.OnClose();
                    return;
                }
                //показываем секцию с верификацией
                IsViConfirmCode = true;
                IsVerificationCodeActive = true;
                ConfirmCode = String.Empty;
                IsViIndicator = false;
                if (Operation == null)
                {
                    // Only the template path adds the service's details here. On the operation
                    // path Details was filled in the constructor.
                    if (odr.Details != null)
                    {
                        foreach (var pair in odr.Details)
                            Details.Add(new ELKeyValueViewModel(pair.Key, pair.Value));
                        OnPropertyChanged(nameof(Details));
                    }
                }
            }
            catch (Exception ex)
            {
                IsViIndicator = false;
                if (BankClientService.Session.HasAuth)
                    _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }
        /// <summary>
        /// Copies the trimmed name and the period into Template, sets NextDate only for repeating
        /// periods, and derives DayNumber. Weekly maps Monday to 1 through Saturday to 6, and the
        /// default catches Sunday as 7. Monthly uses the day of the month, so the 31st gives 31.
        /// Any other period gives 0.
        /// </summary>
        private void SetTemplateData(int period)
        {
            Template.Name = Name.Trim();
            Template.Period = period;
            Template.NextDate = (period > 0 ? (DateTime?)NextDate : null);
            if (period == 2)
                switch (NextDate.Date.DayOfWeek)
                {
                    case DayOfWeek.Monday: Template.DayNumber = 1; break;
                    case DayOfWeek.Tuesday: Template.DayNumber = 2; break;
                    case DayOfWeek.Wednesday: Template.DayNumber = 3; break;
                    case DayOfWeek.Thursday: Template.DayNumber = 4; break;
                    case DayOfWeek.Friday: Template.DayNumber = 5; break;
                    case DayOfWeek.Saturday: Template.DayNumber = 6; break;
                    default: Template.DayNumber = 7; break;
                }
            else if (period == 3)
                Template.DayNumber = (int)NextDate.Date.Day;
            else
                Template.DayNumber = 0;
        }

        /// <summary>
        /// Sends the same data as Save's path, now with the code. The operation path passes
        /// ConfirmCode where Save passed an empty string, and the template path rebuilds the
        /// request from OperationVM and attaches the code. The flag is cleared while still busy, so
        /// no expiry alert appears, and then the page closes.
        /// </summary>
        public async void SendConfirmCode()
        {
            try
            {
                IsViIndicator = true;
                if (!IsVerificationCodeActive)
                    throw new Exception("Код подтверждения просрочен");
                if (String.IsNullOrWhiteSpace(ConfirmCode))
                    throw new Exception("Не введен код подтверждения!");
                if (Operation != null)
                    await BankClientService.SaveTemplateByOperationAsync(Operation.Id, Template, ConfirmCode);
                else
                {
                    OperationRequestData odr = OperationVM.CreateOperationRequest();
                    odr.VerificationCode = ConfirmCode;
                    await BankClientService.EditTemplateAsync(Template, odr);
                }
                IsVerificationCodeActive = false;
                _page?.OnClose();
            }
            catch (Exception ex)
            {
                IsViIndicator = false;
                if(BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                // After any failure the entered code is cleared, so a fresh one must be typed.
                ConfirmCode = String.Empty;
            }
        }

        /// <summary>
        /// Applies only to an existing template outside declaration view. On an early return the
        /// finally block still runs and resets the busy flag.
        /// </summary>
        public async void LoadDetails()
        {
            try
            {
                if (Operation != null || IsDeclarationViewMode)
                    return;
                IsViIndicator = true;
                var t = await BankClientService.GetTemplateAsync(Template.Id);
                foreach (var detail in t.Details)
                {
                    // Removes '-', ',', '.' and '0' to test whether the value has any other
                    // character. For example, "0,00" and "-0.00" become empty and are skipped,
                    // while "12,50" becomes "125" and is kept.
                    string significant = detail.Value.Replace("-", "");
                    significant = significant.Replace(",", "");
                    significant = significant.Replace(".", "");
                    significant = significant.Replace("0", "");
                    if (!String.IsNullOrWhiteSpace(significant))
                    {
                        string key = detail.Key.ToLower();
                        string value = detail.Value;
                        // Keys whose lowercase form starts with "сумма", except "сумма
                        // зачисления", get commas turned into dots. For example, "12,50" becomes
                        // "12.50".
                        if (key.Length >= 5 && key.Substring(0, 5) == "сумма" && key != "сумма зачисления")
                            value = detail.Value.Replace(",", ".");
                        Details.Add(new ELKeyValueViewModel(detail.Key, value));
                    }
                }
            }
            catch (Exception ex)
            {
                if(BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
            }
        }
        /// <summary>
        /// Records the request as first loaded, so Save can tell whether the user changed it, and
        /// only then enables Save.
        /// </summary>
        private void InitCompleteHandler(object sender, EventArgs e)
        {
            OldOperationRequest = OperationVM.CreateOperationRequest();
            IsButtonSaveEnabled = true;
        }
    }
}
