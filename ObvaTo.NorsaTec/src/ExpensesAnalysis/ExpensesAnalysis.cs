/*
 * Shows one month of expenses. Every change to ItemsSource, including in-place changes of an
 * observable collection, rebuilds the pie chart and the tappable rows from the ICategory items.
 * Picking a month computes the period, writes DateEnd and then DateBegin, and raises
 * PeriodChanged. _isDateSetting keeps the control's own writes to the picker from re-entering
 * MonthSelected. SelectedItem is a plain field and raises SelectedItemChanged only on a real
 * change.
 */
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ExpensesAnalysis
{
    /// <summary>
    /// Анализ расходов за месяц: выбор месяца (MonthPicker), круговая диаграмма категорий
    /// (CustomPlotView) и их список. Нажатие на категорию в списке или её выбор в окне
    /// SelectCategoryDialog (по нажатию на диаграмму) задаёт SelectedItem
    /// </summary>
    public class ExpensesAnalysis : ContentView
    {
        public delegate void SelectedItemChangedHandler(ICategory item);
        public delegate void PeriodChangedHandler(DateTime dateBegin, DateTime dateEnd);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ExpensesAnalysis), default(IEnumerable),
            propertyChanged: (b, o, n) => ((ExpensesAnalysis)b).ItemsSourceChanged(o, n));

        /// <summary>
        /// The default is taken once, when the type is initialised, as the first day of that month.
        /// TwoWay lets a bound model receive the month chosen in MonthSelected.
        /// </summary>
        public static readonly BindableProperty DateBeginProperty = BindableProperty.Create(nameof(DateBegin), typeof(DateTime), typeof(ExpensesAnalysis), DateTime.Today.GetBeginingMonth(), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ExpensesAnalysis)b).DateBeginChanged((DateTime)n));

        /// <summary>
        /// DateEnd has no change callback and is written only by MonthSelected, so setting it from
        /// outside does not move the picker.
        /// </summary>
        public static readonly BindableProperty DateEndProperty = BindableProperty.Create(nameof(DateEnd), typeof(DateTime), typeof(ExpensesAnalysis), DateTime.Today, BindingMode.TwoWay);

        /// <summary>
        /// The symbol is part of each row's amount text, so a change rebuilds the whole list and
        /// chart.
        /// </summary>
        public static readonly BindableProperty CurrencySymbolProperty = BindableProperty.Create(nameof(CurrencySymbol), typeof(string), typeof(ExpensesAnalysis), default(string),
            propertyChanged: (b, o, n) => ((ExpensesAnalysis)b).UpdateItems());

        public event SelectedItemChangedHandler SelectedItemChanged;
        public event PeriodChangedHandler PeriodChanged;

        private readonly MonthPicker _monthPicker;
        private readonly CustomPlotView _plot;
        private readonly StackLayout _list;
        private ICategory _selectedItem;
        /// <summary>
        /// Set while this control itself writes the picker or DateBegin, so MonthSelected ignores
        /// any DateSelected that the write triggers.
        /// </summary>
        private bool _isDateSetting;

        public ExpensesAnalysis()
        {
            // Reads DateBegin's default here, because the DateBegin callback does not run for the
            // default value.
            _monthPicker = new MonthPicker { SelectedDate = DateBegin, MaximumDate = DateTime.Today };
            _monthPicker.DateSelected += MonthSelected;
            _plot = new CustomPlotView { HeightRequest = 200 };
            var plotTap = new TapGestureRecognizer();
            plotTap.Tapped += async (s, e) =>
            {
                // An empty source opens no dialog, and the dialog gets a fresh copy of the list.
                if (Categories.Count > 0)
                    await new SelectCategoryDialog(this, Categories).ShowView();
            };
            _plot.GestureRecognizers.Add(plotTap);
            _list = new StackLayout { Spacing = 5 };
            Content = new StackLayout { Spacing = 10, Children = { _monthPicker, _plot, _list } };
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DateTime DateBegin
        {
            get => (DateTime)GetValue(DateBeginProperty);
            set => SetValue(DateBeginProperty, value);
        }

        public DateTime DateEnd
        {
            get => (DateTime)GetValue(DateEndProperty);
            set => SetValue(DateEndProperty, value);
        }

        public string CurrencySymbol
        {
            get => (string)GetValue(CurrencySymbolProperty);
            set => SetValue(CurrencySymbolProperty, value);
        }

        public ICategory SelectedItem
        {
            get => _selectedItem;
            set
            {
                // ICategory is an interface, so this is a reference comparison; tapping the row
                // that is already selected raises nothing.
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                SelectedItemChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Rebuilt on every read: items that are not ICategory are dropped, and a null source gives
        /// an empty list.
        /// </summary>
        private IList<ICategory> Categories => ItemsSource?.OfType<ICategory>().ToList() ?? new List<ICategory>();

        private void ItemsSourceChanged(object oldValue, object newValue)
        {
            // Detaching from the old collection stops its later changes from redrawing this view.
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= ItemsCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += ItemsCollectionChanged;
            UpdateItems();
        }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateItems();

        private void DateBeginChanged(DateTime date)
        {
            _isDateSetting = true;
            _monthPicker.SelectedDate = date;
            _isDateSetting = false;
        }

        /// <summary>
        /// Выбран месяц: период с его первого дня до последнего (или до сегодня для текущего)
        /// </summary>
        private void MonthSelected(object sender, DateChangedEventArgs e)
        {
            if (_isDateSetting)
                return;
            var begin = e.NewDate.GetBeginingMonth();
            // For a 30-day month, begin is day 1, AddMonths(1) gives day 1 of the next month, and
            // AddDays(-1) gives day 30.
            var end = begin.AddMonths(1).AddDays(-1);
            DateEnd = end > DateTime.Today ? DateTime.Today : end;
            _isDateSetting = true;
            DateBegin = begin;
            _isDateSetting = false;
            // Raised even when the same month is picked again and DateBegin does not change. Both
            // values are read back after DateEnd and then DateBegin have been set.
            PeriodChanged?.Invoke(DateBegin, DateEnd);
        }

        private void UpdateItems()
        {
            var categories = Categories;
            // InnerDiameter 0.6 draws a ring, and the null label formats hide slice labels,
            // leaving the list below as the legend.
            var pie = new PieSeries { InnerDiameter = 0.6, StrokeThickness = 0, OutsideLabelFormat = null, InsideLabelFormat = null };
            // Rows and the plot model are rebuilt from scratch on every update rather than
            // patched.
            _list.Children.Clear();
            foreach (var category in categories)
            {
                // Forms colour channels are doubles from 0 to 1; scaling by 255 and casting to
                // byte truncates, so 0.5 gives 127.
                pie.Slices.Add(new PieSlice(category.Name, category.Sum) { Fill = OxyColor.FromArgb((byte)(category.Color.A * 255), (byte)(category.Color.R * 255), (byte)(category.Color.G * 255), (byte)(category.Color.B * 255)) });
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new BoxView { Color = category.Color, WidthRequest = 12, HeightRequest = 12, CornerRadius = 6, VerticalOptions = LayoutOptions.Center },
                        new Label { Text = category.Name, HorizontalOptions = LayoutOptions.StartAndExpand },
                        new Label { Text = $"{((decimal)category.Sum).SumFormat(2, true)} {CurrencySymbol}".TrimEnd() }
                    }
                };
                var tap = new TapGestureRecognizer();
                // Each row's handler captures its own category, since a foreach variable is fresh
                // on each iteration.
                tap.Tapped += (s, e) => SelectedItem = category;
                row.GestureRecognizers.Add(tap);
                _list.Children.Add(row);
            }
            var model = new PlotModel();
            model.Series.Add(pie);
            _plot.Model = model;
        }
    }
}
