using System.Collections.Generic;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Телефон из записной книжки
    /// </summary>
    public class ContactPhoneData
    {
        public string Name { get; set; }

        /// <summary>
        /// Номер в виде +7XXXXXXXXXX
        /// </summary>
        public string Number { get; set; }
    }

    /// <summary>
    /// Контакт записной книжки со всеми его номерами
    /// </summary>
    public class PhoneContact
    {
        public string Name { get; set; }
        public List<string> PhoneNumbers { get; set; }

        /// <summary>
        /// Путь к файлу фотографии контакта
        /// </summary>
        public string Image { get; set; }
    }

    /// <summary>
    /// Результат сканирования штрих-кода
    /// </summary>
    public class BarCodeResult
    {
        /// <summary>
        /// Текст, прочитанный из кода
        /// </summary>
        public string Text { get; set; }
    }
}
