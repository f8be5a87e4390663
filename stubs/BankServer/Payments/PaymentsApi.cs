// Replacement of the bank's server (stubs/BankServer): the catalog of operations and their forms,
// the history of operations, templates, notices and chat history; loads seed-payments.json.
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

internal sealed class PaymentsApi : IApiModule
{
    public void AddServices(IServiceCollection services) => ChatHub.AddServices(services);

    public void Map(WebApplication app, BankState state)
    {
        state.LoadPayments(Path.Combine(Path.GetDirectoryName(typeof(PaymentsApi).Assembly.Location), "seed-payments.json"));
        ChatHub.Map(app, state);

        app.Post(state, "api/catalog/get", true, c =>
        {
            var id = c.Int("CatalogId");
            if (id == 0)
                return Root(c.State, c.State.Catalog.Where(k => k.ParentId == 0));
            var item = c.State.FindCatalog(id) ?? throw new BankError("Раздел каталога не найден.");
            return item.ToJson(c.State, true);
        });

        app.Post(state, "api/catalog/find", true, c =>
        {
            var text = c.Str("Text")?.Trim() ?? string.Empty;
            bool Has(string s) => s?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;
            return Root(c.State, c.State.Catalog.Where(k => k.Type == CatalogItem.Operation && text.Length > 0 && (Has(k.Caption) || Has(k.Description))));
        });

        app.Post(state, "api/catalog/declaration", true, c =>
        {
            var item = c.State.FindCatalog(c.Int("CatalogId"));
            if (item?.Form == null)
                throw new BankError("Операция недоступна.");
            return new JObject { ["IsActive"] = true, ["Value"] = CatalogForms.Declaration(c.State, item) };
        });

        app.Post(state, "api/catalog/respondent", true, c =>
            (c.State.FindRespondent(c.Str("CatalogId")) ?? throw new BankError("Операция не найдена.")).ToJson(c.State, false));

        app.Post(state, "api/operations/list", true, c =>
        {
            var (begin, end) = (c.Date("DateFrom").Date, c.Date("DateTo").Date.AddDays(1));
            var list = History(c).Where(o => o.Date >= begin && o.Date < end).OrderByDescending(o => o.Date).Skip(c.Int("Skip")).Take(c.Int("Take"));
            return new JObject { ["Items"] = new JArray(list.Select(o => OperationJson(c.State, o))) };
        });

        app.Post(state, "api/operations/get", true, c =>
        {
            var (id, reference) = (c.Int("OperationId"), c.Str("ReferenceId"));
            var operation = History(c).FirstOrDefault(o => (id > 0 && o.Id == id) || (id == 0 && !string.IsNullOrEmpty(reference) && o.ReferenceId == reference));
            return operation == null ? new JObject() : OperationEnvelope(c, operation);
        });

        app.Post(state, "api/operations/repeat", true, c =>
            OperationEnvelope(c, History(c).FirstOrDefault(o => o.Id == c.Int("OperationId")) ?? throw new BankError("Операция не найдена.")));

        app.Post(state, "api/notifies/list", true, c =>
            new JObject { ["Items"] = new JArray(c.State.Notifies.Where(n => n.PersonId == c.Person.Id).OrderByDescending(n => n.DateTime).Select(JObject.FromObject)) });

        app.Post(state, "api/notifies/read", true, c =>
        {
            Notice(c).State = 2;
            return null;
        });

        app.Post(state, "api/notifies/delete", true, c =>
        {
            c.State.Notifies.Remove(Notice(c));
            return null;
        });

        app.Post(state, "api/chat/history", true, c =>
            new JObject { ["Items"] = new JArray(c.State.Chat.Where(m => m.PersonId == c.Person.Id).OrderBy(m => m.CreatedAt).Select(JObject.FromObject)) });

        app.Post(state, "api/chat/messages", true, c =>
        {
            var messages = c.State.Chat.Where(m => m.PersonId == c.Person.Id).OrderBy(m => m.CreatedAt).ToList();
            var items = new JArray(messages.Select(JObject.FromObject));
            messages.Where(m => m.IsBankMessage).ToList().ForEach(m => m.Status = 3);
            return new JObject { ["Items"] = items };
        });
    }

    private static JObject Root(BankState state, IEnumerable<CatalogItem> children) => new()
    {
        ["Id"] = 0,
        ["Type"] = CatalogItem.Folder,
        ["Active"] = true,
        ["Caption"] = "Платежи и переводы",
        ["Childrens"] = new JArray(children.Select(k => k.ToJson(state, true))),
    };

    /// <summary>Операции клиента, видимые в истории: с описанием</summary>
    private static IEnumerable<Operation> History(Call c) =>
        c.State.Operations.Where(o => o.PersonId == c.Person.Id && o.Description != null);

    /// <summary>Операция для OperationData истории и ответа исполнения: с признаком, что её можно повторить</summary>
    internal static JObject OperationJson(BankState state, Operation operation)
    {
        var json = operation.ToJson();
        json["IsRespondentActive"] = state.FindRespondent(operation.Name) != null;
        return json;
    }

    /// <summary>
    /// Операция с деталями и значениями формы (для просмотра, повтора и шаблона)
    /// </summary>
    private static JObject OperationEnvelope(Call c, Operation operation)
    {
        var item = c.State.FindRespondent(operation.Name);
        var system = new JObject { ["Caption"] = item?.Caption ?? operation.RequestName, ["Picture"] = operation.Picture, ["BigImage"] = operation.BigImage };
        // The statement's operation page reads from the values whether the operation can be repeated.
        var values = JObject.FromObject(operation.Properties);
        values["IsRespondentActive"] = (item != null).ToString();
        values["IsRespondentDirect"] = operation.IsRespondentDirect.ToString();
        var answer = Api.Envelope(operation.Name, operation.Id, operation.RequestState, system, values, null,
            new JObject { ["VerificationData"] = CatalogOperation.Details(c.State, c.Person, item, operation) });
        ((JObject)answer["Data"]["InnerData"]["Data"])["OperationData"] = Api.Node(OperationJson(c.State, operation));
        return answer;
    }

    private static Notice Notice(Call c) =>
        c.State.Notifies.Find(n => n.Id == c.Int("Id") && n.PersonId == c.Person.Id) ?? throw new BankError("Уведомление не найдено.");
}
