using ObvaTo.VelneLin.Services;
using System;

namespace ObvaTo.FsBasicPersonalBank.Droid.ContactPhone
{
    /// <summary>
    /// Контейнер обертка для хранения расширенной информации о контакте
    /// </summary>
    class PhoneContactInternal : PhoneContact
    {
        /// <summary>
        /// Id контакта
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// URI аватара контакта  платформы
        /// </summary>
        public string PlatformImageUri { get; set; }

        /// <summary>
        /// Дата последнего изменения контакта
        /// </summary>
        public DateTime ContactChangedDate { get; set; }
    }
}
