/*
 * Holds one selectable key-value item for lists. Key is fixed at construction, while the shown
 * text, the selection flag and the visual state (background, scale, opacity) can change later and
 * notify bound views. Each notifying setter raises PropertyChanged only when the new value
 * differs, so repeated assignments of the same value cause no redraws.
 */
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Пара ключ-значение для списков выбора и реквизитов операции
    /// </summary>
    public class ELKeyValueViewModel : BaseViewModel
    {
        private string _value;
        private bool _isSelected;
        /// <summary>
        /// These defaults make an untouched item look plain: transparent background, normal size
        /// and full opacity.
        /// </summary>
        private Color _backColor = Color.Transparent;
        private double _scale = 1;
        private double _opacity = 1;

        /// <summary>
        /// The two-argument form passes an empty image, which makes IsImage false.
        /// </summary>
        public ELKeyValueViewModel(string key, string value)
            : this(key, value, string.Empty)
        {
        }

        public ELKeyValueViewModel(string key, string value, string image)
        {
            Key = key;
            _value = value;
            Image = image;
        }

        public string Key { get; }

        /// <summary>
        /// Показываемый текст; меняется и после создания (дни месяца в выборе даты)
        /// </summary>
        public string Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Картинка элемента; задаётся и после создания
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// Computed from Image on every read. Image raises no change notification, so this property
        /// raises none either.
        /// </summary>
        public bool IsImage => !string.IsNullOrWhiteSpace(Image);

        /// <summary>
        /// Связанный объект (например, привязка C2B)
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Отмечен ли элемент в списке множественного выбора
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public Color BackColor
        {
            get => _backColor;
            set
            {
                if (_backColor != value)
                {
                    _backColor = value;
                    OnPropertyChanged(nameof(BackColor));
                }
            }
        }

        public double Scale
        {
            get => _scale;
            set
            {
                // Doubles are compared exactly, so any different value, however small the
                // difference, raises a change notification.
                if (_scale != value)
                {
                    _scale = value;
                    OnPropertyChanged(nameof(Scale));
                }
            }
        }

        public double Opacity
        {
            get => _opacity;
            set
            {
                if (_opacity != value)
                {
                    _opacity = value;
                    OnPropertyChanged(nameof(Opacity));
                }
            }
        }
    }
}
