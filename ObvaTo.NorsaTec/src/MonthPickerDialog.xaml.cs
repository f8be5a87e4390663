/*
 * Shows a date-choosing overlay for a MonthPicker owner, with carousels of years, months and,
 * optionally, days, all bound to this instance as the binding context. The constructor fills the
 * year and month lists from the owner's limits and selected date. The XAML-bound commands then
 * restyle the chosen item; a year change cascades into RefreshMonths and a month change into
 * RefreshDays. RefreshDays stores the allowed day range in topOffset and bottomOffset, which the
 * position handler uses to push the day carousel back inside it. OK writes the chosen date to the
 * owner's SelectedDate and hides the overlay, while Cancel only hides it.
 */
using ObvaTo.VelneLin.Controls;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Globalization;
using Command = Xamarin.Forms.Command;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonthPickerDialog : OverlayContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Scale and opacity for items that are not the current selection; the selected item of
        /// each list uses 1 for both.
        /// </summary>
        const double UNSELECTED_OPACITY = 0.75;
        const double UNSELECTED_SCALE = 0.8;
        private ELKeyValueViewModel _daySelected;
        private ELKeyValueViewModel _monthSelected;
        private ELKeyValueViewModel _yearSelected;
        private bool _showDayPicker;
        /// <summary>
        /// Set once the 31 day items exist, so later RefreshDays calls reuse them and only change
        /// their shown values.
        /// </summary>
        private bool alreadyInited;
        /// <summary>
        /// First allowed day number of the shown month, or 0 when the owner's minimum date lies in
        /// another month; shared with DayCarousel_PositionChanged.
        /// </summary>
        private int topOffset;
        /// <summary>
        /// Last allowed day number: the month's length, or the maximum date's day when that date
        /// falls in the shown month and year.
        /// </summary>
        private int bottomOffset;

        /// <summary>
        /// Null when the owner is not a MonthPicker; InitMonthsAndYears then builds no lists.
        /// </summary>
        public MonthPicker MonthPicker
        {
            get => Owner as MonthPicker;
        }

        /// <summary>
        /// Bound from the XAML and run after a carousel's selection changes; each restyles the new
        /// selection and refreshes the lists that depend on it.
        /// </summary>
        public ICommand MonthSelectedChangedCommand { get; protected set; }
        public ICommand YearSelectedChangedCommand { get; protected set; }
        public ICommand DaySelectedChangedCommand { get; protected set; }

        public MonthPickerDialog(MonthPicker owner) : base(true, owner, false)
        {
            InitializeComponent();

            Months = new ObservableCollection<ELKeyValueViewModel>();
            Years = new ObservableCollection<ELKeyValueViewModel>();
            Days = new ObservableCollection<ELKeyValueViewModel>();

            // Runs while ShowDayPicker is still false, so only years and months are filled here;
            // the day list is first built when ShowDayPicker is set to true.
            InitMonthsAndYears();

            MonthSelectedChangedCommand = new Command(MonthSelectedChanged);
            YearSelectedChangedCommand = new Command(YearSelectedChanged);
            DaySelectedChangedCommand = new Command(DaySelectedChanged);


            DayCarousel.PositionChanged += DayCarousel_PositionChanged;


            // Set after the collections and commands exist, so the first binding pass finds them.
            BindingContext = this;
        }

        /// <summary>
        /// Position index p shows day p + 1. An index at or past bottomOffset is snapped back to
        /// bottomOffset - 1; in a 30-day month, for example, index 30 (the blank day 31) returns to
        /// index 29, which is day 30. With topOffset 0 the lower check never matches.
        /// </summary>
        void DayCarousel_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            if (e.CurrentPosition - bottomOffset >= 0)
            {
                DayCarousel.Position = bottomOffset - 1;
                DayCarousel.ScrollTo(bottomOffset - 1, position: ScrollToPosition.Start, animate: false);
            }
            else if (e.CurrentPosition < topOffset - 1)
            {
                // With a minimum of day 5 (topOffset 5), a position below 4 is moved to index 4,
                // which is day 5, the earliest allowed day.
                DayCarousel.Position = topOffset - 1;
                DayCarousel.ScrollTo(topOffset - 1, position: ScrollToPosition.Start, animate: false);
            }
        }

        #region Days property

        public ObservableCollection<ELKeyValueViewModel> Days { get; set; }

        #endregion

        #region Months property

        public ObservableCollection<ELKeyValueViewModel> Months { get; set; }

        #endregion

        #region Years property

        public ObservableCollection<ELKeyValueViewModel> Years { get; set; }

        #endregion

        #region DaySelected property

        public ELKeyValueViewModel DaySelected
        {
            get => _daySelected;
            set
            {
                if (_daySelected != value)
                {
                    _daySelected = value;
                    OnPropertyChanged("DaySelected");
                }
            }
        }

        #endregion

        #region MonthSelected property

        public ELKeyValueViewModel MonthSelected
        {
            get => _monthSelected;
            set
            {
                if (_monthSelected != value)
                {
                    _monthSelected = value;
                    OnPropertyChanged("MonthSelected");
                }
            }
        }

        #endregion

        #region YearSelected property

        public ELKeyValueViewModel YearSelected
        {
            get => _yearSelected;
            set
            {
                if (_yearSelected != value)
                {
                    _yearSelected = value;
                    OnPropertyChanged("YearSelected");
                }
            }
        }

        #endregion

        #region ShowDayPicker property

        /// <summary>
        /// Turning this on refreshes the day list before notifying bindings, so the day carousel
        /// appears with its limits already applied.
        /// </summary>
        public bool ShowDayPicker
        {
            get => _showDayPicker;
            set
            {
                if (_showDayPicker != value)
                {
                    _showDayPicker = value;
                    if (value)
                    {
                        RefreshDays();
                    }
                    OnPropertyChanged("ShowDayPicker");
                }
            }
        }

        #endregion

        private void InitMonthsAndYears()
        {
            if (MonthPicker == null)
                return;
            RefreshYears();
            RefreshMonths();
            if (ShowDayPicker) RefreshDays();
        }

        /// <summary>
        /// Requires YearSelected and MonthSelected to be set, since their keys are parsed as the
        /// year and month. Days holds 31 items keyed 1 to 31, so day n stays at index n - 1. Days
        /// outside the allowed range keep their slot but get an empty Value. The selected day is
        /// then clamped into the range, and the carousel is centred on it without animation.
        /// </summary>
        private void RefreshDays()
        {
            if (!ShowDayPicker) return;
            MonthPicker monthPickerCustom = Owner as MonthPicker;
            if (monthPickerCustom == null) return;
            int year = int.Parse(YearSelected.Key);
            int month = int.Parse(MonthSelected.Key);
            int daysInMonth = DateTime.DaysInMonth(year, month);

            topOffset = 0;
            bottomOffset = daysInMonth;


            // On the first call the selection comes from the owner's SelectedDate day.
            if (!alreadyInited)
            {
                for (int i = 1; i <= 31; i++)
                {
                    ELKeyValueViewModel kvm = new ELKeyValueViewModel(i.ToString(), i.ToString())
                    {
                        Scale = UNSELECTED_SCALE,
                        Opacity = UNSELECTED_OPACITY,
                    };
                    Days.Add(kvm); // hardcode, 31 days
                }
                DaySelected = Days[monthPickerCustom.SelectedDate.Day - 1];
                alreadyInited = true;
            }

            int daySelected = int.Parse(DaySelected.Key);

            // The range is narrowed only when a limit date falls in the shown month and year.
            if (monthPickerCustom.MaximumDate.Month == month && monthPickerCustom.MaximumDate.Year == year)
            {
                bottomOffset = monthPickerCustom.MaximumDate.Day;
            }

            if (monthPickerCustom.MinimumDate.Month == month && monthPickerCustom.MinimumDate.Year == year)
            {
                topOffset = monthPickerCustom.MinimumDate.Day;
            }

            // set records whether the selected day is visible. middle becomes the first visible
            // day, and end becomes the first hidden day after the range; end stays 31 when no day
            // is hidden above.
            bool set = false;
            bool setMiddle = false;
            bool setEnd = false;
            int middle = 1;
            int end = 31;

            for (int i = 1; i <= 31; i++)
            {

                if (i < topOffset)
                {
                    Days[i - 1].Value = String.Empty; // hide unnecessary dates
                }
                else if (i > bottomOffset)
                {
                    if (!setEnd)
                    {
                        setEnd = true;
                        end = i;
                    }
                    Days[i - 1].Value = String.Empty; // hide unnecessary dates
                }
                else
                {
                    if (!setMiddle)
                    {
                        setMiddle = true;
                        middle = i;
                    }
                    if (i == daySelected)
                    {
                        set = true;
                    }
                    Days[i - 1].Value = i.ToString(); // show dates within limit
                }
            }


            // A day that left the visible range is moved back into it. Below the range it goes to
            // the first visible day. Above the range it goes to the day before end, the last
            // visible day.
            if (!set)
            {
                // In February 2023 (28 days) with day 31 selected, end is 29, so the selection
                // becomes 28. With a minimum of the 5th and day 3 selected, middle is 5, so the
                // selection becomes 5.
                if (daySelected < middle)
                {
                    daySelected = middle;
                }
                else if (daySelected >= end)
                {
                    daySelected = end - 1;
                }
            }

            DaySelected = Days[daySelected - 1];
            DayCarousel.Position = daySelected - 1;
            DayCarousel.ScrollTo(daySelected - 1, position: ScrollToPosition.Center, animate: false);
        }

        /// <summary>
        /// Builds the 12 month items once from the current culture's month names, capitalising each
        /// first letter. It selects the month from MonthSelected if that is set, or else from the
        /// owner's SelectedDate. Once 12 items exist, later calls only run RefreshDays, so a year
        /// change still recomputes day limits, such as February's length in a leap year. Any
        /// exception is written to the console and swallowed.
        /// </summary>
        private void RefreshMonths()
        {
            if (MonthPicker != null)
            {
                try
                {
                    string[] monthNames = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;
                    int numRefreshCurrentMonths = 12;
                    int currentMonthSelected = MonthPicker.SelectedDate.Month;

                    if (MonthSelected != null)
                    {
                        currentMonthSelected = int.Parse(MonthSelected.Key);
                    }

                    if (numRefreshCurrentMonths == Months.Count)
                    {
                        RefreshDays();
                        return;
                    }

                    Months.Clear();

                    for (int i = 1; i <= numRefreshCurrentMonths; i++)
                    {
                        string monthStr = monthNames[i - 1];
                        monthNames[i - 1] = Char.ToUpper(monthStr[0]) + monthStr.Substring(1);
                        ELKeyValueViewModel kvm = new ELKeyValueViewModel(i.ToString(), monthNames[i - 1])
                        {
                            Scale = UNSELECTED_SCALE,
                            Opacity = UNSELECTED_OPACITY,
                        };
                        Months.Add(kvm);
                        if (i == currentMonthSelected)
                        {
                            kvm.Scale = 1;
                            kvm.Opacity = 1;
                            MonthSelected = kvm;
                        }
                    }
                    RefreshDays();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Lists every year from the minimum date's year to the maximum date's year. A limit equal
        /// to DateTime.MinValue counts as unset and falls back to the owner's MinYear or MaxYear.
        /// It appends without clearing and is called only from InitMonthsAndYears. YearSelected is
        /// set only if SelectedDate's year lies in that range.
        /// </summary>
        private void RefreshYears()
        {
            int minYear = MonthPicker.MinimumDate.Year;
            int maxYear = MonthPicker.MaximumDate.Year;

            if (MonthPicker.MinimumDate == DateTime.MinValue)
                minYear = MonthPicker.MinYear;
            if (MonthPicker.MaximumDate == DateTime.MinValue)
                maxYear = MonthPicker.MaxYear;

            for (int i = minYear; i <= maxYear; i++)
            {
                ELKeyValueViewModel kvm = new ELKeyValueViewModel(i.ToString(), i.ToString())
                {
                    Scale = UNSELECTED_SCALE,
                    Opacity = UNSELECTED_OPACITY
                };
                Years.Add(kvm);
                if (i == MonthPicker.SelectedDate.Year)
                {
                    kvm.Scale = 1;
                    kvm.Opacity = 1;
                    YearSelected = kvm;
                }
            }
        }

        /// <summary>
        /// Full-sizes the new year and dims the rest. RefreshMonths then runs; with the months
        /// already built, it only reapplies the day limits for the new year.
        /// </summary>
        public void YearSelectedChanged()
        {
            YearSelected.Scale = 1;
            YearSelected.Opacity = 1;
            foreach (ELKeyValueViewModel y in Years)
            {
                if (y != YearSelected)
                {
                    y.Scale = UNSELECTED_SCALE;
                    y.Opacity = UNSELECTED_OPACITY;
                }
            }
            RefreshMonths();
        }

        /// <summary>
        /// Returns early when no month is selected; otherwise it restyles the months and reapplies
        /// the day range for the new month.
        /// </summary>
        public void MonthSelectedChanged()
        {
            if (MonthSelected == null)
                return;
            MonthSelected.Scale = 1;
            MonthSelected.Opacity = 1;
            foreach (ELKeyValueViewModel m in Months)
            {
                if (m != MonthSelected)
                {
                    m.Scale = UNSELECTED_SCALE;
                    m.Opacity = UNSELECTED_OPACITY;
                }
            }
            RefreshDays();
        }

        /// <summary>
        /// Only restyles, because the day limits do not depend on the chosen day.
        /// </summary>
        public void DaySelectedChanged()
        {
            DaySelected.Scale = 1;
            DaySelected.Opacity = 1;
            foreach (ELKeyValueViewModel d in Days)
            {
                if (d != DaySelected)
                {
                    d.Scale = UNSELECTED_SCALE;
                    d.Opacity = UNSELECTED_OPACITY;
                }
            }
        }

        /// <summary>
        /// The keys are parsed back into numbers; without the day picker the date falls on the 1st.
        /// The overlay is hidden even when the owner is not a MonthPicker.
        /// </summary>
        async void Ok_Clicked(object sender, EventArgs e)
        {
            if (Owner is MonthPicker mp)
            {
                if (ShowDayPicker)
                    mp.SelectedDate = new DateTime(int.Parse(YearSelected.Key),
                                 int.Parse(MonthSelected.Key), int.Parse(DaySelected.Key));
                else
                    mp.SelectedDate = new DateTime(int.Parse(YearSelected.Key), int.Parse(MonthSelected.Key), 1);
            }
            await HideView();
        }

        /// <summary>
        /// Leaves the owner's SelectedDate unchanged.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await HideView();
        }
    }
}
