using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;
using Xamarin.Essentials;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Квитанции и файлы: HTML квитанции, PDF с сервера, сохранение и отправка файла
    /// </summary>
    public static partial class BankClientService
    {
        /// <summary>
        /// Квитанция исполненной операции (HTML)
        /// </summary>
        public static async Task<string> GetOperationReceipt(int operationId)
        {
            var result = await PostAsync("api/operation/receipt", new JObject { ["OperationId"] = operationId });
            return result.GetOrDefault("Html", string.Empty);
        }

        /// <summary>
        /// PDF из HTML на сервере; возвращает ссылку на файл
        /// </summary>
        public static async Task<string> GetPdfFromHtmlAsync(string html, string operationId)
        {
            return new PdfData(await PostAsync("api/pdf", new JObject { ["Html"] = html, ["Name"] = operationId })).PdfPath;
        }

        /// <summary>
        /// Файл по ссылке сервера сохраняется в кеш приложения под fileName и предлагается отправить
        /// </summary>
        public static async Task FileDownloadAndShare(string url, string fileName, string title)
        {
            var bytes = await Session.GetFile(url);
            var path = Path.Combine(FileSystem.CacheDirectory, fileName);
            File.WriteAllBytes(path, bytes);
            await Share.RequestAsync(new ShareFileRequest { Title = title, File = new ShareFile(path) });
        }
    }
}
