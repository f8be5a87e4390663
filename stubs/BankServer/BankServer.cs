// Replacement of the bank's server (stubs/BankServer): starts the server on 127.0.0.1 with the state
// from seed.json; used by Program.cs and, in-process, by the tests.
using System.Net;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

public sealed class BankServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    /// <summary>Состояние сервера; тесты меняют его под lock(State)</summary>
    public BankState State { get; }

    /// <summary>Адрес сервера с "/" в конце, например http://127.0.0.1:5080/</summary>
    public string BaseUrl { get; private set; }

    private BankServer(WebApplication app, BankState state)
    {
        _app = app;
        State = state;
    }

    /// <summary>
    /// Запуск на 127.0.0.1:port (0 — свободный порт) с состоянием из seed.json рядом со сборкой
    /// </summary>
    public static async Task<BankServer> StartAsync(int port = 0, string seedPath = null)
    {
        var state = BankState.Load(seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(BankServer).Assembly.Location), "seed.json"));
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));

        var modules = typeof(BankServer).Assembly.GetTypes()
            .Where(t => typeof(IApiModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
            .Select(t => (IApiModule)Activator.CreateInstance(t))
            .ToList();
        foreach (var module in modules)
            module.AddServices(builder.Services);

        var app = builder.Build();
        // Like the bank's server, every client gets an ASP.NET session cookie on its first request.
        app.Use(async (http, next) =>
        {
            if (!http.Request.Cookies.ContainsKey(Api.SessionCookie))
                http.Response.Cookies.Append(Api.SessionCookie, Guid.NewGuid().ToString("N"), new CookieOptions { HttpOnly = true, Path = "/" });
            await next();
        });
        foreach (var module in modules)
            module.Map(app, state);

        await app.StartAsync();
        var server = new BankServer(app, state);
        var address = new Uri(app.Urls.First());
        server.BaseUrl = $"http://127.0.0.1:{address.Port}/";
        Console.WriteLine($"Bank server: {server.BaseUrl}");
        return server;
    }

    /// <summary>
    /// Программа: порт из --urls или из первого аргумента (число или адрес), иначе 5080; команды с консоли
    /// </summary>
    public static async Task RunAsync(string[] args)
    {
        var value = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? args.FirstOrDefault(a => !a.StartsWith("--"));
        var port = 5080;
        if (value != null && !int.TryParse(value, out port))
            port = new Uri(value.Split(';')[0].Replace("*", "127.0.0.1").Replace("+", "127.0.0.1")).Port;

        await using var server = await StartAsync(port);
        _ = Task.Run(() => server.ReadCommandsAsync(Console.In));
        await server._app.WaitForShutdownAsync();
    }

    /// <summary>Последний код подтверждения, отправленный в SMS</summary>
    public string LastCode
    {
        get
        {
            lock (State)
                return State.LastCode;
        }
    }

    /// <summary>Последний код подтверждения, отправленный на этот телефон</summary>
    public string GetCode(string phone)
    {
        lock (State)
            return State.SentSms.LastOrDefault(s => s.Code != null && BankState.SamePhone(s.Phone, phone))?.Code;
    }

    /// <summary>Завершение сессий клиента с этим логином (всех, если логин не указан)</summary>
    public void EndSessions(string login = null)
    {
        lock (State)
            State.EndSessions(login == null ? null : State.FindPerson(login));
    }

    public Task StopAsync() => _app.StopAsync();

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}

/// <summary>
/// Состояние API, журнал приложения и выданные файлы
/// </summary>
internal sealed class CommonApi : IApiModule
{
    public void Map(WebApplication app, BankState state)
    {
        app.MapGet("api/state", (HttpContext http) =>
        {
            lock (state)
                return Api.WriteAsync(http, state.ApiState);
        });

        app.Post(state, "api/log", false, c =>
        {
            Console.WriteLine($"App log{(c.Body.Value<bool>("IsError") ? " (error)" : string.Empty)}: {c.Str("Caption")}: {c.Str("Text")}");
            return null;
        });

        app.MapGet("files/{name}", (string name) =>
        {
            lock (state)
                return state.Files.TryGetValue(name, out var bytes) ? Results.File(bytes, "application/pdf", name) : Results.NotFound();
        });
    }
}
