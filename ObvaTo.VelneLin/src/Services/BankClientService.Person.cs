using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Профиль клиента
    /// </summary>
    public static partial class BankClientService
    {
        private static PersonInfoData _personInfo;
        private static DateTime _personInfoTime;

        /// <summary>
        /// Кеш живёт не дольше заданных секунд
        /// </summary>
        private static bool IsFresh(DateTime loaded, int lifeTimeSeconds) => (DateTime.Now - loaded).TotalSeconds < lifeTimeSeconds;

        /// <summary>
        /// Профиль клиента; кешируется на CachePersonInfoTime секунд
        /// </summary>
        public static async Task<PersonInfoData> GetPersonInfoAsync()
        {
            if (_personInfo != null && IsFresh(_personInfoTime, CachePersonInfoTime))
                return _personInfo;

            var info = new PersonInfoData(await PostAsync("api/person", new JObject()));
            _personInfoTime = DateTime.Now;
            return _personInfo = info;
        }

        /// <summary>
        /// Сброс кеша профиля: следующее чтение возьмёт его с сервера
        /// </summary>
        public static void PersonInfoCacheReset()
        {
            _personInfo = null;
        }

        /// <summary>
        /// Счёт по умолчанию: для зачислений (credit) или для списаний
        /// </summary>
        public static async Task SetDefaultAccountAsync(string accountReferenceId, bool credit)
        {
            await SendOperationAsync(credit ? ApiState.OperationCodeOfSetDefaultInAccount : ApiState.OperationCodeOfSetDefaultOutAccount, "execute",
                new Dictionary<string, string> { ["contract"] = accountReferenceId });
            PersonInfoCacheReset();
        }

        /// <summary>
        /// Фото клиента (Base64)
        /// </summary>
        public static async Task SetAvatarAsync(string avatar)
        {
            await PostAsync("api/person/avatar", new JObject { ["Avatar"] = avatar });
            PersonInfoCacheReset();
        }
    }
}
