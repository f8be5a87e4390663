/*
 * Keeps two date-grouped lists: push messages stored on the device and offers from the server.
 * Both are refilled on construction and on pull-to-refresh. Each list is sorted newest first and
 * grouped by its date caption, and the empty-state flags are announced after every refresh.
 * DeleteNotify is shared with the detail page, which awaits it and then checks ListNotify to learn
 * whether the offer was removed.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Db;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Уведомления: принятые push-оповещения и предложения банка, по группам дат
    /// </summary>
    public class NotifyViewModel : BaseViewModel
    {
        private readonly IBaseViewModelPage _page;
        private bool _isNotifyMode;
        private bool _isRefreshing;
        private bool _isVisibleIndicator;

        public NotifyViewModel(IBaseViewModelPage page)
        {
            _page = page;
            ListPushNotify = new ObservableCollection<Grouping<string, ELNotifyViewModel>>();
            ListNotify = new ObservableCollection<Grouping<string, ELNotifyViewModel>>();
            RefreshCommand = new Command(Refresh);
            Refresh();
        }

        public ObservableCollection<Grouping<string, ELNotifyViewModel>> ListPushNotify { get; }

        public ObservableCollection<Grouping<string, ELNotifyViewModel>> ListNotify { get; }

        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Вкладка "Предложения" (иначе "Оповещения")
        /// </summary>
        public bool IsNotifyMode
        {
            get => _isNotifyMode;
            set
            {
                if (_isNotifyMode != value)
                {
                    _isNotifyMode = value;
                    OnPropertyChanged(nameof(IsNotifyMode));
                    OnPropertyChanged(nameof(IsPushMode));
                }
            }
        }

        public bool IsPushMode => !_isNotifyMode;

        public bool IsViPushNotificationNull => ListPushNotify.Count == 0;

        public bool IsViNotificationNull => ListNotify.Count == 0;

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

        /// <summary>
        /// Перечитать оповещения с устройства и предложения с сервера (новые сверху)
        /// </summary>
        public async void Refresh()
        {
            // The pull-to-refresh spinner is cleared at once, and progress is shown by the
            // indicator.
            IsRefreshing = false;
            // If a refresh is already in progress, this call returns, so overlapping pulls do not
            // run twice.
            if (IsVisibleIndicator)
                return;
            try
            {
                IsVisibleIndicator = true;
                // Without a session the offers list is not refilled and keeps what it had.
                if (BankClientService.Session.HasAuth)
                    Fill(ListNotify, (await BankClientService.GetNotifies()).Select(n => new ELNotifyViewModel(n)));
                // If the server call above throws, this line is skipped and the push list keeps
                // its old contents.
                Fill(ListPushNotify, (await DbStorage.Database.GetAllPushAsync()).Select(p => new ELNotifyViewModel(p)));
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
                // Notified in finally because the lists change in place, and their counts are
                // exposed only through these properties.
                OnPropertyChanged(nameof(IsViPushNotificationNull));
                OnPropertyChanged(nameof(IsViNotificationNull));
            }
        }

        private static void Fill(ObservableCollection<Grouping<string, ELNotifyViewModel>> list, IEnumerable<ELNotifyViewModel> items)
        {
            list.Clear();
            // Sorting before grouping keeps the groups in order of first appearance. For example,
            // times today 10:00, yesterday 18:00 and today 09:00 become "Сегодня" with 10:00 then
            // 09:00, followed by "Вчера".
            foreach (var group in items.OrderByDescending(n => n.Time).GroupBy(n => ELFormat.DateCaption(n.Time)))
                list.Add(new Grouping<string, ELNotifyViewModel>(group.Key, group));
        }

        /// <summary>
        /// Удалить предложение после подтверждения
        /// </summary>
        public async Task DeleteNotify(ELNotifyViewModel notify)
        {
            // Push items have no server Data, so they are not deleted here.
            if (notify?.Data == null)
                return;
            if (!await _page.DisplayAlert(null, "Удалить уведомление?", "Да", "Отмена"))
                return;
            try
            {
                IsVisibleIndicator = true;
                await BankClientService.DeleteNotifyAsync(notify.Data.Id);
                // The item is removed from its group only after the server has accepted the
                // deletion.
                var group = ListNotify.FirstOrDefault(g => g.Contains(notify));
                group?.Remove(notify);
                // An emptied group is dropped so that no date header is left without items.
                if (group != null && group.Count == 0)
                    ListNotify.Remove(group);
            }
            catch (Exception exp)
            {
                // On failure the item stays listed, which is how the detail page knows to stay
                // open.
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
                OnPropertyChanged(nameof(IsViNotificationNull));
            }
        }
    }
}
