/*
 * Shows a date as label text and opens a MonthPickerDialog to change it. The two-way SelectedDate
 * drives the control: its change handler formats the text, with DateFormat or with the culture's
 * year-month pattern and a capitalised first letter, then raises MonthSelected and DateSelected
 * when the calendar day differs. A DateFormat change reformats the text from the current
 * SelectedDate. The minimum, maximum and day-picker handlers only check the bindable's type.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonthPicker : Label
    {
        public event EventHandler<DateChangedEventArgs> MonthSelected;
        public event EventHandler<DateChangedEventArgs> DateSelected;
        /// <summary>
        /// The DateTime.Now default is read once when the static field is initialised and is shared
        /// by every instance until the constructor assigns its own value.
        /// </summary>
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create("SelectedDate", typeof(DateTime), typeof(MonthPicker), DateTime.Now, propertyChanged: SelectedDateChanged, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty ShowDayPickerProperty = BindableProperty.Create("ShowDayPicker", typeof(bool), typeof(MonthPicker), false, propertyChanged: ShowDayPickerChanged);
        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create("DateFormat", typeof(string), typeof(MonthPicker), default(string), propertyChanged: DateFormatChanged, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty MinYearProperty = BindableProperty.Create("MinYear", typeof(int), typeof(MonthPicker), null);
        public static readonly BindableProperty MaxYearProperty = BindableProperty.Create("MaxYear", typeof(int), typeof(MonthPicker), null);
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(MonthPicker), null, propertyChanged: MinimumDateChanged);
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(MonthPicker), null, propertyChanged: MaximumDateChanged);

        public DateTime SelectedDate { get { return (DateTime)GetValue(SelectedDateProperty); } set { SetValue(SelectedDateProperty, value); } }
        public DateTime MinimumDate { get { return (DateTime)GetValue(MinimumDateProperty); } set { SetValue(MinimumDateProperty, value); } }
        public DateTime MaximumDate { get { return (DateTime)GetValue(MaximumDateProperty); } set { SetValue(MaximumDateProperty, value); } }
        public bool ShowDayPicker { get { return (bool)GetValue(ShowDayPickerProperty); } set { SetValue(ShowDayPickerProperty, value); } }
        public String DateFormat { get { return (String)GetValue(DateFormatProperty); } set { SetValue(DateFormatProperty, value); } }

        public int MinYear
        {
            get
            {
                // When the stored value is not an int the getter falls back to today's year minus
                // 5, matching what the constructor stores.
                object value = GetValue(MinYearProperty);
                if (value != null && value is int)
                {
                    return (int)value;
                }
                return DateTime.Today.Year - 5;
            }
            set
            {
                SetValue(MinYearProperty, value);
            }
        }

        public int MaxYear
        {
            get
            {
                object value = GetValue(MaxYearProperty);
                if (value != null && value is int)
                {
                    return (int)value;
                }
                return DateTime.Today.Year + 2;
            }
            set
            {
                SetValue(MaxYearProperty, value);
            }
        }

        public MonthPicker()
        {
            InitializeComponent();

            // Assigning here runs SelectedDateChanged, so the label text is filled before any
            // binding applies.
            SelectedDate = DateTime.Now;
            this.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            this.TextColor = Color.Black;
            // Stores a year range from today's year minus 5 to today's year plus 2, the same
            // values the getters fall back to.
            this.MinYear = DateTime.Today.Year - 5;
            this.MaxYear = DateTime.Today.Year + 2;

        }

        static void SelectedDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MonthPicker _MonthPicker = bindable as MonthPicker;
            if (_MonthPicker == null)
                return;

            DateTime date;
            // Stays DateTime.MinValue and is reported as the old date in both events when the
            // previous value is not a DateTime.
            DateTime old = DateTime.MinValue;
            // The type test already excludes null, so the handler acts only on a DateTime and
            // ignores anything else.
            if (newValue is DateTime && newValue != null)
            {
                date = (DateTime)newValue;
                // The "Y" format gives the culture's year-month pattern; only this default path
                // upper-cases the first character, since some cultures begin it with a lower-case
                // month name.
                string d = date.ToString("Y");
                if (!String.IsNullOrEmpty(_MonthPicker.DateFormat))
                {
                    d = date.ToString(_MonthPicker.DateFormat);
                }
                else
                {
                    d = Char.ToUpper(d[0]) + d.Substring(1);
                }
                _MonthPicker.Text = d;
                // Only year, month and day are compared, so a change in time of day alone updates
                // the text but raises no event.
                if ((oldValue is DateTime && oldValue != null))
                {
                    old = (DateTime)oldValue;
                    if (date.Year == old.Year && date.Month == old.Month && date.Day == old.Day)  //이전과 동일한 날이면 전송하지 않음
                    {
                        return;
                    }
                }
                _MonthPicker.SelectedDate = date;
                // Both events get equal old and new dates and fire in this order, MonthSelected
                // first.
                if (_MonthPicker.MonthSelected != null)
                {
                    _MonthPicker.MonthSelected(_MonthPicker, new DateChangedEventArgs(old, date));
                }
                if (_MonthPicker.DateSelected != null)
                {
                    _MonthPicker.DateSelected(_MonthPicker, new DateChangedEventArgs(old, date));
                }
            }
        }

        static void MinimumDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MonthPicker _MonthPicker = bindable as MonthPicker;
            if (_MonthPicker == null)
                return;

        }

        static void MaximumDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MonthPicker _MonthPicker = bindable as MonthPicker;
            if (_MonthPicker == null)
                return;

        }

        static void ShowDayPickerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MonthPicker _MonthPicker = bindable as MonthPicker;
            if (_MonthPicker == null)
                return;

        }

        static void DateFormatChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MonthPicker _MonthPicker = bindable as MonthPicker;
            if (_MonthPicker == null)
                return;

            // Reformats only when the new format is a string; clearing it to null leaves the
            // previous text until SelectedDate changes, and this path does not capitalise the
            // first letter.
            if (newValue is string)
            {
                _MonthPicker.Text = _MonthPicker.SelectedDate.ToString(_MonthPicker.DateFormat);
            }

        }

        private async void Select_Clicked(object sender, EventArgs e)
        {
            OpenDatePickerDialog();
        }


        /// <summary>
        /// Does nothing while the label is disabled; otherwise it builds a dialog around this
        /// picker and awaits its display.
        /// </summary>
        public async void OpenDatePickerDialog()
        {
            if (!this.IsEnabled)
            {
                return;
            }

            MonthPickerDialog dialog = new MonthPickerDialog(this);
            // ShowDayPicker is copied to the dialog once here, before it is shown.
            if (this.ShowDayPicker)
            {
                dialog.ShowDayPicker = true;
            }
            await dialog.ShowView();
        }
    }
}
