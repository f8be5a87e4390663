using System.Collections.Generic;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Настройки, подтверждаемые кодом: push-уведомления и СБП. Первый вызов (без операции и кода)
    /// создаёт операцию и отправляет SMS с кодом, второй - с номером операции и кодом - исполняет её.
    /// </summary>
    public static partial class BankClientService
    {
        public static Task<OperationRequestData> SetPushNotificationOperationSendAsync(string deviceId, bool enabled, int operationId, string code)
        {
            return SendConfirmedAsync(ApiState.OperationCodeOfSetPushNotification, operationId, code, new Dictionary<string, string>
            {
                ["deviceId"] = deviceId,
                ["enabled"] = ToFlag(enabled),
            });
        }

        public static Task<OperationRequestData> SetSbpEnableOperationSendAsync(bool sbpIn, bool sbpOut, int operationId, string code)
        {
            return SendConfirmedAsync(ApiState.OperationCodeOfSetSbpEnable, operationId, code, new Dictionary<string, string>
            {
                ["sbpIn"] = ToFlag(sbpIn),
                ["sbpOut"] = ToFlag(sbpOut),
            });
        }

        /// <summary>
        /// Банк по умолчанию для переводов СБП по телефону; первый ответ несёт sbpID - номер
        /// операции на сервере, второй вызов отправляет его вместе с кодом
        /// </summary>
        public static Task<OperationRequestData> SetSbpDefaultBankOperationSendAsync(string sbpId, string code, string phone, string bankId = null)
        {
            int.TryParse(sbpId, out var operationId);
            return SendConfirmedAsync(ApiState.OperationCodeOfSetSbpDefaultBank, operationId, code, new Dictionary<string, string>
            {
                ["sbpID"] = sbpId ?? string.Empty,
                ["phone"] = phone ?? string.Empty,
                ["bankId"] = bankId ?? string.Empty,
            });
        }

        /// <summary>
        /// Счёт для входящих переводов СБП
        /// </summary>
        public static Task<OperationRequestData> SetSbpContractOperationSendAsync(string contractRefId, string phone, int operationId, string code)
        {
            return SendConfirmedAsync(ApiState.OperationCodeOfSetSbpContract, operationId, code, new Dictionary<string, string>
            {
                ["contract"] = contractRefId,
                ["phone"] = phone ?? string.Empty,
            });
        }

        /// <summary>
        /// Подключение счёта к СБПэй по намерению (intent) из ссылки; accept false - отказ
        /// </summary>
        public static Task<OperationRequestData> SBPayTokenRegistrationOperationSendAsync(string intent, string contractRefId, bool accept)
        {
            return SendOperationAsync(ApiState.OperationCodeOfSBPayTokenRegistration, "execute", new Dictionary<string, string>
            {
                ["intent"] = intent,
                ["contract"] = contractRefId ?? string.Empty,
                ["accept"] = ToFlag(accept),
            });
        }

        /// <summary>
        /// Банки СБП (строки BankId, BankName, Me2MeAcceptedBank "1"/"0")
        /// </summary>
        public static Task<OperationRequestData> GetSbpAcceptedPullBanksAsync()
        {
            return SendOperationAsync(ApiState.OperationCodeOfGetSbpBanks, "execute", null);
        }

        /// <summary>
        /// Весь набор банков, которым разрешено запрашивать средства (Me2Me pull)
        /// </summary>
        public static async Task SetSbpAcceptedPullBanksAsync(string[] bankIds, bool enableSbpIn)
        {
            await SendOperationAsync(ApiState.OperationCodeOfSetAcceptedPullBanks, "execute", new Dictionary<string, string>
            {
                ["bankIds"] = string.Join(",", bankIds ?? new string[0]),
                ["enableSbpIn"] = ToFlag(enableSbpIn),
            });
        }

        /// <summary>
        /// Исполненная операция меняет настройки клиента, поэтому кеш профиля сбрасывается
        /// </summary>
        private static async Task<OperationRequestData> SendConfirmedAsync(string respondentCode, int operationId, string code, IDictionary<string, string> properties)
        {
            var result = await SendOperationAsync(respondentCode, operationId == 0 ? "prepare" : "execute", properties, operationId, code);
            if (operationId != 0)
                PersonInfoCacheReset();
            return result;
        }

        private static string ToFlag(bool value)
        {
            return value ? "1" : "0";
        }
    }
}
