using System;

using Xamarin.Forms;
using Xamarin.Essentials;
using static ObvaTo.NorsaTec.EconomLib;

namespace ObvaTo.NorsaTec.Helpers.Cards.Images
{
    /// <summary>
    /// Генерирует путь к картинкам платежных карточек пользователя
    /// </summary>
    public class CardsImagesHelper
    {
        /// <summary>
        /// Сформировать относительный путь и имя файла картинки без параметров
        /// </summary>
        /// <param name="type">Уровеь пластиковой карты</param>
        /// <param name="imageType">Тип картинки</param>
        /// <returns></returns>
        public static string GetFileName(CardType type, BackType imageType )
        {
            // The file name joins the card type's number with the last character of the image
            // type name in lower case, so each image type name must end in a distinct character.
            return $"oldcards/{(int)type}{imageType.ToString().Substring(imageType.ToString().Length - 1, 1).ToLower()}.png";
        }
    }
}
