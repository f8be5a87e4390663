// Replacement of the bank's server (stubs/BankServer): settings confirmed by an SMS code (push,
// SBP in/out, SBP default bank, SBP account), SBPay token registration, SBP banks allowed to pull
// money (Me2Me), C2B bindings of merchant subscriptions, and the server's commands to the app.
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

public partial class BankState
{
    /// <summary>Банки, которым клиент разрешил запрашивать средства (Me2Me pull), по клиенту</summary>
    public Dictionary<int, List<string>> AcceptedPullBanks = new();
    /// <summary>Счета, подключённые к СБПэй, по намерению (intent)</summary>
    public Dictionary<string, string> SbpayTokens = new();
}

internal static class OperationFlags
{
    public static bool On(this OperationContext c, string key) => c[key] == "1" || string.Equals(c[key], "true", StringComparison.OrdinalIgnoreCase);
}

/// <summary>deviceId, enabled</summary>
public sealed class SetPushNotification : OperationHandler
{
    public override bool NeedConfirm(OperationContext c) => true;

    public override void Prepare(OperationContext c)
    {
        if (string.IsNullOrWhiteSpace(c["deviceId"]))
            throw new BankError("Идентификатор устройства не задан.");
    }

    public override void Execute(OperationContext c)
    {
        if (!c.State.Devices.TryGetValue(c["deviceId"], out var device))
            c.State.Devices[c["deviceId"]] = device = new JObject();
        device["pushEnabled"] = c.On("enabled");
    }
}

/// <summary>sbpIn, sbpOut</summary>
public sealed class SetSbpEnable : OperationHandler
{
    public override bool NeedConfirm(OperationContext c) => true;

    public override void Execute(OperationContext c)
    {
        c.Person.EnableSbpIn = c.On("sbpIn");
        c.Person.EnableSbpOut = c.On("sbpOut");
    }
}

/// <summary>
/// phone: этот банк — банк по умолчанию для входящих СБП; sbpID первого ответа — номер операции
/// </summary>
public sealed class SetSbpDefaultBank : OperationHandler
{
    public override bool NeedConfirm(OperationContext c) => true;

    public override int CodeDigits => 6;

    public override void Prepare(OperationContext c)
    {
        if (!BankState.SamePhone(c["phone"], c.Person.MobileTel))
            throw new BankError("Банк по умолчанию устанавливается только для своего номера телефона.");
        c.Result["sbpID"] = c.Operation.Id.ToString();
    }

    public override void Execute(OperationContext c)
    {
        c.Person.EnableSbpIn = true;
        c.Result["sbpID"] = c.Operation.Id.ToString();
    }
}

/// <summary>contract, phone: счёт для входящих переводов СБП</summary>
public sealed class SetSbpContract : OperationHandler
{
    public override bool NeedConfirm(OperationContext c) => true;

    public override int CodeDigits => 6;

    public override void Prepare(OperationContext c) => c.State.FindContract(c.Person, c["contract"]);

    public override void Execute(OperationContext c)
    {
        c.Person.DefaultInAccount = c["contract"];
        c.Person.EnableSbpIn = true;
    }
}

/// <summary>intent, contract, accept</summary>
public sealed class SBPayTokenRegistration : OperationHandler
{
    public override void Prepare(OperationContext c)
    {
        if (string.IsNullOrWhiteSpace(c["intent"]))
            throw new BankError("Не указано намерение СБПэй.");
        if (c.On("accept"))
            c.State.FindContract(c.Person, c["contract"]);
    }

    public override void Execute(OperationContext c)
    {
        if (c.On("accept"))
            c.State.SbpayTokens[c["intent"]] = c["contract"];
        c.Result["redirectUrl"] = $"sbpay://tokenIntent/{c["intent"]}/{(c.On("accept") ? "success" : "decline")}";
    }
}

/// <summary>Банки СБП: BankId, BankName, Me2MeAcceptedBank</summary>
public sealed class GetSbpBanks : OperationHandler
{
    public override void Execute(OperationContext c)
    {
        var accepted = c.State.AcceptedPullBanks.GetValueOrDefault(c.Person.Id) ?? new List<string>();
        c.Rows = Api.Rows(c.State.SbpBanks.Select(b => Api.Node(new JObject
        {
            ["BankId"] = b.BankId,
            ["BankName"] = b.BankName,
            ["Me2MeAcceptedBank"] = accepted.Contains(b.BankId) ? "1" : "0",
        })));
    }
}

