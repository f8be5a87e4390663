using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Информация о быстрой операции
    /// </summary>
    public class QuickOperationData
    {
        /// <summary>
        /// Заголовок быстрой операции
        /// </summary>
        public string Caption;

        /// <summary>
        /// Изображение среднего размера
        /// </summary>
        public string MainImage;

        /// <summary>
        /// Изображение для каталога
        /// </summary>
        public string Image;

        /// <summary>
        /// Изображение для новостей
        /// </summary>
        public string BigImage;

        /// <summary>
        /// CatalogId для отображения в каталоге
        /// </summary>
        public int CatalogId;

        /// <summary>
        /// базовый конструктор
        /// </summary>
        public QuickOperationData() { }

        /// <summary>
        /// Заполняет данные из json объекта
        /// </summary>
        /// <param name="src"></param>
        public QuickOperationData(JObject src)
        {
            // A null source leaves every field at its type default, so Caption and the image links
            // stay null rather than empty.
            if (src == null)
                return;

            // Missing keys fall back to an empty string and zero, so a partial server object still
            // yields a usable item.
            Caption = src.GetOrDefault("caption", string.Empty);
            // Each image path goes through PrepareHttpLink before it is stored, so consumers
            // receive the prepared link, not the raw server value.
            MainImage = BankClientService.PrepareHttpLink(src.GetOrDefault("mainImage", string.Empty));
            Image = BankClientService.PrepareHttpLink(src.GetOrDefault("image", string.Empty));
            BigImage = BankClientService.PrepareHttpLink(src.GetOrDefault("bigImage", string.Empty));
            // CatalogId is zero when the key is absent.
            CatalogId = src.GetOrDefault("catalogId", 0);
        }
    }
}
