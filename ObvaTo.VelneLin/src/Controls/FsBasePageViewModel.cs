using System;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Controls
{
    /// <summary>
    /// Базовая ViewModel для страницы, в которой будут родительские для нее страницы
    /// </summary>
    public class FsBasePageViewModel : FsBaseViewModel
    {
        /// <summary>
        /// Текущая страница для упрощения навигации
        /// </summary>
        [Obsolete("Не использовать, заменять на NavigationService")]
        public ContentPage Page { get; }

        /// <summary>
        /// Доступен ли пользователю вся страница для взаимодействия
        /// </summary>
        private bool isEditable;

        /// <summary>
        /// While the indicator shows, it locks the page through IsEditable.
        /// </summary>
        private bool isVisibleIndicator;

        /// <summary>
        /// Базовый конструктор
        /// </summary>
        public FsBasePageViewModel()
        {
            // Pages start interactive.
            IsEditable = true;
        }

        /// <summary>
        /// Необходим для переопределения в наследниках
        /// </summary>
        /// <param name="page"></param>
        [Obsolete("Переход на NavigationService. Page использовать нельзя")]
        public FsBasePageViewModel(ContentPage page) : this()
        {
            Page = page;
        }

        /// <summary>
        /// Доступна ли страница для взаимодействия
        /// </summary>
        public bool IsEditable
        {
            get => isEditable;
            set => ChangeProperty(ref isEditable, value);
        }

        /// <summary>
        /// Признак выполнения обработки - доступ блокируется на всех страницах, используется для разовых операций
        /// </summary>
        public bool IsVisibleIndicator
        {
            get => isVisibleIndicator;
            set
            {
                // ChangeProperty reports whether the value changed; only then does editing toggle,
                // always opposite to the indicator.
                if(ChangeProperty(ref isVisibleIndicator, value))
                {
                    IsEditable = !value;
                }
            }
        }

    }
}
