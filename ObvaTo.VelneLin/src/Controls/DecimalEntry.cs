using ObvaTo.VelneLin.Services;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Controls
{
    /// <summary>
    /// Контрол для ввода десятичных чисел, например сумм денег
    /// </summary>
    public class DecimalEntry : Entry
    {
        /// <summary>
        /// Precision is a string so XAML can set it directly; it is parsed in SetPrecision.
        /// </summary>
        public static readonly BindableProperty PrecisionProperty = BindableProperty.Create("Precision",
            typeof(string), typeof(DecimalEntry), string.Empty,
            propertyChanged: PrecisionChanged);

        public static readonly BindableProperty ExternalPlaceholderProperty = BindableProperty.Create("ExternalPlaceholder",
            typeof(string), typeof(DecimalEntry), default(string), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((DecimalEntry) bindable).ExternalPlaceholderChanged((string) newValue));

        /// <summary>
        /// Количество знаков справа от разделителя
        /// 0 - целое число
        /// </summary>
        public string Precision
        {
            // The default is an empty string, so ToString never meets null.
            get => GetValue(PrecisionProperty).ToString();
            set => SetValue(PrecisionProperty, value);
        }

        /// <summary>
        /// Вычисляемая реальная длина
        /// </summary>
        public int DecimalMaxLength => MaxLength >= BankClientService.DecimalMaxLength ? BankClientService.DecimalMaxLength : MaxLength;

        /// <summary>
        /// Placeholder, который будет показываться пользователю
        /// </summary>
        public string ExternalPlaceholder
        {
            get => (string)GetValue(ExternalPlaceholderProperty);
            set => SetValue(ExternalPlaceholderProperty, value);
        }
        private void ExternalPlaceholderChanged(string newValue) => Placeholder = newValue;

        
        /// <summary>
        /// The parsed precision; zero means integers only.
        /// </summary>
        private int _precision;

        public DecimalEntry()
        {
            // Setting Precision here calls SetPrecision before the TextChanged handler is
            // attached.
            Precision = "2";
            SubscribeToEvents();
        }

        protected virtual void SubscribeToEvents()
        {
            TextChanged += OnEntryTextChanged;
        }

        /// <summary>
        /// The cursor position to restore once our own Text change comes back through TextChanged;
        /// -1 means none is pending.
        /// </summary>
        private int needPos = -1;
        private static void PrecisionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Переходим от bindable к экземпляру представляемого объекта, в нашем случае DecimalEntry
            if (!(bindable is DecimalEntry control)) return;

            // Каких либо дополнительных операций не требуется, если новое значение совпадает со старым
            if (oldValue != newValue)
                control.SetPrecision();
        }

        /// <summary>
        /// Устанавливает значение Placeholder, также можно установить для Entry (не DecimalEntry)
        /// свойство Keyboard="Numeric". Тогда плейсхолдер будет автоматически учитывать
        /// точность Precision.
        /// </summary>
        private void SetPrecision()
        {
            // A value that does not parse, or is negative, is treated as 0.
            if (int.TryParse(Precision, out int value) && value > 0)
                _precision = value;
            else
                _precision = 0;
            //Устанавливается клавиатура для Android, т.к. цифровая с разделителем (0.2) не работает
            if (ExternalPlaceholder == null)
            {
                // Precision 2 gives "0.00", since PadRight(4) fills after "0.".
                Placeholder = _precision == 0 ? "0" : "0.".PadRight(_precision + 2, '0');
            }
            // Android gets the telephone keyboard whenever fractions are allowed.
            Keyboard = _precision == 0 || Device.RuntimePlatform == Device.iOS ? Keyboard.Numeric : Keyboard.Telephone;
            if (!string.IsNullOrEmpty(Text))
            {
                // Text is reset and set back to force the input to be filtered again under the new
                // precision.
                var oldText = Text;
                Text = string.Empty;
                Text = oldText;
            }
        }

        /// <summary>
        /// Контроль правильности ввода чисел
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            DecimalEntry entry = sender as DecimalEntry;
            // This is our own rewrite coming back, so only the cursor is restored and the text is
            // not filtered again.
            if (needPos >= 0)
            {
                entry.CursorPosition = needPos;
                needPos = -1;
                return;
            }
            var oldString = string.IsNullOrEmpty(args.OldTextValue) ? string.Empty : args.OldTextValue;
            var oldCursor = entry.CursorPosition;
            string newString = string.IsNullOrEmpty(args.NewTextValue) ? string.Empty : args.NewTextValue;
            bool isGrow = newString.Length > oldString.Length;
            // Treats a change of more than one character as paste or deletion of a range, which
            // puts the cursor at the end.
            bool isDoubleChanged = newString.Length - oldString.Length > 1 || oldString.Length - newString.Length > 1;
            int newCursor = entry.CursorPosition;
            // A comma counts as the separator, so both locales' keys work.
            newString = newString.Replace(',', '.');
            int sepPos = -1;
            // Приходится перебирать все символы
            int j;
            for (j = 0; j < newString.Length; j++)
            {
                var currChar = newString[j];
                // Убираем ведущие нули, однако перед разделителем оставляем как минимум один ноль
                if (j == 0 && newString.Length > 1 && currChar == '0'
                    && (newString[1] == '0' || newString[1] != '.'))
                {
                    newString = newString.Remove(j, 1);
                    j--;
                }
                // Проверяем, не вводится ли разделитель
                else if (currChar == '.')
                {
                    // Ok, если его нет и можем вводить дробные числа (Precision > 0)
                    if (sepPos == -1 && _precision > 0)
                    {
                        // Если в первой позиции, добавляем ноль
                        if (j == 0)
                        {
                            // ".5" becomes "0.5", and the cursor moves past the inserted zero.
                            newString = newString.Insert(j, "0");
                            j++;
                            newCursor++;
                        }
                        // Запоминаем позицию
                        sepPos = j;
                    }
                    else // Удаляем
                    {
                        // Drops a second separator, and any separator when precision is 0.
                        newString = newString.Remove(j, 1);
                        j--;
                    }
                }
                // Проверяем, является ли символ цифрой
                else if (!char.IsDigit(currChar))
                {
                    // Удаляем
                    newString = newString.Remove(j, 1);
                    j--;
                }
                // Проверяем, не превышено ли значение знаков справа от разделителя
                else if (sepPos >= 0 && j > sepPos + _precision)
                {
                    // Удаляем
                    newString = newString.Remove(j, 1);
                    j--;
                }
            }

            // Проверяем действительную длину
            if (j >= DecimalMaxLength)
            {
                newString = newString.Substring(0, DecimalMaxLength);
            }


            // Сверяем входную строку и выходную
            if (entry.Text != newString)
            {
                // needPos is set before Text so the TextChanged raised by this assignment restores
                // the cursor.
                if (isDoubleChanged)
                    needPos = newString.Length;
                else if (oldString == newString)
                {
                    // When the input was rejected and the text is unchanged, this places the
                    // cursor back beside the rejected keystroke.
                    needPos = isGrow ? oldCursor + 1 : oldCursor - 1;
                }
                else
                {
                    // The cursor is clamped to 0 through DecimalMaxLength and then shifted by one
                    // in the direction of the edit.
                    needPos = newCursor > DecimalMaxLength ? DecimalMaxLength : newCursor < 0 ? 0 : isGrow ? newCursor + 1 : newCursor - 1;
                }
                entry.Text = newString;
            }
        }
    }
}
