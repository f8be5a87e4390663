// Replacement of the bank's server (stubs/BankServer): the forms of the catalog operations
// (respondent-schema XML, as DeclarationData reads it) and the request envelope the app sends.
using System.Globalization;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

/// <summary>
/// Запрос операции от приложения: {Name, SystemInfo: {OperationId, AssignProperty, VerificationCode}, Data: {Properties}}
/// </summary>
public sealed class OperationRequest
{
    public string Name, AssignProperty, VerificationCode;
    public int OperationId, TemplateId;
    public Dictionary<string, string> Properties = new();

    public static OperationRequest From(JObject body)
    {
        var request = new OperationRequest
        {
            Name = body.Value<string>("Name") ?? string.Empty,
            OperationId = body.SelectToken("SystemInfo.OperationId")?.Value<int?>() ?? 0,
            TemplateId = body.SelectToken("SystemInfo.TemplateId")?.Value<int?>() ?? 0,
            AssignProperty = body.SelectToken("SystemInfo.AssignProperty")?.Value<string>() ?? string.Empty,
            VerificationCode = body.SelectToken("SystemInfo.VerificationCode")?.Value<string>() ?? string.Empty,
        };
        if (body.SelectToken("Data.Properties") is JObject properties)
            foreach (var p in properties.Properties())
                request.Properties[p.Name] = p.Value.Type == JTokenType.Null ? string.Empty : p.Value.ToString();
        return request;
    }

    public string this[string key] => Properties.TryGetValue(key, out var value) ? value ?? string.Empty : string.Empty;
}

/// <summary>
/// Поле формы: имя, заголовок, тип, вид (0 правка, 1 чтение, 2 скрыто) и значения списка
/// </summary>
public record FormField(string Name, string Caption, string Type, int View, Dictionary<string, string> Values);

public static class CatalogForms
{
    private static readonly XNamespace R = "urn:respondent-schema";
    public static readonly CultureInfo Ru = new("ru-RU");

    /// <summary>
    /// Форма для приложения: списки банков СБП и видов вкладов заполняются из состояния
    /// </summary>
    public static string Declaration(BankState state, CatalogItem item)
    {
        var xml = XElement.Parse(item.Form);
        foreach (var property in xml.Elements(R + "property"))
        {
            var values = ListValues(state, (string)property.Attribute("listType"));
            foreach (var value in values)
                property.Add(new XElement(R + "value", new XAttribute("value", value.Key), new XAttribute("caption", value.Value)));
        }
        return xml.ToString(SaveOptions.DisableFormatting);
    }

    public static List<FormField> Fields(BankState state, CatalogItem item)
    {
        if (item?.Form == null)
            return new List<FormField>();
        return XElement.Parse(item.Form).Elements(R + "property").Select(p =>
        {
            var listType = (string)p.Attribute("listType");
            var values = p.Elements(R + "value").ToDictionary(v => (string)v.Attribute("value"), v => (string)v.Attribute("caption"));
            foreach (var value in ListValues(state, listType))
                values[value.Key] = value.Value;
            return new FormField((string)p.Attribute("name"), (string)p.Attribute("caption"), ((string)p.Attribute("type") ?? "String").ToLowerInvariant(),
                int.TryParse((string)p.Attribute("view"), out var view) ? view : 0, values);
        }).ToList();
    }

    private static Dictionary<string, string> ListValues(BankState state, string listType) => listType switch
    {
        "sbpBanks" => state.SbpBanks.ToDictionary(b => b.BankId, b => b.BankName),
        "deposits" => DepositKinds(state).ToDictionary(k => k.Value<string>("depositID"), k => $"{k["name"]}, {k["term"]} мес., {k["rate"]}%"),
        _ => new Dictionary<string, string>(),
    };

    /// <summary>Виды вкладов витрины продуктов (Properties узлов DepositKindData)</summary>
    public static IEnumerable<JObject> DepositKinds(BankState state) =>
        state.Products.SelectTokens("$..Properties").OfType<JObject>().Where(p => p["depositID"] != null && p["rate"] != null);

    /// <summary>
    /// Детали операции для подтверждения и истории: заголовок поля → значение, как его видит клиент
    /// </summary>
    public static JObject Details(BankState state, Person person, CatalogItem item, Dictionary<string, string> values)
    {
        var details = new JObject();
        foreach (var field in Fields(state, item).Where(f => f.View != 2))
        {
            values.TryGetValue(field.Name, out var value);
            if (string.IsNullOrWhiteSpace(value))
                continue;
            if (field.Type == "useraccount")
                value = AliasOf(state.ContractsOf(person).FirstOrDefault(c => c.ReferenceId == value)) ?? value;
            else if (field.Type == "decimal" && TryMoney(value, out var money))
                value = money.ToString("#,0.00", Ru) + " RUR";
            else if (field.Type == "datetime" && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                value = date.ToString("dd.MM.yyyy");
            else if (field.Type == "boolean")
                value = value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1" ? "Да" : "Нет";
            else if (field.Values.TryGetValue(value, out var caption))
                value = caption;
            details[field.Caption] = value;
        }
        return details;
    }

    public static string AliasOf(Contract contract) =>
        contract == null ? null : !string.IsNullOrWhiteSpace(contract.Alias) ? contract.Alias : contract.DisplayName ?? contract.MainAccount;

    public static bool TryMoney(string text, out decimal value) =>
        decimal.TryParse((text ?? string.Empty).Replace(',', '.').Replace(" ", string.Empty), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
}
