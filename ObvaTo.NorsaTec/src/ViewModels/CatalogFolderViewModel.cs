namespace ObvaTo.NorsaTec.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;

    /// <summary>
    /// Справочник.
    /// </summary>
    public class CatalogFolderViewModel : BaseViewModel
    {
        /// <summary>
        /// Страница.
        /// </summary>
        private IBaseViewModelPage _page;

        /// <summary>
        /// Идентификатор каталога.
        /// </summary>
        private int _catalogId;

        /// <summary>
        /// Текст поиска элементов справочника.
        /// </summary>
        private string _searchText;

        /// <summary>
        /// Текст на случай отсутствия найденного результата.
        /// </summary>
        private string _emptyFoundText;

        /// <summary>
        /// Доступность текста на случай отсутствия найденного.
        /// </summary>
        private bool _isEmptyFound;

        /// <summary>
        /// Доступность индикатора ожидания.
        /// </summary>
        private bool _isViIndicator;

        /// <summary>
        /// Текст поиска при предыдущем обновлении.
        /// </summary>
        private string _oldSearchText;

        /// <summary>
        /// The indicator starts on and _oldSearchText is null, so the first Refresh is never
        /// skipped.
        /// </summary>
        public CatalogFolderViewModel(IBaseViewModelPage page, int catalogId, string caption, string picture)
        {
            _page = page;
            _catalogId = catalogId;
            this.Caption = caption;
            this.Picture = picture;
            this.SearchText = string.Empty;
            this.Catalogs = new ObservableCollection<ELCatalogViewModel>();
            this.IsViIndicator = true;
            _oldSearchText = null;

            this.Refresh();
        }

        /// <summary>
        /// Получить список каталогов.
        /// </summary>
        public ObservableCollection<ELCatalogViewModel> Catalogs
        {
            get;
            set;
        }

        /// <summary>
        /// Получить заголовок катоголога.
        /// </summary>
        public string Caption
        {
            get;
            private set;
        }

        /// <summary>
        /// Получить иконку каталога.
        /// </summary>
        public string Picture
        {
            get;
            private set;
        }

        /// <summary>
        /// Доступен текущий режим отображения справочника: "обычный" или "поиск" для текущего каталога.
        /// </summary>
        public bool IsFindMode => (_catalogId < 0) || (!(this.SearchText.Length < 3));

        /// <summary>
        /// Доступен текущий режим отображения справочника: "обычный" или "поиск" для текущего каталога.
        /// </summary>
        public bool IsNotFindMode => !this.IsFindMode;

        /// <summary>
        /// Получить текст искомого элемента справочника.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }

            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    this.OnPropertyChanged(nameof(this.SearchText));
                }
            }
        }

        /// <summary>
        /// Получить текст на случай отсутствия найденного результата.
        /// </summary>
        public string EmptyFoundText
        {
            get
            {
                return _emptyFoundText;
            }

            set
            {
                if (_emptyFoundText != value)
                {
                    _emptyFoundText = value;
                    this.OnPropertyChanged(nameof(this.EmptyFoundText));
                }
            }
        }

        /// <summary>
        /// Доступен или нет текст на случай отсутствия найденного.
        /// </summary>
        public bool IsEmptyFound
        {
            get
            {
                return _isEmptyFound;
            }

            set
            {
                if (_isEmptyFound != value)
                {
                    _isEmptyFound = value;
                    this.OnPropertyChanged(nameof(this.IsEmptyFound));
                }
            }
        }

        /// <summary>
        /// Доступность индикатора ожидания.
        /// </summary>
        public bool IsViIndicator
        {
            get
            {
                return _isViIndicator;
            }

            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    this.OnPropertyChanged(nameof(this.IsViIndicator));
                }
            }
        }

        /// <summary>
        /// Обновить список спраовочников.
        /// </summary>
        public async void Refresh()
        {
            // текст поиска не изменился - список не обновляется
            if (_oldSearchText != null && this.SearchText == _oldSearchText)
            {
                return;
            }

            _oldSearchText = this.SearchText;

            // Items are cleared before the auth check, so an unauthorised call leaves an empty
            // list.
            this.Catalogs.Clear();

            if (!BankClientService.Session.HasAuth)
            {
                _oldSearchText = null;
                return;
            }

            try
            {
                if (!BankClientService.HasInternetConnection)
                {
                    // With no internet the session is ended, yet the request below still runs and
                    // its error is shown only if the session still counts as authorised.
                    BankClientService.OnLogout();
                }

                this.IsViIndicator = true;

                CatalogData catalog = null;

                //обычный режим отображения
                if (this.IsNotFindMode)
                {
                    catalog = await BankClientService.GetCatalogAsync(_catalogId);
                    // In browse mode the caption is replaced by the one from the server.
                    this.Caption = catalog.Caption;
                }
                else if (!string.IsNullOrWhiteSpace(this.SearchText) && this.SearchText.Length >= 3)
                {
                    //режим отображения поиска
                    catalog = await BankClientService.FindInCatalogAsync(this.SearchText);
                    this.EmptyFoundText = (catalog.Childrens.Count == 0) ? "Ничего не найдено" : string.Empty;
                    this.IsEmptyFound = (catalog.Childrens.Count == 0);
                }
                else
                {
                    //слишком мало текста для поиска
                    catalog = new CatalogData();
                    this.EmptyFoundText = "Введите не менее 3 символов часть названия или ключевые слова поиска через пробел";
                    this.IsEmptyFound = true;
                }

                foreach (var child in catalog.Childrens)
                {
                    // Каждый раз сбрасываю категорию узла и отбрасываю не подходящие под текст поиска.
                    if (this.IsNotFindMode)
                    {
                        child.Category = string.Empty;
                        if (!string.IsNullOrWhiteSpace(this.SearchText) && child.Caption.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                             continue;
                        }
                    }

                    this.Catalogs.Add(new ELCatalogViewModel(child));
                }
            }
            catch (Exception ex)
            {
                _oldSearchText = null;
                if (BankClientService.Session.HasAuth)
                {
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
                }
            }
            finally
            {
                this.IsViIndicator = false;
            }
        }
    }
}
