// Replacement of the bank's server (stubs/BankServer): how a request is read, authorized and
// answered. The app posts a JSON text and reads back JSON; a refusal is {"Error": text}.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

/// <summary>
/// A part of the server's API; every such class in this assembly is found and mapped at start
/// </summary>
public interface IApiModule
{
    void AddServices(IServiceCollection services)
    {
    }

    void Map(WebApplication app, BankState state);
}

/// <summary>
/// Один запрос: тело, сессия и клиент
/// </summary>
public sealed class Call
{
    public BankState State { get; }
    public HttpContext Http { get; }
    public JObject Body { get; }
    public Person Person { get; private set; }

    public Call(BankState state, HttpContext http, JObject body)
    {
        State = state;
        Http = http;
        Body = body;
    }

    public string Ip => Http.Connection.RemoteIpAddress?.ToString();

    public string Str(string key) => Body.Value<string>(key);

    public int Int(string key) => Body.Value<int?>(key) ?? 0;

    public DateTime Date(string key) => Body.Value<DateTime?>(key) ?? DateTime.Today;

    /// <summary>
    /// Клиент сессии по куки .ASPXAUTH; без живой сессии — отказ, снимающий куки
    /// </summary>
    public Person Authorize()
    {
        if (TryAuthorize() == null)
            throw new BankError("Сессия завершена. Выполните вход заново.", true);
        return Person;
    }

    public Person TryAuthorize()
    {
        var token = Http.Request.Cookies[Api.AuthCookie];
        if (token != null && State.Sessions.TryGetValue(token, out var session))
        {
            if (DateTime.Now - session.LastSeen > State.SessionLifetime)
                State.Sessions.Remove(token);
            else
            {
                session.LastSeen = DateTime.Now;
                Person = session.Person;
            }
        }
        return Person;
    }

    /// <summary>
    /// Новая сессия клиента: куки .ASPXAUTH (HttpOnly)
    /// </summary>
    public void SignIn(Person person)
    {
        var token = Guid.NewGuid().ToString("N");
        State.Sessions[token] = new Session { Person = person, LastSeen = DateTime.Now };
        Http.Response.Cookies.Append(Api.AuthCookie, token, new CookieOptions { HttpOnly = true, Path = "/" });
        Person = person;
    }
}

public static class Api
{
    public const string AuthCookie = ".ASPXAUTH";
    public const string SessionCookie = "ASP.NET_SessionId";

    /// <summary>
    /// POST path: the handler's answer as JSON; requests run one at a time over the state
    /// </summary>
    public static void Post(this WebApplication app, BankState state, string path, bool authorized, Func<Call, JToken> handler)
    {
        app.MapPost(path, async (HttpContext http) =>
        {
            var text = await new StreamReader(http.Request.Body, Encoding.UTF8).ReadToEndAsync();
            JToken answer;
            lock (state)
            {
                try
                {
                    var call = new Call(state, http, string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text));
                    if (authorized)
                        call.Authorize();
                    answer = handler(call) ?? new JObject();
                }
                catch (BankError e)
                {
                    if (e.EndSession)
                        http.Response.Cookies.Delete(AuthCookie, new CookieOptions { Path = "/" });
                    answer = new JObject { ["Error"] = e.Message };
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    answer = new JObject { ["Error"] = "Ошибка сервера: " + e.Message };
                }
            }
            await WriteAsync(http, answer);
        });
    }

    public static Task WriteAsync(HttpContext http, JToken answer)
    {
        http.Response.ContentType = "application/json; charset=utf-8";
        return http.Response.WriteAsync(answer.ToString(Formatting.None));
    }

    /// <summary>
    /// Узел ответа: {Properties, InnerData: {Data: children}}
    /// </summary>
    public static JObject Node(JObject properties, JObject children = null) => new()
    {
        ["Properties"] = properties ?? new JObject(),
        ["InnerData"] = new JObject { ["Data"] = children ?? new JObject() },
    };

    /// <summary>
    /// Список узлов под ключами "0", "1"…
    /// </summary>
    public static JObject Rows(IEnumerable<JObject> rows)
    {
        var result = new JObject();
        foreach (var row in rows)
            result[result.Count.ToString()] = row;
        return result;
    }

    /// <summary>
    /// Конверт операции: {Name, SystemInfo: {OperationId, State, Data: node}, Data: node}
    /// </summary>
    public static JObject Envelope(string name, int operationId, int state, JObject systemProperties, JObject properties, JObject rows = null, JObject systemChildren = null) => new()
    {
        ["Name"] = name,
        ["SystemInfo"] = new JObject
        {
            ["OperationId"] = operationId,
            ["State"] = state,
            ["Data"] = Node(systemProperties, systemChildren),
        },
        ["Data"] = Node(properties, rows),
    };
}
