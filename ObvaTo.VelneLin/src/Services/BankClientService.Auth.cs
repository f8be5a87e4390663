using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Состояние API, вход, сессия, регистрация и восстановление доступа
    /// </summary>
    public static partial class BankClientService
    {
        /// <summary>
        /// Последняя загрузка состояния API не удалась (нет связи с сервером)
        /// </summary>
        public static bool ApiStateFailed { get; private set; }

        /// <summary>
        /// Вызывается, когда авторизация потеряна: после OnLogout или отказа сервера в сессии
        /// </summary>
        public static Action AutorizationError { get; set; }

        private static UserModes _userMode;

        /// <summary>
        /// Загрузка состояния API: версии, коды операций, ссылки на файлы
        /// </summary>
        public static async Task SyncApiState()
        {
            try
            {
                ApiState = new ApiData(JObject.Parse(await Session.SendDataAsync("api/state", true, null)));
                ApiStateFailed = false;
            }
            catch (Exception)
            {
                ApiStateFailed = true;
                throw;
            }
        }

        /// <summary>
        /// Проверка сессии на сервере; сервер, завершивший сессию, снимает куки авторизации
        /// </summary>
        public static async Task SessionPingTask()
        {
            if (!Session.HasAuth)
                return;

            try
            {
                await PostAsync("api/auth/ping", new JObject());
            }
            catch (Exception)
            {
                // Without a connection the session stays as it is; a refused one has already been ended.
            }
        }

        /// <summary>
        /// Выход: куки сессии сбрасываются сразу (HasAuth становится false), сервер узнаёт о выходе
        /// вдогонку, кеши очищаются, AutorizationError возвращает приложение ко входу
        /// </summary>
        public static void OnLogout()
        {
            var handler = Session._httpClientHandler;
            if (Session.HasAuth)
                _ = LogoutOnServerAsync(handler, Session.BaseURI);

            Session.CreateHttpClientHandler();
            Session.NeedAcceptRules = false;
            ClearCaches();
            AutorizationError?.Invoke();
        }

        private static async Task LogoutOnServerAsync(HttpClientHandler handler, Uri baseUri)
        {
            try
            {
                await new HttpClient(handler) { BaseAddress = baseUri }.PostAsync("api/auth/logout", new StringContent("{}"));
            }
            catch (Exception)
            {
                // The session is already ended here; without a connection the server ends it by its timeout.
            }
        }

        private static void ClearCaches()
        {
            _userMode = default;
            _personInfo = null;
            _contracts = null;
            _accountDetails.Clear();
        }

        /// <summary>
        /// Режим пользователя, присланный сервером при входе
        /// </summary>
        public static UserModes GetUserMode()
        {
            return _userMode;
        }

        /// <summary>
        /// Сведения об устройстве для push-уведомлений
        /// </summary>
        public static async Task SendClientDeviceInfoAsync(ClientDeviceInfo info)
        {
            await SendOperationAsync(ApiState.OperationCodeOfSetClientDeviceInfo, "execute", new Dictionary<string, string>
            {
                ["deviceId"] = info.DeviceId,
                ["appVersion"] = info.AppVersion,
                ["os"] = info.OS,
                ["model"] = info.Model,
                ["pushToken"] = info.PushToken,
                ["pushEnabled"] = info.PushEnabled ? "1" : "0",
            });
        }

        /// <summary>
        /// Вход по логину и паролю (с кодом подтверждения ConfirmCode при двухфакторной
        /// аутентификации, с новым паролем NewPassword при смене пароля) или по ПИН-коду устройства.
        /// Отказ сервера приходит ServerException с его текстом ("Действует двухфакторная…",
        /// "Попытка доступа с одноразовым…", "Неверный ПИН…").
        /// </summary>
        public static async Task LoginAsync(Auth auth)
        {
            var error = auth.Check();
            if (!string.IsNullOrEmpty(error))
                throw new Exception(error);

            var result = await PostAsync("api/auth/login", JObject.FromObject(auth));
            ClearCaches();
            Session.SetSessionData(result, auth.Login);
            _userMode = (UserModes)result.GetOrDefault("Mode", 0);
        }

        /// <summary>
        /// ПИН-код входа с этого устройства
        /// </summary>
        public static async Task SetPinCodeAsync(string deviceId, string pin)
        {
            await PostAsync("api/auth/pin", new JObject { ["DeviceId"] = deviceId, ["Pin"] = pin });
        }

        /// <summary>
        /// Смена альтернативного логина
        /// </summary>
        public static async Task ChangeLoginAsync(string alias)
        {
            await PostAsync("api/auth/alias", new JObject { ["Alias"] = alias });
            PersonInfoCacheReset();
        }

        /// <summary>
        /// История входов клиента за период
        /// </summary>
        public static async Task<AuthorizationsHistoryData> GetAuthorizationsHistoryAsync(DateTime begin, DateTime end)
        {
            var result = await PostAsync("api/auth/history", new JObject { ["DateBegin"] = begin, ["DateEnd"] = end });
            return new AuthorizationsHistoryData(result.SelectObjects("Items")?.ToList());
        }

        /// <summary>
        /// Регистрация в приложении по карте и телефону (или по одному телефону, когда карта не
        /// указана); в ответе "login", пароль приходит в SMS
        /// </summary>
        public static Task<OperationRequestData> RegisterOperationSendAsync(string surname, string name, string patronymic, string documentSN,
            string birthDate, string email, string card, string codeWord, string phone)
        {
            return SendOperationAsync(ApiState.OperationCodeOfRegistration, "execute", new Dictionary<string, string>
            {
                ["surname"] = surname,
                ["name"] = name,
                ["patronymic"] = patronymic,
                ["documentSN"] = documentSN,
                ["birthDate"] = birthDate,
                ["email"] = email,
                ["card"] = card,
                ["codeWord"] = codeWord,
                ["phone"] = phone,
            });
        }

        /// <summary>
        /// Восстановление доступа, шаг 1: сервер находит клиента и отправляет код подтверждения
        /// </summary>
        public static Task<OperationRequestData> RecoveryPasswordOrLoginPrepareOperationSendAsync(bool isLogin, string cardNumber, string phone, string login, string email)
        {
            return SendOperationAsync(RecoveryCode(isLogin), "prepare", RecoveryProperties(cardNumber, phone, login, email));
        }

        /// <summary>
        /// Восстановление доступа, шаг 2: с кодом подтверждения; в ответе "dboLogin", временный
        /// пароль приходит в SMS
        /// </summary>
        public static Task<OperationRequestData> RecoveryPasswordOrLoginExecuteOperationSendAsync(bool isLogin, string cardNumber, string phone, string login, string email, int operationId, string code)
        {
            return SendOperationAsync(RecoveryCode(isLogin), "execute", RecoveryProperties(cardNumber, phone, login, email), operationId, code);
        }

        private static string RecoveryCode(bool isLogin) => isLogin ? ApiState.OperationCodeOfRecoveryLogin : ApiState.OperationCodeOfRecoveryPassword;

        private static Dictionary<string, string> RecoveryProperties(string cardNumber, string phone, string login, string email) => new Dictionary<string, string>
        {
            ["card"] = cardNumber,
            ["phone"] = phone,
            ["login"] = login,
            ["email"] = email,
        };

        /// <summary>
        /// Новый код подтверждения операции взамен отправленного
        /// </summary>
        public static async Task ReCreateVerificationCodeAsync(int operationId)
        {
            await PostAsync("api/operation/code", new JObject { ["OperationId"] = operationId });
        }
    }
}
