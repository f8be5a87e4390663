using ObvaTo.VelneLin.Services;
using System;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Форматирование сумм и дат для показа пользователю
    /// </summary>
    public static class FormatExtensions
    {
        /// <summary>
        /// Сумма с заданным числом знаков после запятой, в культуре банка. 1234.5 даёт "1234,50",
        /// с разделением разрядов "1 234,50"
        /// </summary>
        public static string SumFormat(this decimal sum, int precision = 2, bool groupDigits = false)
        {
            var format = (groupDigits ? "#,0" : "0") + (precision > 0 ? "." + new string('0', precision) : string.Empty);
            return sum.ToString(format, BankClientService.DefaultCulture);
        }

        /// <summary>
        /// Отсутствующая сумма даёт пустую строку
        /// </summary>
        public static string SumFormat(this decimal? sum, int precision = 2, bool groupDigits = false)
        {
            return sum.HasValue ? sum.Value.SumFormat(precision, groupDigits) : string.Empty;
        }

        /// <summary>
        /// Дата в виде "дд.ММ.гггг", отсутствующая даёт пустую строку
        /// </summary>
        public static string DtFormat(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToString("dd.MM.yyyy") : string.Empty;
        }

        /// <summary>
        /// Первый день месяца даты
        /// </summary>
        public static DateTime GetBeginingMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }
    }
}
