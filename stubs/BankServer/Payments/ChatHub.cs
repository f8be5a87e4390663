// Replacement of the bank's server (stubs/BankServer): the chat's SignalR hub at /chat. The client
// signed in by the .ASPXAUTH cookie sends SendMessage(message); the hub confirms its delivery
// (ReceiveStatus), the bank answers (ReceiveMessage) and the message it answers is read (ReceiveStatus).
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;

namespace Stubs.Bank;

/// <summary>Сообщение чата в виде ChatData приложения</summary>
public sealed class ChatMessageDto
{
    public Guid Id { get; set; }
    public int Status { get; set; }
    public bool IsBankMessage { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Text { get; set; }

    public static ChatMessageDto From(ChatMessage m) => new() { Id = m.Id, Status = m.Status, IsBankMessage = m.IsBankMessage, CreatedAt = m.CreatedAt, Text = m.Text };
}

public sealed class ChatHub : Hub
{
    public const string Answer = "Спасибо за обращение! Оператор ответит вам в ближайшее время.";

    private sealed class StateHolder
    {
        public BankState State;
    }

    private readonly BankState _state;

    public ChatHub(IServiceProvider services)
    {
        _state = ((StateHolder)services.GetService(typeof(StateHolder))).State;
    }

    public static void AddServices(IServiceCollection services)
    {
        services.AddSingleton(new StateHolder());
        services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNameCaseInsensitive = true);
    }

    public static void Map(WebApplication app, BankState state)
    {
        app.Services.GetRequiredService<StateHolder>().State = state;
        // The app hands its session cookies to the hub through an HTTP handler, which WebSockets don't
        // use, so the hub offers the HTTP transports only.
        app.MapHub<ChatHub>("/chat", o => o.Transports = HttpTransportType.ServerSentEvents | HttpTransportType.LongPolling);
    }

    public override Task OnConnectedAsync()
    {
        if (Person() == null)
            throw new HubException("Сессия завершена. Выполните вход заново.");
        return base.OnConnectedAsync();
    }

    public async Task SendMessage(ChatMessageDto message)
    {
        ChatMessage received, answer;
        ChatMessageDto delivered;
        lock (_state)
        {
            var person = Person() ?? throw new HubException("Сессия завершена. Выполните вход заново.");
            received = new ChatMessage { Id = message.Id == Guid.Empty ? Guid.NewGuid() : message.Id, PersonId = person.Id, CreatedAt = DateTime.Now, Text = message.Text?.Trim(), Status = 2 };
            delivered = ChatMessageDto.From(received);
            received.Status = 3;
            answer = new ChatMessage { PersonId = person.Id, CreatedAt = DateTime.Now, IsBankMessage = true, Text = Answer, Status = 3 };
            _state.Chat.Add(received);
            _state.Chat.Add(answer);
        }
        await Clients.Caller.SendAsync("ReceiveStatus", delivered);
        await Clients.Caller.SendAsync("ReceiveMessage", ChatMessageDto.From(answer));
        await Clients.Caller.SendAsync("ReceiveStatus", ChatMessageDto.From(received));
    }

    private Person Person()
    {
        lock (_state)
        {
            var token = Context.GetHttpContext()?.Request.Cookies[Api.AuthCookie];
            return token != null && _state.Sessions.TryGetValue(token, out var session) ? session.Person : null;
        }
    }
}
