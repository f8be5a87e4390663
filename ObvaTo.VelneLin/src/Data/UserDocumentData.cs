using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Документ пользователя
    /// </summary>
    public class UserDocumentData
    {
        /// <summary>
        /// Id документа на сервере OperationId
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Номер документа
        /// </summary>
        public string Number { get; set; }
        
        /// <summary>
        /// Имя документа
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Тип документа TypeOperation
        /// </summary>
        public DocumentTypeData Type { get; set; }

        /// <summary>
        /// Конструктор для инициализации документа
        /// </summary>
        public UserDocumentData()
        {
            // Only this constructor guarantees a non-null Type.
            Type = new DocumentTypeData();
        }

        /// <summary>
        /// Конструктор для инициализации документа из сервера
        /// </summary>
        public UserDocumentData(JObject src)
        {
            // With a null source Type stays null, unlike the parameterless constructor.
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", 0);
            Number = src.GetOrDefault("Number", string.Empty);
            Name = src.GetOrDefault("Name", string.Empty);

            // The nested Type object is passed on even when it is missing; how a null is handled
            // is up to DocumentTypeData.
            Type = new DocumentTypeData(src.SelectObject("Type"));
        }
    }
}
