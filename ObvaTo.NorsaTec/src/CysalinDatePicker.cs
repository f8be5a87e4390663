/*
 * Pairs DatePicker's non-nullable Date with a nullable NullableDate and keeps the two in step both
 * ways. A non-null NullableDate is copied into Date, and a date picked in the control is written
 * back to NullableDate. Setting null, as CleanDate does, changes only NullableDate and leaves Date
 * at its last value. Placeholder, IsRightAlign and IsWhite are only stored; nothing in this class
 * reads them.
 */
using System;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Выбор даты, которая может быть не задана: NullableDate равно null до выбора даты и после
    /// CleanDate(), тогда поле пустое и показывает Placeholder
    /// </summary>
    public class CysalinDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(CysalinDatePicker), default(DateTime?), BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                // Null is skipped because Date cannot hold it, so the old Date stays behind the
                // empty field.
                if (n is DateTime date)
                    ((CysalinDatePicker)b).Date = date;
            });

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CysalinDatePicker), default(string));

        public static readonly BindableProperty IsRightAlignProperty = BindableProperty.Create(nameof(IsRightAlign), typeof(bool), typeof(CysalinDatePicker), false);

        public static readonly BindableProperty IsWhiteProperty = BindableProperty.Create(nameof(IsWhite), typeof(bool), typeof(CysalinDatePicker), false);

        public CysalinDatePicker()
        {
            // This write-back does not loop: NullableDate pushes the same date into Date, which is
            // no change and raises nothing further.
            DateSelected += (s, e) => NullableDate = e.NewDate;
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsRightAlign
        {
            get => (bool)GetValue(IsRightAlignProperty);
            set => SetValue(IsRightAlignProperty, value);
        }

        public bool IsWhite
        {
            get => (bool)GetValue(IsWhiteProperty);
            set => SetValue(IsWhiteProperty, value);
        }

        /// <summary>
        /// Очистить дату
        /// </summary>
        public void CleanDate()
        {
            NullableDate = null;
        }
    }
}
