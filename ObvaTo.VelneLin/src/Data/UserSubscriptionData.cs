using System;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Подписка пользователя на операции
    /// </summary>
    public class UserSubscriptionData
    {
        /// <summary>
        /// Id подписки
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Документ пользователя
        /// </summary>
        public UserDocumentData Document { get; set; }

        /// <summary>
        /// Дата последней проверки. В сущности шаблонов нет
        /// </summary>
        public DateTime? LastSearchDate { get; set; }

        /// <summary>
        /// Подписка активна.
        /// или активен шаблон
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Флаг автоисполнения подписки
        /// </summary>
        public bool AutoExecute { get; set; }

        /// <summary>
        /// Контракт подписки в xml представлении, для 22 операции
        /// </summary>
        public string Contract { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public UserSubscriptionData()
        {
            // Only the default constructor guarantees a non-null Document.
            Document = new UserDocumentData();
        }

        /// <summary>
        /// Заполняет данные из json объекта
        /// </summary>
        /// <param name="src"></param>
        public UserSubscriptionData(JObject src)
        {
            // A null source leaves Document null.
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", 0);
            // Stays null when the server sends no date.
            LastSearchDate = src.GetOrDefault("LastSearchDate", (DateTime?)null);
            Active = src.GetOrDefault("Active", false);
            AutoExecute = src.GetOrDefault("AutoExecute", false);
            // A missing contract becomes an empty string, not null.
            Contract = src.GetOrDefault("Contract", string.Empty);
            // The nested document is built even when the key is missing, which hands null to
            // UserDocumentData and gives a document with a null Type.
            Document = new UserDocumentData(src.SelectObject("Document"));
        }
    }
}
