using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Exceptions;
using Xamarin.Essentials;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Обмен с сервером банка: настройки, сессия, состояние API и операции
    /// </summary>
    public static partial class BankClientService
    {
        /// <summary>
        /// Сессия: куки авторизации и адрес сервера
        /// </summary>
        public static SessionData Session { get; private set; } = new SessionData();

        /// <summary>
        /// Состояние API сервера: версии, коды операций, ссылки на файлы
        /// </summary>
        public static ApiData ApiState { get; private set; } = new ApiData();

        private static string _baseURL;

        /// <summary>
        /// Адрес сервера; переменная окружения BANK_BASE_URL, когда задана, заменяет присвоенный
        /// </summary>
        public static string BaseURL
        {
            get => _baseURL;
            set
            {
                var fromEnvironment = Environment.GetEnvironmentVariable("BANK_BASE_URL");
                _baseURL = string.IsNullOrWhiteSpace(fromEnvironment) ? value : fromEnvironment;
                Session.BaseURI = new Uri(_baseURL);
            }
        }

        /// <summary>
        /// Время жизни кешей, секунды
        /// </summary>
        public static int CacheListContractsLifeTime { get; set; }
        public static int CachePersonInfoTime { get; set; }
        public static int CacheRespondentInfoTime { get; set; }
        public static int CacheAccountDetailTime { get; set; }
        public static int CacheCardLimits { get; set; }

        public static string DecimalSeparator { get; set; } = ",";
        public static int DecimalMaxLength { get; set; } = 12;
        public static CultureInfo DefaultCulture { get; } = new CultureInfo("ru-RU");
        public static string OtherErrorText { get; set; } = "Произошла ошибка. Повторите попытку позже.";

        public static bool HasInternetConnection => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Начальная настройка: новая сессия и состояние API по умолчанию
        /// </summary>
        public static void Init()
        {
            Session = new SessionData { BaseURI = Session?.BaseURI };
            ApiState = new ApiData();
            ApiStateFailed = false;
            ClearCaches();
        }

        /// <summary>
        /// Relative server links become absolute on BaseURL; absolute and empty links stay as they are.
        /// </summary>
        public static string PrepareHttpLink(string link)
        {
            if (string.IsNullOrWhiteSpace(link) || Session.BaseURI == null || Uri.IsWellFormedUriString(link, UriKind.Absolute))
                return link;

            return new Uri(Session.BaseURI, link.TrimStart('/')).ToString();
        }

        /// <summary>
        /// Отправка JSON на сервер; ответ с "Error" становится ServerException с текстом сервера.
        /// Когда сервер снял авторизацию (удалил куки), сессия завершается через OnLogout.
        /// </summary>
        internal static async Task<JObject> PostAsync(string partURL, JObject data)
        {
            var hadAuth = Session.HasAuth;
            var text = await Session.SendDataAsync(partURL, false, data.ToString(Formatting.None));
            if (hadAuth && !Session.HasAuth)
                OnLogout();

            var result = JObject.Parse(text);
            var error = result.GetOrDefault("Error", string.Empty);
            if (!string.IsNullOrEmpty(error))
                throw new ServerException(error);

            return result;
        }

        /// <summary>
        /// Операция сервера: step "prepare", "assign" or "execute" of the operation with this
        /// respondent code; the answer is the operation envelope.
        /// </summary>
        internal static async Task<OperationRequestData> SendOperationAsync(string respondentCode, string step, IDictionary<string, string> properties, int operationId = 0, string verificationCode = null)
        {
            var request = new JObject
            {
                ["Name"] = respondentCode,
                ["SystemInfo"] = new JObject
                {
                    ["OperationId"] = operationId,
                    ["VerificationCode"] = verificationCode ?? string.Empty,
                },
                ["Data"] = new JObject { ["Properties"] = JObject.FromObject(properties ?? new Dictionary<string, string>()) },
            };
            return new OperationRequestData(await PostAsync("api/operation/" + step, request));
        }

        /// <summary>
        /// Подтверждение получения push-уведомления
        /// </summary>
        public static async Task<bool> SendPushReceivedAsync(string deviceId, string idMessage, string subject, string message)
        {
            var result = await SendOperationAsync(ApiState.OperationCodeOfSetPushReceived, "execute", new Dictionary<string, string>
            {
                ["deviceId"] = deviceId,
                ["idMessage"] = idMessage,
                ["subject"] = subject,
                ["message"] = message,
            });
            return result.RequestState == RequestsStates.Executed;
        }

        /// <summary>
        /// Запись в журнал сервера; ToLogMode 0 выключает журнал
        /// </summary>
        public static async Task ToLogAsync(bool isError, DateTime time, string caption, string source, string text)
        {
            if (ApiState.ToLogMode == 0)
                return;

            try
            {
                await PostAsync("api/log", new JObject
                {
                    ["IsError"] = isError,
                    ["Time"] = time,
                    ["Caption"] = caption,
                    ["Source"] = source,
                    ["Text"] = text,
                });
            }
            catch (Exception)
            {
                // A journal that can't be written is not the user's concern.
            }
        }
    }
}
