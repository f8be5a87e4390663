using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Общие правила показа для элементов списков (EL*ViewModel)
    /// </summary>
    internal static class ELFormat
    {
        /// <summary>
        /// Заголовок группы операций: "Сегодня", "Вчера" или дата вида "15 марта 2024"
        /// </summary>
        public static string DateCaption(DateTime date)
        {
            if (date.Date == DateTime.Today)
                return "Сегодня";
            if (date.Date == DateTime.Today.AddDays(-1))
                return "Вчера";
            return date.ToString("d MMMM yyyy", BankClientService.DefaultCulture);
        }

        /// <summary>
        /// Размер шрифта суммы: длинные суммы показываются мельче, чтобы уместиться в строке
        /// </summary>
        public static double SumFontSize(decimal sum)
        {
            decimal abs = Math.Abs(sum);
            if (abs < 1000000M)
                return 17;
            return abs < 1000000000M ? 15 : 13;
        }

        /// <summary>
        /// Сумма с символом валюты, например "1 234,50 ₽"
        /// </summary>
        public static string WithCurrency(decimal sum, string currencySymbol)
        {
            return $"{sum.ToString("#,0.00", BankClientService.DefaultCulture)} {currencySymbol}";
        }

        /// <summary>
        /// Последние четыре цифры номера карты или счёта
        /// </summary>
        public static string LastNumbers(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return string.Empty;
            return number.Length > 4 ? number.Substring(number.Length - 4) : number;
        }

        /// <summary>
        /// Сокращённый номер счёта: 20 цифр "40817810000000001234" дают "40817*1234"
        /// </summary>
        public static string ShortAccount(string account)
        {
            if (string.IsNullOrWhiteSpace(account) || account.Length < 20)
                return account ?? string.Empty;
            return $"{account.Substring(0, 5)}*{account.Substring(16, 4)}";
        }

        /// <summary>
        /// Картинка карты по её коду с сервера; без кода - общая картинка карты
        /// </summary>
        public static string CardImage(string codeCardImage)
        {
            return string.IsNullOrWhiteSpace(codeCardImage) ? "card_circle.png" : BankClientService.PrepareHttpLink(codeCardImage);
        }

        /// <summary>
        /// Цвет из ресурсов приложения
        /// </summary>
        public static Color ResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Категория операции по MCC; без названия - "Прочее"
        /// </summary>
        public static string CategoryName(string mccName)
        {
            return string.IsNullOrWhiteSpace(mccName) ? "Прочее" : mccName;
        }

        /// <summary>
        /// Категории расходов (операций со знаком минус): сумма по модулю и цвет MCC первой операции
        /// </summary>
        public static List<ICategory> Categories<T>(IEnumerable<T> operations, Func<T, decimal> sum, Func<T, string> mccName, Func<T, string> mccColor)
        {
            return operations
                .Where(o => sum(o) < 0)
                .GroupBy(o => CategoryName(mccName(o)))
                .Select(g => (ICategory)new CategoryViewModel(
                    g.Key,
                    string.IsNullOrWhiteSpace(mccColor(g.First())) ? ResourceColor("GalbelixDarkGray") : Color.FromHex(mccColor(g.First())),
                    (double)g.Sum(o => -sum(o))))
                .OrderByDescending(c => c.Sum)
                .ToList();
        }
    }
}
