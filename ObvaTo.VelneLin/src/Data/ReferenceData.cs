using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Справка в каталоге
    /// </summary>
    public class ReferenceData
    {
        /// <summary>
        /// Заголовок быстрой операции
        /// </summary>
        public string Caption;
        /// <summary>
        /// Описание быстрой операции
        /// </summary>
        public string Description;

        /// <summary>
        /// изображение для каталога
        /// </summary>
        public string Image;

        /// <summary>
        /// CatalogId для отображения в каталоге
        /// </summary>
        public int CatalogId;

        /// <summary>
        /// Заполняет данные из json объекта
        /// </summary>
        /// <param name="src"></param>
        public ReferenceData(JObject src)
        {
            // With a null source all fields stay null or zero; there is no parameterless
            // constructor here.
            if (src == null)
                return;

            // JSON keys are camelCase here, unlike the PascalCase keys used by the other server
            // objects.
            Caption = src.GetOrDefault("caption", string.Empty);
            Description = src.GetOrDefault("description", string.Empty);
            // Only the image is passed through PrepareHttpLink; caption and description are stored
            // as received.
            Image = BankClientService.PrepareHttpLink(src.GetOrDefault("image", string.Empty));
            CatalogId = src.GetOrDefault("catalogId", 0);
        }

    }
}
