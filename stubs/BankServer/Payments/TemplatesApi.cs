// Replacement of the bank's server (stubs/BankServer): templates of operations. A template is made
// from an executed operation (a periodic one is confirmed by a code), edited with the code of the
// operation prepared from it, and deleted.
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

internal sealed class TemplatesApi : IApiModule
{
    public void Map(WebApplication app, BankState state)
    {
        app.Post(state, "api/templates/list", true, c =>
        {
            var list = Own(c).Where(t => !t.Pending).OrderBy(t => t.Name).Skip(c.Int("Skip")).Take(c.Int("Take"));
            return new JObject { ["Items"] = new JArray(list.Select(t => Json(c.State, t))) };
        });

        app.Post(state, "api/templates/get", true, c =>
        {
            var template = Find(c, c.Int("TemplateId"));
            var item = c.State.FindRespondent(template.CatalogId);
            var system = new JObject
            {
                ["templateId"] = template.Id,
                ["templateName"] = template.Name,
                ["Caption"] = item?.Caption,
                ["Picture"] = item?.Picture,
                ["BigImage"] = item?.BigImage,
                ["Confirm"] = false,
            };
            var details = CatalogOperation.Details(c.State, c.Person, item, new Operation { Properties = template.Properties });
            return Api.Envelope(template.CatalogId, 0, 0, system, JObject.FromObject(template.Properties), null, new JObject { ["VerificationData"] = details });
        });

        app.Post(state, "api/templates/save", true, c =>
        {
            var data = (JObject)c.Body["Template"] ?? new JObject();
            var code = c.Str("VerificationCode");
            if (!string.IsNullOrWhiteSpace(code))
            {
                var pending = Own(c).FirstOrDefault(t => t.Id == data.Value<int>("Id") && t.Pending) ?? throw new BankError("Шаблон не найден.");
                var confirmation = c.State.Operations.Find(o => o.Id == pending.Id && o.Confirmation != null) ?? throw new BankError("Операция не найдена.");
                c.State.Verify(confirmation.Confirmation, code, c.Person);
                confirmation.Confirmation = null;
                confirmation.RequestState = OperationsApi.Executed;
                pending.Pending = false;
                return Answer(pending.Id, false);
            }

            var operation = c.State.Operations.Find(o => o.Id == c.Int("OperationId") && o.PersonId == c.Person.Id && o.RequestState == OperationsApi.Executed && c.State.FindRespondent(o.Name) != null)
                ?? throw new BankError("Шаблон можно создать только по исполненной операции каталога.");
            var template = new Template { Id = c.State.NextId(), PersonId = c.Person.Id, CatalogId = operation.Name, Properties = new(operation.Properties) };
            Fill(template, data);
            template.Pending = template.Period > 0;
            c.State.Templates.Add(template);
            if (template.Pending)
            {
                c.State.Operations.Add(new Operation
                {
                    Id = template.Id,
                    PersonId = c.Person.Id,
                    Name = "SaveTemplate",
                    Date = DateTime.Now,
                    RequestState = OperationsApi.Prepared,
                    Confirmation = c.State.SendCode(c.Person.MobileTel, $"подтверждения регулярного платежа «{template.Name}»"),
                });
            }
            return Answer(template.Id, template.Pending);
        });

        app.Post(state, "api/templates/edit", true, c =>
        {
            var data = (JObject)c.Body["Template"] ?? new JObject();
            var template = Find(c, data.Value<int>("Id"));
            var request = OperationRequest.From((JObject)c.Body["Operation"] ?? new JObject());
            var draft = new Template { Properties = request.Properties.Count > 0 ? request.Properties : new(template.Properties) };
            Fill(draft, data);

            // The edit is confirmed by the code of the operation the app has just prepared from the template.
            var prepared = c.State.Operations.LastOrDefault(o => o.PersonId == c.Person.Id && o.Confirmation != null && o.RequestState == OperationsApi.Prepared
                && c.State.FindRespondent(o.Name)?.Id.ToString() == template.CatalogId);
            if (prepared != null && string.IsNullOrWhiteSpace(request.VerificationCode))
                return Answer(prepared.Id, true);
            if (prepared != null)
            {
                c.State.Verify(prepared.Confirmation, request.VerificationCode, c.Person);
                prepared.Confirmation = null;
            }
            template.Name = draft.Name;
            template.Period = draft.Period;
            template.DayNumber = draft.DayNumber;
            template.Nextdate = draft.Nextdate;
            template.Properties = draft.Properties;
            return Answer(template.Id, false);
        });

        app.Post(state, "api/templates/delete", true, c =>
        {
            c.State.Templates.Remove(Find(c, c.Int("TemplateId")));
            return null;
        });
    }

    private static IEnumerable<Template> Own(Call c) => c.State.Templates.Where(t => t.PersonId == c.Person.Id);

    private static Template Find(Call c, int id) => Own(c).FirstOrDefault(t => t.Id == id && !t.Pending) ?? throw new BankError("Шаблон не найден.");

    private static void Fill(Template template, JObject data)
    {
        template.Name = data.Value<string>("Name")?.Trim();
        if (string.IsNullOrWhiteSpace(template.Name))
            throw new BankError("Не указано наименование шаблона.");
        template.Period = data.Value<int?>("Period") ?? 0;
        if (template.Period is < 0 or > 3)
            throw new BankError("Неизвестная периодичность платежа.");
        template.DayNumber = data.Value<int?>("DayNumber") ?? 0;
        template.Nextdate = template.Period > 0 ? data.Value<DateTime?>("Nextdate") ?? DateTime.Today.AddDays(1) : null;
    }

    private static JObject Answer(int id, bool confirm) => Api.Envelope("Template", id, confirm ? OperationsApi.Prepared : OperationsApi.Executed, new JObject { ["Confirm"] = confirm }, null);

    /// <summary>
    /// Шаблон в том виде, что читает TemplateData
    /// </summary>
    private static JObject Json(BankState state, Template template)
    {
        var item = state.FindRespondent(template.CatalogId);
        CatalogForms.TryMoney(template.Properties.GetValueOrDefault("sum"), out var sum);
        return new JObject
        {
            ["Id"] = template.Id,
            ["Caption"] = item?.Caption,
            ["Name"] = template.Name,
            ["Picture"] = item?.Picture,
            ["BigImage"] = item?.BigImage,
            ["Sum"] = sum,
            ["CurrencyCharCode"] = "RUR",
            ["IsActive"] = template.IsActive,
            ["Period"] = template.Period,
            ["DayNumber"] = template.DayNumber,
            ["Nextdate"] = template.Nextdate,
            ["CatalogId"] = template.CatalogId,
        };
    }
}
