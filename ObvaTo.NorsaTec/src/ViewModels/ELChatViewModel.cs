/*
 * Wraps one chat message, reading its fields from ChatData and writing status changes back into
 * that same object. Changing Status also notifies StatusIcon, because the icon is derived from the
 * status on every read.
 */
using ObvaTo.VelneLin.Data;
using System;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Сообщение чата с банком
    /// </summary>
    public class ELChatViewModel : BaseViewModel
    {
        private readonly ChatData _data;

        public ELChatViewModel(ChatData data)
        {
            _data = data;
        }

        public Guid Id => _data.Id;

        public MessageStatus Status
        {
            get => _data.Status;
            set
            {
                // Equal statuses are ignored, so repeated assignments raise no notifications.
                if (_data.Status != value)
                {
                    _data.Status = value;
                    OnPropertyChanged(nameof(Status));
                    OnPropertyChanged(nameof(StatusIcon));
                }
            }
        }

        /// <summary>
        /// FromBank and FromClient are opposites of one flag, so each message is on exactly one
        /// side.
        /// </summary>
        public bool FromBank => _data.IsBankMessage;

        public bool FromClient => !_data.IsBankMessage;

        public string Text => _data.Text;

        /// <summary>
        /// Время сегодняшнего сообщения, у более старых - и дата
        /// </summary>
        public string DateCaption => _data.CreatedAt.ToString(_data.CreatedAt.Date == DateTime.Today ? "HH:mm" : "dd.MM.yyyy HH:mm");

        /// <summary>
        /// Значок доставки сообщения клиента
        /// </summary>
        public string StatusIcon
        {
            get
            {
                // Statuses other than InProgress, Read and Failed, including any value added
                // later, fall to succes_small.png.
                switch (_data.Status)
                {
                    case MessageStatus.InProgress:
                        return "wait_small.png";
                    case MessageStatus.Read:
                        return "succes_black.png";
                    case MessageStatus.Failed:
                        return "error_small.png";
                    default:
                        return "succes_small.png";
                }
            }
        }
    }
}
