using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Пакет услуг СМС информирования
    /// </summary>
    public class SmsPacket
    {
        /// <summary>
        /// Код услуги
        /// </summary>
        public string Code;

        /// <summary>
        /// Название услуги
        /// </summary>
        public string Title;

        /// <summary>
        /// The string "1" marks a bank-set package; see SetByClient.
        /// </summary>
        public string BankSet;

        /// <summary>
        /// The string "1" marks a VIP package; see SetByClient.
        /// </summary>
        public string Vip;

        /// <summary>
        /// Базовый конструктор
        /// </summary>
        public SmsPacket() { }

        /// <summary>
        /// Заполняет данные из json объекта
        /// </summary>
        /// <param name="src"></param>
        public SmsPacket(JObject src)
        {
            // A null source leaves every field null.
            if (src == null)
                return;
            Code = src.GetOrDefault("Code", string.Empty);
            Title = src.GetOrDefault("Title", string.Empty);
            BankSet = src.GetOrDefault("BankSet", string.Empty);
            // All four fields are kept as raw strings, with no parsing.
            Vip = src.GetOrDefault("Vip", string.Empty);
        }

        /// <summary>
        /// Устанавливается на клиенте, т.е. не на сервере или из шаблона
        /// </summary>
        public bool SetByClient() => BankSet != "1" && Vip != "1";
    }
}
