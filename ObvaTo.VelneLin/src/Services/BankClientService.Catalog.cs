using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Exceptions;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Каталог операций, формы операций и их исполнение, история операций
    /// </summary>
    public static partial class BankClientService
    {
        private static readonly Dictionary<string, (DateTime Time, CatalogData Data)> _respondentInfoCache = new Dictionary<string, (DateTime, CatalogData)>();

        /// <summary>
        /// Папка каталога с вложенными папками и операциями; 0 - корень
        /// </summary>
        public static async Task<CatalogData> GetCatalogAsync(int catalogId)
        {
            return new CatalogData(await PostAsync("api/catalog/get", new JObject { ["CatalogId"] = catalogId }));
        }

        /// <summary>
        /// Операции каталога, в названии или описании которых есть текст
        /// </summary>
        public static async Task<CatalogData> FindInCatalogAsync(string text)
        {
            return new CatalogData(await PostAsync("api/catalog/find", new JObject { ["Text"] = text ?? string.Empty }));
        }

        /// <summary>
        /// Форма операции каталога (respondent-schema XML)
        /// </summary>
        public static async Task<DeclarationData> GetDeclarationAsync(int catalogId)
        {
            return new DeclarationData(catalogId, await PostAsync("api/catalog/declaration", new JObject { ["CatalogId"] = catalogId }));
        }

        /// <summary>
        /// Заголовок и картинка операции каталога; хранится CacheRespondentInfoTime секунд
        /// </summary>
        public static async Task<CatalogData> GetRespondentInfoAsync(string catalogId)
        {
            lock (_respondentInfoCache)
            {
                if (_respondentInfoCache.TryGetValue(catalogId, out var cached) && (DateTime.Now - cached.Time).TotalSeconds < CacheRespondentInfoTime)
                    return cached.Data;
            }

            var data = new CatalogData(await PostAsync("api/catalog/respondent", new JObject { ["CatalogId"] = catalogId }));
            lock (_respondentInfoCache)
                _respondentInfoCache[catalogId] = (DateTime.Now, data);
            return data;
        }

        /// <summary>
        /// Пересчёт формы сервером после изменения свойства request.AssignProperty
        /// </summary>
        public static Task<OperationRequestData> AssignOperationSendAsync(OperationRequestData request)
        {
            return SendRequestAsync("assign", request);
        }

        /// <summary>
        /// Проверка формы и создание операции; ответ говорит, нужен ли код подтверждения
        /// </summary>
        public static Task<OperationRequestData> PrepareOperationSendAsync(OperationRequestData request)
        {
            return SendRequestAsync("prepare", request);
        }

        /// <summary>
        /// Исполнение подготовленной операции с кодом подтверждения; операция истории, если она создана
        /// </summary>
        public static async Task<(OperationRequestData, OperationData)> ExecuteCatalogOperation(OperationRequestData request)
        {
            var result = await PostAsync("api/operation/execute", ToRequest(request));
            var response = new OperationRequestData(result);
            var hasOperation = result.SelectObject("Data.InnerData.Data.OperationData.Properties") != null;
            return (response, hasOperation ? response.OperationData : null);
        }

        /// <summary>
        /// Операция истории с деталями, по номеру или по референсу; не найденная - пустой запрос
        /// </summary>
        public static async Task<OperationRequestData> GetOperationAsync(int operationId, string referenceId)
        {
            var result = await PostAsync("api/operations/get", new JObject
            {
                ["OperationId"] = operationId,
                ["ReferenceId"] = referenceId ?? string.Empty,
            });
            return result.SelectObject("SystemInfo") == null ? new OperationRequestData() : new OperationRequestData(result);
        }

        /// <summary>
        /// Операции клиента за период, новые первыми
        /// </summary>
        public static async Task<List<OperationData>> GetOperationsAsync(int take, int skip, DateTime begin, DateTime end)
        {
            var result = await PostAsync("api/operations/list", new JObject
            {
                ["Take"] = take,
                ["Skip"] = skip,
                ["DateFrom"] = begin,
                ["DateTo"] = end,
            });
            return (result.SelectObjects("Items") ?? Enumerable.Empty<JObject>()).Select(o => new OperationData(o)).ToList();
        }

        /// <summary>
        /// Значения формы прошлой операции для её повтора
        /// </summary>
        public static async Task<OperationRequestData> GetRepeatOperationAsync(int operationId)
        {
            return new OperationRequestData(await PostAsync("api/operations/repeat", new JObject { ["OperationId"] = operationId }));
        }

        /// <summary>
        /// Ошибки полей формы из ответа становятся ServerException с их текстом, который видит клиент
        /// </summary>
        private static async Task<OperationRequestData> SendRequestAsync(string step, OperationRequestData request)
        {
            var response = new OperationRequestData(await PostAsync("api/operation/" + step, ToRequest(request)));
            if (response.Errors.Count > 0)
                throw new ServerException(string.Join("\n", response.Errors.Values));
            return response;
        }

        /// <summary>
        /// Запрос операции в конверте сервера: свойства формы с их типами и служебные данные
        /// </summary>
        internal static JObject ToRequest(OperationRequestData request)
        {
            var properties = new JObject();
            var types = new JObject();
            for (int i = 0; i < request.Keys.Count; i++)
            {
                properties[request.Keys[i]] = request.Values[i];
                if (i < request.Types.Count)
                    types[request.Keys[i]] = request.Types[i];
            }

            return new JObject
            {
                ["Name"] = request.RespondentCode ?? string.Empty,
                ["SystemInfo"] = new JObject
                {
                    ["OperationId"] = request.OperationId,
                    ["TemplateId"] = request.TemplateId,
                    ["AssignProperty"] = request.AssignProperty ?? string.Empty,
                    ["VerificationCode"] = request.VerificationCode ?? string.Empty,
                    ["ClientTime"] = request.ClientTime,
                },
                ["Data"] = new JObject { ["Properties"] = properties, ["Types"] = types },
            };
        }
    }
}
