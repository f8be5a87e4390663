/*
 * Runs the bank chat over a SignalR hub and keeps the bound Messages list in step with it. The
 * constructor builds the connection to the "chat" link with the session's cookie container and
 * registers the two push handlers, but it does not start the connection. Connect must be called to
 * start it, and it then loads the history. Disconnect stops it. Pushes from the hub are moved onto
 * the main thread before they change Messages. SendMessage adds a local entry first and then
 * invokes the hub. Refresh rebuilds the list from the service's chat history. Failures are shown
 * to the page through DisplayAlert and are not rethrown.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.Helpers;
using ObvaTo.NorsaTec.Views;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class ChatViewModel : BaseViewModel
    {
        /// <summary>
        /// Used here only to show alerts.
        /// </summary>
        ChatView _page;
        Microsoft.AspNetCore.SignalR.Client.HubConnection _connection;
        /// <summary>
        /// Bound list of chat entries. Received and sent messages are appended at the end, and
        /// Refresh rebuilds it in oldest-first order.
        /// </summary>
        public ObservableCollection<ELChatViewModel> Messages { get; set; }
        string _messageText;
        /// <summary>
        /// Draft text from the input box. SendMessage reads it and clears it before the hub call.
        /// </summary>
        public string MessageText
        {
            get
            {
                return _messageText;
            }
            set
            {
                if(_messageText != value)
                {
                    _messageText = value;
                    OnPropertyChanged(nameof(MessageText));
                }
            }
        }
        /// <summary>
        /// Busy flag for the view. IsEditable is its inverse.
        /// </summary>
        bool _isViIndicator;
        bool _isRefreshing;
        bool _isConnected;
        public System.Windows.Input.ICommand RefreshCommand { get; protected set; }
        /// <summary>
        /// Only prepares the connection. Nothing is sent or received until Connect calls
        /// StartAsync.
        /// </summary>
        public ChatViewModel(ChatView page)
        {
            _page = page;
            Messages = new ObservableCollection<ELChatViewModel>();
            MessageText = String.Empty;
            IsViIndicator = false;
            IsConnected = false;

            _connection = new HubConnectionBuilder()
                .WithUrl(BankClientService.PrepareHttpLink("chat"), options =>
                 {
                     // Supplies the handler for the hub's HTTP requests. It bypasses any proxy and
                     // shares the very CookieContainer object of the session's client handler, so
                     // cookies the session already holds also go to the hub.
                     options.HttpMessageHandlerFactory = (factory) =>
                     {
                         return new HttpClientHandler
                         {
                             UseProxy = false,
                             UseCookies = true,
                             CookieContainer = BankClientService.Session._httpClientHandler.CookieContainer
                         };
                     };
                 })
                .WithAutomaticReconnect() 
                .Build();
            // Raised once the automatic reconnect gives up or the connection stops; IsConnected is
            // reset first so Connect does not return early, then a lost connection (not one closed
            // by Disconnect) is retried after 5 seconds.
            _connection.Closed += async (error) =>
            {
                IsConnected = false;
                if (error == null)
                    return;
                await Task.Delay(5000);
                // Connect returns at once if IsConnected is already true. It reports its own
                // failure through an alert, so this handler needs no catch.
                await Connect();
            };
            // Hub callbacks arrive off the UI thread. BeginInvokeOnMainThread keeps every change
            // to the bound ObservableCollection on the main thread.
            _connection.On<ChatData>("ReceiveMessage", message =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    ReceiveMessage(message);
                });
            });
            _connection.On<ChatData>("ReceiveStatus", message =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    ReceiveStatus(message);
                });
            });
        }
        /// <summary>
        /// Input is locked while the busy indicator shows. The IsViIndicator setter raises the
        /// change for both properties.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return !_isViIndicator;
            }
        }
        public bool IsViIndicator
        {
            get
            {
                return _isViIndicator;
            }
            set
            {
                if(_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                if(_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }
        /// <summary>
        /// Derived from Messages.Count and not raised by the collection itself. ReceiveStatus,
        /// ReceiveMessage, GetMessageHistory, Refresh and SendMessage each raise it after changing
        /// Messages.
        /// </summary>
        public bool IsViHasMessages
        {
            get
            {
                return Messages.Count > 0;
            }
        }
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                if(_isConnected != value)
                {
                    _isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                }
            }
        }
        /// <summary>
        /// Matches the pushed status to an entry by Id. For example, a message sent with Id G is
        /// already in the list through SendMessage, so only its Status changes. If no entry has
        /// that Id, the pushed data is appended as a new entry.
        /// </summary>
        public void ReceiveStatus(ChatData message)
        {
            try
            {
                var mes = Messages.Where(m => m.Id == message.Id).FirstOrDefault();
                // When nothing matches, FirstOrDefault gives null and IndexOf returns -1, which
                // selects the append branch.
                int index = Messages.IndexOf(mes);
                if (index >= 0)
                    Messages[index].Status = message.Status;
                else
                    Messages.Add(new ELChatViewModel(message));
                OnPropertyChanged(nameof(IsViHasMessages));
            }
            catch (Exception ex)
            {
                _page.DisplayAlert("Чат", "Ошибка получения статуса сообщения: " + ex.Message, "Ок");
            }
        }
        public void ReceiveMessage(ChatData message)
        {
            try
            {
                Messages.Add(new ELChatViewModel(message));
                OnPropertyChanged(nameof(IsViHasMessages));
            }
            catch (Exception ex)
            {
                _page.DisplayAlert("Чат", "Ошибка получения сообщения: " + ex.Message, "Ок");
            }
        }
        /// <summary>
        /// This is async void, so Connect does not wait for it. A null or empty result keeps the
        /// current list instead of clearing it, and each item is wrapped in a new ChatData before
        /// it is added.
        /// </summary>
        public async void GetMessageHistory()
        {
            try
            {
                var mes = await BankClientService.GetMessageHistory();
                if (mes == null || mes.Count == 0)
                    return;
                Messages.Clear();
                mes.ForEach(m =>
                {
                    Messages.Add(new ELChatViewModel(new ChatData(m)));
                });
                OnPropertyChanged(nameof(IsViHasMessages));
            }
            catch (Exception ex)
            {
                await _page.DisplayAlert("Чат", "Ошибка получения истории сообщений: " + ex.Message, "Ок");
            }
        }
        /// <summary>
        /// Does nothing while connected. The busy indicator covers only StartAsync, and on failure
        /// it is cleared before the alert.
        /// </summary>
        public async Task Connect()
        {
            if (IsConnected)
                return;
            try
            {
                IsViIndicator = true;
                await _connection.StartAsync();
                // Not awaited. The history arrives later and reports its own errors, and
                // IsConnected becomes true before the history is loaded.
                GetMessageHistory();
                IsConnected = true;
                IsViIndicator = false;
            }
            catch (Exception ex)
            {
                IsViIndicator = false;
                await _page.DisplayAlert("Чат", "Ошибка подключения: " + ex.Message, "Ок");
            }
        }
        /// <summary>
        /// Does nothing when not connected. IsConnected is reset here and also by the Closed
        /// handler.
        /// </summary>
        public async Task Disconnect()
        {
            if (!IsConnected)
                return;
            await _connection.StopAsync();
            IsConnected = false;
        }
        /// <summary>
        /// Does nothing without internet or auth. Otherwise it clears the list and reloads the full
        /// history. Sorting newest first and then inserting each item at index 0 reverses the
        /// order. For example, client 10:00, client 10:05 and bank 10:05 sort to bank 10:05, client
        /// 10:05, client 10:00, and the list ends up as client 10:00, client 10:05, bank 10:05. At
        /// equal times the client message comes before the bank's.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                if(!BankClientService.HasInternetConnection)
                {
                    return;
                }
                if(!BankClientService.Session.HasAuth)
                {
                    return;
                }
                IsViIndicator = true;
                Messages.Clear();
                var mlist = await BankClientService.GetChatHistory();
                foreach (var mes in mlist
                    .OrderByDescending(x => x.CreatedAt)
                    .ThenByDescending(x => x.IsBankMessage)
                    .ToList())
                    Messages.Insert(0, new ELChatViewModel(mes));
                OnPropertyChanged(nameof(IsViHasMessages));
            }
            catch (Exception ex)
            {
                // No alert is shown once the session has lost its auth.
                if(BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
            // Placed after the try/catch, so it also runs after a failure. The early returns above
            // leave before the indicator is ever set.
            IsViIndicator = false;
        }
        /// <summary>
        /// Silently does nothing without internet, without auth, or when the draft is blank. In
        /// those cases the draft text is kept.
        /// </summary>
        public async Task SendMessage()
        {
            ELChatViewModel sent = null;
            try
            {
                if (!BankClientService.HasInternetConnection)
                {
                    return;
                }
                if (!BankClientService.Session.HasAuth)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(MessageText))
                    return;
                // The client-made Guid is the Id that ReceiveStatus later matches. The entry
                // starts InProgress until the hub reports a status.
                var message = new ChatData()
                {
                    CreatedAt = DateTime.Now,
                    Id = Guid.NewGuid(),
                    IsBankMessage=false,
                    Status = MessageStatus.InProgress,
                    Text = MessageText
                };
                // Added before the hub call, so the hub's status for this Id (ReceiveStatus) marks
                // this entry instead of adding the message a second time.
                Messages.Add(sent = new ELChatViewModel(message));
                OnPropertyChanged(nameof(IsViHasMessages));
                // The box is cleared before the hub call. On failure the text is not restored, and
                // the entry is marked Failed instead.
                MessageText = String.Empty;
                await _connection.InvokeAsync("SendMessage", message);
            }
            catch (Exception ex)
            {
                // sent stays null if the failure came before the entry was added. In that case no
                // entry is marked.
                if (sent != null)
                    sent.Status = MessageStatus.Failed;
                if (BankClientService.Session.HasAuth)
                    await _page?.DisplayAlert(null, ex.GetBaseException().Message, "OK");
            }
        }
        /// <summary>
        /// Drops every entry but leaves the hub connection as it is.
        /// </summary>
        public void OnLogout()
        {
            Messages.Clear();
        }
    }
}
