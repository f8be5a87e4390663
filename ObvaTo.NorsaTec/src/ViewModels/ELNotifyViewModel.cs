using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Db;
using System;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Уведомление: предложение банка с сервера или принятое push-оповещение
    /// </summary>
    public class ELNotifyViewModel : BaseViewModel
    {
        public ELNotifyViewModel(NotifyData data)
        {
            Data = data;
            Time = data.Time;
            Subject = data.Subject;
            Text = string.IsNullOrWhiteSpace(data.ShortText) ? data.Text : data.ShortText;
        }

        public ELNotifyViewModel(PushData push)
        {
            Time = push.Time;
            Subject = push.Subject;
            Text = push.Message;
        }

        /// <summary>
        /// Уведомление с сервера; у push-оповещения нет
        /// </summary>
        public NotifyData Data { get; }

        public DateTime Time { get; }

        public string Subject { get; }

        public bool IsViSubject => !string.IsNullOrWhiteSpace(Subject);

        public string Text { get; }

        /// <summary>
        /// Непрочитанное (State не 2) выделяется жирным
        /// </summary>
        public FontAttributes SubjectAttr => Data != null && Data.State != 2 ? FontAttributes.Bold : FontAttributes.None;

        /// <summary>
        /// Отметить прочитанным
        /// </summary>
        public void SetRead()
        {
            Data.State = 2;
            OnPropertyChanged(nameof(SubjectAttr));
        }
    }
}
