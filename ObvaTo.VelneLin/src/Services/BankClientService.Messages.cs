using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Продукты банка, уведомления и история чата
    /// </summary>
    public static partial class BankClientService
    {
        /// <summary>
        /// Витрина продуктов из файла ApiState.ProductsFile
        /// </summary>
        public static async Task<IEnumerable<ProductData>> GetProductsAsync()
        {
            if (string.IsNullOrWhiteSpace(ApiState.ProductsFile))
                return Enumerable.Empty<ProductData>();

            var products = JArray.Parse(await Session.SendDataAsync(ApiState.ProductsFile, true, null));
            return products.OfType<JObject>().Select(p => new ProductData(p)).ToList();
        }

        /// <summary>
        /// Уведомления клиента; State 2 - прочитанное
        /// </summary>
        public static async Task<List<NotifyData>> GetNotifies()
        {
            var result = await PostAsync("api/notifies/list", new JObject());
            return (result.SelectObjects("Items") ?? Enumerable.Empty<JObject>()).Select(o => new NotifyData(o)).ToList();
        }

        /// <summary>
        /// Отметка уведомления прочитанным
        /// </summary>
        public static async Task ReadNotifyAsync(int notifyId)
        {
            await PostAsync("api/notifies/read", new JObject { ["Id"] = notifyId });
        }

        public static async Task DeleteNotifyAsync(int notifyId)
        {
            await PostAsync("api/notifies/delete", new JObject { ["Id"] = notifyId });
        }

        /// <summary>
        /// Вся переписка с банком
        /// </summary>
        public static async Task<List<ChatData>> GetChatHistory()
        {
            var result = await PostAsync("api/chat/history", new JObject());
            return (result.SelectObjects("Items") ?? Enumerable.Empty<JObject>()).Select(o => new ChatData(o)).ToList();
        }

        /// <summary>
        /// Переписка с банком при подключении к чату; сервер отмечает сообщения банка прочитанными
        /// </summary>
        public static async Task<List<ChatData>> GetMessageHistory()
        {
            var result = await PostAsync("api/chat/messages", new JObject());
            return (result.SelectObjects("Items") ?? Enumerable.Empty<JObject>()).Select(o => new ChatData(o)).ToList();
        }
    }
}
