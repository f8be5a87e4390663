// Replacement of the bank's server (stubs/BankServer): the operations the app sends by respondent
// code to api/operation/{prepare|assign|execute}, their confirmation by SMS code, and the dispatcher.
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

/// <summary>
/// Обработчик операции с кодом получателя; каждый неабстрактный наследник в сборке подключается
/// сам. Код по умолчанию — имя класса (как в ApiState.OperationCodes).
/// </summary>
public abstract class OperationHandler
{
    public virtual bool Handles(string name) => name == GetType().Name;

    public virtual bool RequiresAuth => true;

    /// <summary>Нужен ли код из SMS перед исполнением</summary>
    public virtual bool NeedConfirm(OperationContext c) => false;

    /// <summary>Цифр в коде из SMS (коды СБП — шесть)</summary>
    public virtual int CodeDigits => 4;

    /// <summary>Проверка реквизитов до исполнения; отказ — BankError</summary>
    public virtual void Prepare(OperationContext c)
    {
    }

    /// <summary>Уточнение реквизитов формы (AssignProperty)</summary>
    public virtual void Assign(OperationContext c) => throw new BankError("Операция не поддерживает уточнение реквизитов.");

    public abstract void Execute(OperationContext c);
}

/// <summary>
/// Операция в работе: её реквизиты и то, что уйдёт в ответ
/// </summary>
public sealed class OperationContext
{
    public BankState State { get; init; }
    public Call Call { get; init; }
    public Operation Operation { get; init; }
    /// <summary>Клиент: из сессии, а у операций без входа — найденный обработчиком</summary>
    public Person Person { get; set; }
    /// <summary>Data.Properties ответа</summary>
    public JObject Result { get; } = new();
    /// <summary>SystemInfo.Data.Properties ответа</summary>
    public JObject SystemProperties { get; } = new();
    /// <summary>Data.InnerData.Data ответа (строки "0", "1"… и именованные узлы)</summary>
    public JObject Rows { get; set; }
    /// <summary>SystemInfo.Data.InnerData.Data ответа (errors, VerificationData, listValues…)</summary>
    public JObject SystemChildren { get; set; }

    public string this[string key] => Operation.Properties.TryGetValue(key, out var value) ? value : null;
}

internal sealed class OperationsApi : IApiModule
{
    public const int Preparing = 4, Prepared = 5, Executed = 2;

    private static readonly List<OperationHandler> Handlers = typeof(OperationHandler).Assembly.GetTypes()
        .Where(t => t.IsSubclassOf(typeof(OperationHandler)) && !t.IsAbstract)
        .Select(t => (OperationHandler)Activator.CreateInstance(t))
        .ToList();

    public void Map(WebApplication app, BankState state)
    {
        foreach (var step in new[] { "prepare", "assign", "execute" })
            app.Post(state, "api/operation/" + step, false, c => Run(c, step));

        app.Post(state, "api/operation/code", false, c =>
        {
            var person = c.TryAuthorize();
            var operation = c.State.Operations.Find(o => o.Id == c.Int("OperationId") && o.Confirmation != null && (person == null || o.PersonId == person.Id))
                ?? throw new BankError("Операция не найдена.");
            operation.Confirmation = c.State.SendCode(operation.Confirmation.Phone, "подтверждения операции");
            return null;
        });
    }

    /// <summary>
    /// prepare: a new operation is checked and, when it needs a code, the code is sent; assign:
    /// a form field is worked out; execute: the code is checked and the operation is done. An
    /// execute without an operation id prepares first and, with no code needed, goes on at once.
    /// </summary>
    private static JObject Run(Call call, string step)
    {
        var name = call.Str("Name");
        var handler = Handlers.Find(h => h.Handles(name)) ?? throw new BankError($"Операция «{name}» не поддерживается.");
        var person = handler.RequiresAuth ? call.Authorize() : call.TryAuthorize();
        var operationId = call.Body.SelectToken("SystemInfo.OperationId")?.Value<int>() ?? 0;

        var operation = operationId == 0
            ? new Operation { Id = call.State.Operations.Select(o => o.Id).DefaultIfEmpty(0).Max() + 1, Name = name, Date = DateTime.Now, RequestState = Preparing, ReferenceId = Guid.NewGuid().ToString("N") }
            : call.State.Operations.Find(o => o.Id == operationId && o.Name == name && o.RequestState != Executed && (person == null || o.PersonId == person.Id))
                ?? throw new BankError("Операция не найдена.");
        if (call.Body.SelectToken("Data.Properties") is JObject properties)
            foreach (var property in properties.Properties())
                operation.Properties[property.Name] = property.Value.Type == JTokenType.Null ? null : property.Value.ToString();

        var c = new OperationContext { State = call.State, Call = call, Operation = operation, Person = person ?? call.State.Persons.Find(p => p.Id == operation.PersonId) };
        if (operationId == 0 || step == "prepare")
        {
            handler.Prepare(c);
            operation.PersonId = c.Person?.Id ?? 0;
            operation.RequestState = Prepared;
            if (operationId == 0)
                call.State.Operations.Add(operation);
            if (handler.NeedConfirm(c))
                operation.Confirmation = call.State.SendCode(c.Person.MobileTel, "подтверждения операции", handler.CodeDigits);
            if (step == "prepare" || operation.Confirmation != null)
                return Answer(c, Prepared);
        }
        if (step == "assign")
        {
            handler.Assign(c);
            return Answer(c, Prepared);
        }

        if (operation.Confirmation != null)
        {
            call.State.Verify(operation.Confirmation, call.Body.SelectToken("SystemInfo.VerificationCode")?.ToString(), c.Person);
            operation.Confirmation = null;
        }
        handler.Execute(c);
        operation.RequestState = Executed;
        return Answer(c, Executed);
    }

    private static JObject Answer(OperationContext c, int state)
    {
        c.SystemProperties["Confirm"] = c.Operation.Confirmation != null;
        return Api.Envelope(c.Operation.Name, c.Operation.Id, state, c.SystemProperties, c.Result, c.Rows, c.SystemChildren);
    }
}
