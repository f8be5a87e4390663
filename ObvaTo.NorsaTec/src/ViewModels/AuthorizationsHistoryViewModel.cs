/*
 * Fetches the client's sign-in history between DateBegin and DateEnd and publishes it as
 * date-captioned groups for a grouped list, newest first. The constructor sets the range from the
 * start of the current month to now and starts the first load; RefreshCommand repeats it with
 * whatever dates are set by then. Each Item wraps one record and turns its fields into display
 * strings.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// История входов клиента за период, по группам дат
    /// </summary>
    public class AuthorizationsHistoryViewModel : BaseViewModel
    {
        private readonly IBaseViewModelPage _page;
        private bool _isRefreshing;
        private bool _isVisibleIndicator;

        public AuthorizationsHistoryViewModel(IBaseViewModelPage page)
        {
            _page = page;
            _page.Title = "История входов";
            AuthorizationsHistory = new ObservableCollection<Grouping<string, Item>>();
            RefreshCommand = new Command(Refresh);
            // The date properties raise no change notification and do not reload, so new dates
            // take effect only on the next Refresh.
            DateBegin = DateTime.Today.GetBeginingMonth();
            DateEnd = DateTime.Now;
            Refresh();
        }

        public ObservableCollection<Grouping<string, Item>> AuthorizationsHistory { get; }

        public ICommand RefreshCommand { get; }

        public DateTime DateBegin { get; set; }

        public DateTime DateEnd { get; set; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }

        public bool IsVisibleIndicator
        {
            get => _isVisibleIndicator;
            set
            {
                if (_isVisibleIndicator != value)
                {
                    _isVisibleIndicator = value;
                    OnPropertyChanged(nameof(IsVisibleIndicator));
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }

        public bool IsEditable => !_isVisibleIndicator;

        public async void Refresh()
        {
            // The pull spinner is dropped at once because IsVisibleIndicator shows the progress; a
            // call that arrives while a load runs is ignored, not queued.
            IsRefreshing = false;
            if (IsVisibleIndicator)
                return;
            try
            {
                IsVisibleIndicator = true;
                var data = await BankClientService.GetAuthorizationsHistoryAsync(DateBegin, DateEnd);
                // Clearing after the await keeps the old list on screen during the request and
                // when it fails.
                AuthorizationsHistory.Clear();
                // Sorting before grouping keeps both groups and entries newest first, because
                // GroupBy keeps the order in which keys first appear: entries from two days give
                // the later day's group first, each group holding its entries latest first.
                foreach (var group in data.Operations.OrderByDescending(o => o.Time).GroupBy(o => ELFormat.DateCaption(o.Time)))
                    AuthorizationsHistory.Add(new Grouping<string, Item>(group.Key, group.Select(o => new Item(o))));
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// Вход: время, откуда, с какого адреса и удачно ли
        /// </summary>
        public class Item
        {
            private readonly AuthorizationsHistoryOperationData _data;

            public Item(AuthorizationsHistoryOperationData data)
            {
                _data = data;
            }

            public DateTime Time => _data.Time;

            public string Ip => _data.Ip;

            public string Icon => _data.Success ? "succes_small.png" : "error_small.png";

            /// <summary>
            /// Источник по коду (см. AuthorizationsHistoryOperationData.Source) и платформа
            /// </summary>
            public string Source
            {
                get
                {
                    string[] sources = { "API", "АС", "Автоинформатор", "Мобильное приложение" };
                    // Codes 0 to 3 index the names array; any other code, negatives included,
                    // falls back to its number, so code 7 shows as "7".
                    string source = _data.Source >= 0 && _data.Source < sources.Length ? sources[_data.Source] : _data.Source.ToString();
                    // The platform is added only when it has a name, and the name-version pair is
                    // trimmed, so platform P with version 2 on code 3 gives "Мобильное приложение
                    // (P 2)", while an empty version gives "(P)" with no trailing space.
                    return string.IsNullOrWhiteSpace(_data.PlatformName) ? source : $"{source} ({$"{_data.PlatformName} {_data.PlatformVersion}".Trim()})";
                }
            }
        }
    }
}
