/*
 * Shows one notification in full and, for a server offer, marks it read when the page opens. The
 * constructor calls SetRead, which tells the server first and then updates the shared list item.
 * Deletion goes through the owning NotifyViewModel, which asks for confirmation and removes the
 * item from its groups. The page closes only once the item is gone from that list.
 */
using ObvaTo.VelneLin.Services;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Предложение банка целиком; при открытии отмечается прочитанным
    /// </summary>
    public class NotifyDetailViewModel : BaseViewModel
    {
        private readonly ICloseViewModelPage _page;
        private readonly NotifyViewModel _notifyVM;
        private readonly ELNotifyViewModel _notify;
        private bool _isVisibleIndicator;

        public NotifyDetailViewModel(ICloseViewModelPage page, NotifyViewModel notifyVM, ELNotifyViewModel notify)
        {
            _page = page;
            _notifyVM = notifyVM;
            _notify = notify;
            DeleteCommand = new Command(Delete);
            SetRead();
        }

        public ICommand DeleteCommand { get; }

        public DateTime Time => _notify.Time;

        public string Subject => _notify.Subject;

        /// <summary>
        /// Prefers the full server text, because the list item may hold only the short text. A push
        /// item has no Data and uses its message.
        /// </summary>
        public string Text => _notify.Data?.Text ?? _notify.Text;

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
        /// Непрочитанное (State не 2) отмечается прочитанным на сервере; ошибка отметки не мешает чтению
        /// </summary>
        private async void SetRead()
        {
            if (_notify.Data == null || _notify.Data.State == 2)
                return;
            try
            {
                // The server is told first. The list item stops being bold only after that call
                // succeeds, and any failure is ignored.
                await BankClientService.ReadNotifyAsync(_notify.Data.Id);
                _notify.SetRead();
            }
            catch (Exception)
            {
            }
        }

        private async void Delete()
        {
            await _notifyVM.DeleteNotify(_notify);
            // The page stays open when the user cancels or the deletion fails.
            if (!_notifyVM.ListNotify.Any(g => g.Contains(_notify)))
                await _page.OnClose();
        }
    }
}
