using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Шаблоны операций: разовые и регулярные платежи
    /// </summary>
    public static partial class BankClientService
    {
        public static async Task<List<TemplateData>> GetTemplatesAsync(int take, int skip = 0)
        {
            var result = await PostAsync("api/templates/list", new JObject { ["Take"] = take, ["Skip"] = skip });
            return (result.SelectObjects("Items") ?? Enumerable.Empty<JObject>()).Select(o => new TemplateData(o)).ToList();
        }

        /// <summary>
        /// Шаблон как запрос операции: код каталога, заголовок, значения формы и детали
        /// </summary>
        public static async Task<OperationRequestData> GetTemplateAsync(int templateId)
        {
            return new OperationRequestData(await PostAsync("api/templates/get", new JObject { ["TemplateId"] = templateId }));
        }

        /// <summary>
        /// Шаблон по исполненной операции; без кода сервер может потребовать подтверждение (NeedConfirm),
        /// тогда вызов повторяется с кодом и Id шаблона из первого ответа
        /// </summary>
        public static async Task<OperationRequestData> SaveTemplateByOperationAsync(int operationId, TemplateData template, string code)
        {
            return new OperationRequestData(await PostAsync("api/templates/save", new JObject
            {
                ["OperationId"] = operationId,
                ["Template"] = ToJson(template),
                ["VerificationCode"] = code ?? string.Empty,
            }));
        }

        /// <summary>
        /// Изменение шаблона и значений его операции; код подтверждения - в operation.VerificationCode
        /// </summary>
        public static async Task<OperationRequestData> EditTemplateAsync(TemplateData template, OperationRequestData operation)
        {
            return new OperationRequestData(await PostAsync("api/templates/edit", new JObject
            {
                ["Template"] = ToJson(template),
                ["Operation"] = ToRequest(operation),
            }));
        }

        public static async Task DeleteTemplateAsync(int templateId)
        {
            await PostAsync("api/templates/delete", new JObject { ["TemplateId"] = templateId });
        }

        private static JObject ToJson(TemplateData template)
        {
            return new JObject
            {
                ["Id"] = template.Id,
                ["Name"] = template.Name ?? string.Empty,
                ["Caption"] = template.Caption ?? string.Empty,
                ["Period"] = template.Period,
                ["DayNumber"] = template.DayNumber,
                ["Nextdate"] = template.NextDate,
                ["IsActive"] = template.IsActive,
                ["CatalogId"] = template.CatalogId ?? string.Empty,
            };
        }
    }
}