/// <summary>bankIds (через запятую) — весь набор, enableSbpIn</summary>
public sealed class SetAcceptedPullBanks : OperationHandler
{
    public override void Execute(OperationContext c)
    {
        var ids = (c["bankIds"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();
        if (ids.Any(id => !c.State.SbpBanks.Any(b => b.BankId == id)))
            throw new BankError("Банк не участвует в СБП.");
        c.State.AcceptedPullBanks[c.Person.Id] = ids;
        if (c.On("enableSbpIn"))
            c.Person.EnableSbpIn = true;
    }
}

public sealed class GetSbpC2BBindings : OperationHandler
{
    public override void Execute(OperationContext c)
    {
        c.Rows = Api.Rows(c.State.C2BBindings.Where(b => b.PersonId == c.Person.Id).Select(b => Api.Node(new JObject
        {
            ["Binding"] = b.Binding,
            ["Name"] = b.Name,
            ["MerchantName"] = b.MerchantName,
            ["MerchantInfo"] = b.MerchantInfo,
            ["Contract"] = b.Contract,
            ["MaxSum"] = b.MaxSum?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
        })));
    }
}

/// <summary>
/// action: set (согласие или отказ по запросу привязки sbpID), update, delete
/// </summary>
public sealed class SetSbpC2BBinding : OperationHandler
{
    public override void Execute(OperationContext c)
    {
        var state = c.State;
        switch (c["action"])
        {
            case "set":
                if (!state.PendingC2B.Remove(c["sbpID"] ?? string.Empty, out var merchant))
                    throw new BankError("Запрос привязки счёта не найден.");
                if (!c.On("accept"))
                    return;
                state.FindContract(c.Person, c["contract"]);
                state.C2BBindings.Add(new C2BBinding
                {
                    Binding = "B" + state.NextId(),
                    PersonId = c.Person.Id,
                    Name = string.IsNullOrWhiteSpace(c["name"]) ? merchant.MerchantName : c["name"],
                    MerchantName = merchant.MerchantName,
                    MerchantInfo = string.IsNullOrWhiteSpace(c["merchantInfo"]) ? merchant.SubscriptionComment : c["merchantInfo"],
                    Contract = c["contract"],
                    Payload = merchant.Payload,
                    MaxSum = CatalogForms.TryMoney(c["maxSum"], out var max) ? max : null,
                });
                c.Person.EnableSbpOut = true;
                if (c.On("enableSbpIn"))
                    c.Person.EnableSbpIn = true;
                break;
            case "update":
                var binding = Find(c);
                binding.Contract = state.FindContract(c.Person, c["contract"]).ReferenceId;
                if (!string.IsNullOrWhiteSpace(c["name"]))
                    binding.Name = c["name"];
                break;
            case "delete":
                state.C2BBindings.Remove(Find(c));
                break;
            default:
                throw new BankError("Неизвестное действие с привязкой счёта.");
        }
    }

    private static C2BBinding Find(OperationContext c) =>
        c.State.C2BBindings.Find(b => b.Binding == c["binding"] && b.PersonId == c.Person.Id) ?? throw new BankError("Привязка счёта не найдена.");
}

/// <summary>Команды сервера клиенту, на которые ещё нет ответа</summary>
public sealed class GetServerCommands : OperationHandler
{
    public override void Execute(OperationContext c)
    {
        // The poll itself is no operation of the client's.
        c.State.Operations.Remove(c.Operation);
        c.Rows = Api.Rows(c.State.ServerCommands.Where(s => s.PersonId == c.Person.Id && !s.Answered).Select(s => Api.Node(new JObject
        {
            ["Id"] = s.Id.ToString(),
            ["Caption"] = s.Caption,
            ["Message"] = s.Message,
            ["TypeCommand"] = s.TypeCommand,
            ["Responses"] = s.Responses,
        }, new JObject { ["CommandData"] = Api.Node(JObject.FromObject(s.CommandData)) })));
    }
}

/// <summary>
/// commandId, response. Принятый запрос Me2Me ("счёт|1/0") списывает сумму в пользу своего счёта в
/// другом банке, делает счёт счётом списаний по умолчанию и включает СБП.
/// </summary>
public sealed class SetServerCommandResponse : OperationHandler
{
    public override void Prepare(OperationContext c)
    {
        var command = Command(c);
        if (command.TypeCommand == ServerCommands.Me2MeAcceptDraft && c["response"] is { } response && response != "Cancel" && response.Length > 0)
        {
            var parts = response.Split('|');
            var contract = c.State.FindContract(c.Person, parts[0]);
            if (contract.Rest < decimal.Parse(command.CommandData["sum"], System.Globalization.CultureInfo.InvariantCulture))
                throw new BankError("Недостаточно средств на счёте списания.");
        }
    }

    public override void Execute(OperationContext c)
    {
        var command = Command(c);
        command.Answered = true;
        command.Response = c["response"] ?? string.Empty;
        if (command.TypeCommand != ServerCommands.Me2MeAcceptDraft || command.Response == "Cancel" || command.Response.Length == 0)
            return;

        var parts = command.Response.Split('|');
        var contract = c.State.FindContract(c.Person, parts[0]);
        var sum = decimal.Parse(command.CommandData["sum"], System.Globalization.CultureInfo.InvariantCulture);
        var operation = c.Operation;
        operation.Name = "Me2MeAcceptDraft";
        operation.Date = DateTime.Now;
        operation.Sum = -sum;
        operation.ContractAlias = CatalogForms.AliasOf(contract);
        operation.RequestName = "Перевод себе по запросу (СБП)";
        operation.Description = $"Перевод себе в {command.Caption} по запросу СБП";
        CatalogOperation.Move(c.State, operation, null, contract, null, sum, operation.Description);
        c.Person.DefaultOutAccount = contract.ReferenceId;
        c.Person.EnableSbpOut = true;
        if (parts.Length > 1 && parts[1] == "1")
            c.Person.EnableSbpIn = true;
    }

    private static ServerCommand Command(OperationContext c) =>
        c.State.ServerCommands.Find(s => s.Id.ToString() == c["commandId"] && s.PersonId == c.Person.Id && !s.Answered) ?? throw new BankError("Команда не найдена.");
}

/// <summary>
/// Команды сервера, которые поднимают тесты и сам сервер
/// </summary>
public static class ServerCommands
{
    public const string Me2MeAcceptDraft = "Me2MeAcceptDraft";

    /// <summary>
    /// Запрос другого банка на перевод клиенту его же денег (Me2Me pull): Message — "bankId|logo|sum|tariff"
    /// </summary>
    public static ServerCommand RaiseMe2MeAcceptDraft(this BankServer server, string login, string bankId, decimal sum)
    {
        lock (server.State)
        {
            var state = server.State;
            var person = state.FindPerson(login) ?? throw new ArgumentException("Нет клиента " + login);
            var bank = state.SbpBanks.Find(b => b.BankId == bankId) ?? throw new ArgumentException("Нет банка " + bankId);
            var amount = sum.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            var command = new ServerCommand
            {
                Id = state.NextId(),
                PersonId = person.Id,
                TypeCommand = Me2MeAcceptDraft,
                Caption = bank.BankName,
                Message = $"{bank.BankId}|{bank.Logo}|{amount}|0.00",
                Responses = "OK|Cancel",
                CommandData = { ["bankId"] = bank.BankId, ["sum"] = amount },
            };
            state.ServerCommands.Add(command);
            return command;
        }
    }

    /// <summary>
    /// Консоль работающего сервера: "me2me LOGIN BANKID SUM" поднимает запрос Me2Me pull и печатает ответ приложения, когда он придёт
    /// </summary>
    public static async Task ReadCommandsAsync(this BankServer server, TextReader input)
    {
        string line;
        while ((line = await input.ReadLineAsync()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words.Length != 4 || words[0] != "me2me" || !decimal.TryParse(words[3], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var sum))
            {
                Console.WriteLine("Команда: me2me LOGIN BANKID SUM");
                continue;
            }
            try
            {
                var command = server.RaiseMe2MeAcceptDraft(words[1], words[2], sum);
                Console.WriteLine($"Запрос Me2Me {command.Id} ждёт ответа клиента {words[1]}");
                _ = Task.Run(async () =>
                {
                    string response;
                    while ((response = server.ResponseOf(command.Id)) == null)
                        await Task.Delay(500);
                    Console.WriteLine($"Ответ на запрос Me2Me {command.Id}: {(response.Length == 0 ? "(пусто)" : response)}");
                });
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }

    /// <summary>Ответ приложения на команду (null — ответа ещё нет)</summary>
    public static string ResponseOf(this BankServer server, int commandId)
    {
        lock (server.State)
            return server.State.ServerCommands.Find(s => s.Id == commandId && s.Answered)?.Response;
    }
}
