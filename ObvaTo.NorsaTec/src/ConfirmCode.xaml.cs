/*
 * Shows a verification code entry with two countdowns: how long the code stays valid and how long
 * until a new code may be requested. Setting IsVerificationCodeActive to true makes the entry
 * editable, records the start time and starts a loop on the main thread. Once a second, the loop
 * recomputes both countdowns from the wall-clock time elapsed and writes the label text. When the
 * validity countdown reaches zero, the loop clears IsVerificationCodeActive, which clears and
 * locks the entry. ReCreateVerifyCode raises ReCreateVerifyCodeEvent only once the resend
 * countdown has run out.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.VelneLin.Services;


namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]



    public partial class ConfirmCode : StackLayout
    {
        /// <summary>
        /// Seconds left before the code expires; the loop in ReCreateVerifyCodeTimer runs while this is above
        /// zero.
        /// </summary>
        private int _liveTimeTimer = 0;
        /// <summary>
        /// Seconds left until resending is allowed; ReCreateVerifyCode returns early while this is
        /// above zero.
        /// </summary>
        private int _reCreateCodeTimer = 0;
        /// <summary>
        /// Both countdowns are derived from this instant rather than decremented, so delays in
        /// Task.Delay do not make them drift.
        /// </summary>
        private DateTime _timeWhenTimerStart;
        /// <summary>
        /// Guards reads and writes of the two countdown fields between the loop and the resend
        /// handler.
        /// </summary>
        private object _lockerReCreateVerifyCodeTimer = new object();

        /// <summary>
        /// Set while the loop runs so a second activation does not start a parallel loop.
        /// </summary>
        public bool _isReCreateVerifyCodeTimerActive;

        /// <summary>
        /// Resend delay in seconds; the loop copies it into _reCreateCodeTimer at start and
        /// subtracts elapsed time from it each tick.
        /// </summary>
        public int ReCreateVerificationCodeLifeTime = 30;
       


        public delegate void ReCreateVerifyCodeEventHandler();
        public event ReCreateVerifyCodeEventHandler ReCreateVerifyCodeEvent;


        #region BindableProperty

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(ConfirmCode), default(string),
                BindingMode.TwoWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty VerificationCodeLifeTimeProperty =
         BindableProperty.Create("VerificationCodeLifeTime", typeof(int), typeof(ConfirmCode), null,
             BindingMode.OneWay);
        public int VerificationCodeLifeTime
        {
            get { return (int)GetValue(VerificationCodeLifeTimeProperty); }
            set { SetValue(VerificationCodeLifeTimeProperty, value); }
        }

        public static readonly BindableProperty ReCreateVerifyCodeTextProperty =
                    BindableProperty.Create("ReCreateVerifyCodeText", typeof(string), typeof(ConfirmCode), default(string),
                        BindingMode.TwoWay);
        public string ReCreateVerifyCodeText
        {
            get { return (string)GetValue(ReCreateVerifyCodeTextProperty); }
            set
            {
                // Writes only on a real change, so loop ticks that produce the same string do not
                // set the property again.
                if (ReCreateVerifyCodeText != value)
                {
                    SetValue(ReCreateVerifyCodeTextProperty, value);
                }
            }
        }


        public static readonly BindableProperty ReCreateVerifyInfoVisibility =
            BindableProperty.Create("IsVerifyInfoVisibile", typeof(bool), typeof(ConfirmCode), false,
                propertyChanged: IsVerifyInfoVisibleChanged);

        public bool IsVerifyInfoVisibile
        {
            get { return (bool)GetValue(ReCreateVerifyInfoVisibility); }
            set
            {
                SetValue(ReCreateVerifyInfoVisibility, value);
            }
        }

        /// <summary>
        /// Forwards the bindable value to the VerifyInfo element, so that element's visibility
        /// follows the property.
        /// </summary>
        static void IsVerifyInfoVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var confirmCode = bindable as ConfirmCode;
            if (confirmCode == null) return;
            bool isVisible = (bool)newValue;
            confirmCode.VerifyInfo.IsVisible = isVisible;
        }

        public static readonly BindableProperty IsVerificationCodeActiveProperty =
           BindableProperty.Create("IsVerificationCodeActive", typeof(bool), typeof(ConfirmCode), false,
               BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ConfirmCode)bindable).IsVerificationCodeActiveChanged(oldValue, newValue));

        public bool IsVerificationCodeActive
        {
            get { return (bool)GetValue(IsVerificationCodeActiveProperty); }
            set
            {
                SetValue(IsVerificationCodeActiveProperty, value);
            }
        }

        /// <summary>
        /// A lifetime of zero falls back to BankClientService.ApiState.VerificationCodeTimeLife
        /// times 60, for example 5 becomes 300 seconds. A lifetime still not above zero leaves the
        /// control unchanged.
        /// </summary>
        void IsVerificationCodeActiveChanged(object oldValue, object newValue)
        {
            if (VerificationCodeLifeTime == 0) 
            {
                VerificationCodeLifeTime = BankClientService.ApiState.VerificationCodeTimeLife * 60;
            }
            bool isActive;
            if (newValue is bool && VerificationCodeLifeTime > 0)
            {
                isActive = (bool)newValue;
            }
            else
            {
                return;
            }

            if (isActive)
            {
                RoundedEntry.ReadOnly = false;
                _timeWhenTimerStart = System.DateTime.Now;
                // Re-activating while a loop runs only moves the start time, which restarts both
                // countdowns inside the existing loop.
                if (!_isReCreateVerifyCodeTimerActive)
                {
                    StartReCreateVerifyCodeTimer();               
                }
               
            }
            else
            {
                Text = string.Empty;
                RoundedEntry.ReadOnly = true;
                // Zeroing _reCreateCodeTimer lets ReCreateVerifyCode raise its event immediately.
                _liveTimeTimer = 0;
                _reCreateCodeTimer = 0;
            }
        }

        public static readonly BindableProperty IsTimerVisibleProperty =
            BindableProperty.Create("IsTimerVisible", typeof(bool), typeof(ConfirmCode), true,
                BindingMode.OneWay, propertyChanged: IsTimerVisibleChanged);

        public bool IsTimerVisible
        {
            get { return (bool)GetValue(IsTimerVisibleProperty); }
            set
            {
                SetValue(IsTimerVisibleProperty, value);
            }
        }

        /// <summary>
        /// Shows or hides TimerContainer to match the property.
        /// </summary>
        static void IsTimerVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var confirmCode = bindable as ConfirmCode;
            if (confirmCode == null) return;
            bool isVisible = (bool)newValue;
            confirmCode.TimerContainer.IsVisible = isVisible;
        }


        public static readonly BindableProperty EntryMaxLengthProperty = BindableProperty.Create(nameof(EntryMaxLength),
            typeof(int), typeof(ConfirmCode), null, BindingMode.OneWay, propertyChanged: EntryMaxLengthChanged);

        public int EntryMaxLength
        {
            get => (int)GetValue(EntryMaxLengthProperty);
            set => SetValue(EntryMaxLengthProperty, value);
        }


        /// <summary>
        /// Passes the length limit on to the inner RoundedEntry.
        /// </summary>
        static void EntryMaxLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var confirmCode = bindable as ConfirmCode;
            if (confirmCode == null) return;
            int entryMaxLength = (int)newValue;
            confirmCode.RoundedEntry.EntryMaxLength = entryMaxLength;
        }

        #endregion


        public ConfirmCode()
        {
            InitializeComponent();
            // Binding the children to this control ties the inner entry to Text and the label to
            // ReCreateVerifyCodeText.
            RoundedEntry.BindingContext = this;
            TimerText.BindingContext = this;
            RoundedEntry.SetBinding(RoundedEntry.TextProperty, "Text");
            TimerText.SetBinding(Label.TextProperty, "ReCreateVerifyCodeText");
        }


        /// <summary>
        /// Click-style handler. It does nothing while the resend countdown is positive; otherwise
        /// it notifies subscribers, who are expected to request a new code.
        /// </summary>
        public async void ReCreateVerifyCode(object sender, EventArgs eventArgs)
        {
            lock (_lockerReCreateVerifyCodeTimer)
            {
                if (_reCreateCodeTimer > 0) return;
            }
            ReCreateVerifyCodeEvent?.Invoke();
        }

        private void StartReCreateVerifyCodeTimer()
        {          
            // Seeds _liveTimeTimer above zero so the loop's condition holds on entry, using the
            // same fallback as IsVerificationCodeActiveChanged.
            _liveTimeTimer = VerificationCodeLifeTime != 0 ? VerificationCodeLifeTime : BankClientService.ApiState.VerificationCodeTimeLife * 60;
            // The loop writes bindable properties, so it is posted to the main thread.
            Device.BeginInvokeOnMainThread(ReCreateVerifyCodeTimer);
        }

        /// <summary>
        /// Both countdowns are recomputed after each one-second delay. They use the elapsed time
        /// measured before that delay, so the text lags about one second behind the clock. With a
        /// resend delay of 30, the tick where 31 seconds have passed computes 30 - 30 = 0, and the
        /// following tick shows the resend prompt.
        /// </summary>
        public async void ReCreateVerifyCodeTimer()
        {
            _isReCreateVerifyCodeTimerActive = true;
            lock (_lockerReCreateVerifyCodeTimer)
            {
                _reCreateCodeTimer = ReCreateVerificationCodeLifeTime;
            }
            
            while (_liveTimeTimer > 0)
            {
                int elapsedSeconds = Convert.ToInt32((System.DateTime.Now - _timeWhenTimerStart).TotalSeconds);

                if (_reCreateCodeTimer > 0)
                {
                    IsVerifyInfoVisibile = true;
                    // For example, 75 seconds becomes 1 minute and 15 seconds. Below 60, only
                    // seconds are shown.
                    int minutes = _reCreateCodeTimer / 60;
                    int seconds = _reCreateCodeTimer % 60;
                    ReCreateVerifyCodeText = minutes > 0 ? $"{minutes} мин. {seconds} сек." : $"{seconds} сек.";
                }
                else
                {
                    IsVerifyInfoVisibile = false;
                    ReCreateVerifyCodeText = "Отправить СМС код повторно";
                }

                await Task.Delay(1000);
                lock (_lockerReCreateVerifyCodeTimer)
                {
                    // The validity countdown uses VerificationCodeLifeTime, not the seeded value,
                    // so changing that property mid-run changes how long the loop keeps going.
                    _liveTimeTimer = VerificationCodeLifeTime - elapsedSeconds;
                    _reCreateCodeTimer = ReCreateVerificationCodeLifeTime - elapsedSeconds;
                }
            }

            IsVerifyInfoVisibile = false;
            ReCreateVerifyCodeText = "Отправить СМС код повторно";
            _isReCreateVerifyCodeTimerActive = false;
            // Clearing the flag first lets the next activation start a new loop; setting the
            // property to false runs the inactive branch, which clears and locks the entry.
            IsVerificationCodeActive = false;
        }

    }
}
