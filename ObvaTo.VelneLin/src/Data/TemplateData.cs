using System;
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Данные шаблона для операции между счетами
    /// </summary>
    public class TemplateData : ICloneable
    {
        /// <summary>
        /// Zero for a new template that the server has not saved.
        /// </summary>
        public int Id;

        public string Caption;

        /// <summary>
        /// Название шаблона. На сервере не заполняется.
        /// </summary>
        public string Name;

        /// <summary>
        /// Картинка для каталога
        /// </summary>
        public string Picture;

        /// <summary>
        /// Изображение главной страницы
        /// </summary>
        public string BigImage;

        /// <summary>
        /// Сумма перевода
        /// </summary>
        public decimal Sum;

        /// <summary>
        /// Код валюты
        /// </summary>
        public string CurrencyCharCode;

        /// <summary>
        /// шаблон активен
        /// </summary>
        public bool IsActive;

        /// <summary>
        /// Период, если не 0 , то регулярный платеж
        /// </summary>
        public int Period;

        /// <summary>
        /// Stays zero unless the server sends a value.
        /// </summary>
        public int DayNumber;

        /// <summary>
        /// следующий платеж если не пустое и отличается от флавы
        /// </summary>
        public DateTime? NextDate;

        /// <summary>
        /// Порядок отображения в каталоге
        /// </summary>
        public string CatalogId;

        /// <summary>
        /// New templates start active with no schedule, while a server object without IsActive
        /// loads as inactive.
        /// </summary>
        public TemplateData()
        {
            Id = 0;
            Name = string.Empty;
            Period = 0;
            DayNumber = 0;
            NextDate = null;
            IsActive = true;
        }

        /// <summary>
        /// Заполняет данные из json объекта
        /// </summary>
        /// <param name="src"></param>
        public TemplateData(JObject src) : this()
        {
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", 0);
            Caption = src.GetOrDefault("Caption", string.Empty);
            Name = src.GetOrDefault("Name", string.Empty);
            Picture = BankClientService.PrepareHttpLink(src.GetOrDefault("Picture", string.Empty));
            BigImage = BankClientService.PrepareHttpLink(src.GetOrDefault("BigImage", string.Empty));
            // A missing sum is 0.
            Sum = src.GetOrDefault("Sum", 0.0M);
            CurrencyCharCode = src.GetOrDefault("CurrencyCharCode", string.Empty);
            // The default here is false, which overrides the true set by the parameterless
            // constructor.
            IsActive = src.GetOrDefault("IsActive", false);
            Period = src.GetOrDefault("Period", 0);
            DayNumber = src.GetOrDefault("DayNumber", 0);
            // The key is read as "Nextdate" with a lowercase d, unlike the other PascalCase keys;
            // a missing value stays null.
            NextDate = src.GetOrDefault("Nextdate", (DateTime?)null);
            // CatalogId is a string here, while the catalog items above use an int.
            CatalogId = src.GetOrDefault("CatalogId", string.Empty);
        }

        /// <summary>
        /// All fields are value types or strings, so a memberwise copy is independent of the
        /// source.
        /// </summary>
        public object Clone()
        {
            return new TemplateData
            {
                Id = Id,
                Caption = Caption,
                Name = Name,
                Picture = Picture,
                BigImage = BigImage,
                Sum = Sum,
                CurrencyCharCode = CurrencyCharCode,
                IsActive = IsActive,
                Period = Period,
                DayNumber = DayNumber,
                NextDate = NextDate,
                CatalogId = CatalogId
            };
        }
    }
}
