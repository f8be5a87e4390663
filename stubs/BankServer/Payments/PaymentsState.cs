// Replacement of the bank's server (stubs/BankServer): the payments part of the state — catalog of
// operations with their forms, templates, notices, chat, SBP banks, C2B merchants and bindings,
// server commands — loaded from seed-payments.json beside the server.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

public partial class BankState
{
    public List<CatalogItem> Catalog = new();
    public List<Template> Templates = new();
    public List<Notice> Notifies = new();
    public List<ChatMessage> Chat = new();
    public List<SbpBank> SbpBanks = new();
    public List<Merchant> Merchants = new();
    public List<C2BBinding> C2BBindings = new();
    public List<ServerCommand> ServerCommands = new();
    /// <summary>Витрина продуктов (ProductData), отдаётся файлом ApiState.ProductsFile</summary>
    public JArray Products = new();
    /// <summary>Коды операций ApiData этой части сервера</summary>
    public JObject PaymentCodes = new();
    /// <summary>Платежи и подписки СБП, найденные по ссылке, по их sbpID</summary>
    [JsonIgnore] public Dictionary<string, Merchant> PendingC2B = new();

    private int _lastId = 100000;

    /// <summary>Новый номер операции, шаблона, уведомления или команды</summary>
    public int NextId()
    {
        _lastId = Math.Max(_lastId, Operations.Select(o => o.Id).DefaultIfEmpty().Max()) + 1;
        return _lastId;
    }

    /// <summary>
    /// Adds seed-payments.json to the state: its sections, its operation codes and the products file.
    /// </summary>
    public void LoadPayments(string path)
    {
        JsonConvert.PopulateObject(File.ReadAllText(path), this);
        var today = DateTime.Today;
        foreach (var n in Notifies.Where(n => n.DateTime == default))
            n.DateTime = today.AddDays(-n.DaysAgo).AddHours(11);
        foreach (var m in Chat.Where(m => m.CreatedAt == default))
            m.CreatedAt = today.AddDays(-m.DaysAgo).AddHours(15).AddMinutes(m.IsBankMessage ? 5 : 0);
        foreach (var t in Templates.Where(t => t.Period > 0 && t.Nextdate == null))
            t.Nextdate = today.AddDays(1);

        foreach (var item in Catalog.Where(c => c.Type == CatalogItem.Operation))
        {
            CatalogOperation.Names.Add(item.Id.ToString());
            if (item.Name != null)
                CatalogOperation.Names.Add(item.Name);
        }

        var codes = ApiState["OperationCodes"] as JObject ?? new JObject();
        codes.Merge(PaymentCodes);
        ApiState["OperationCodes"] = codes;
        ApiState["ProductsFile"] = "files/products.json";
        Files["products.json"] = System.Text.Encoding.UTF8.GetBytes(Products.ToString(Formatting.None));
    }

    public CatalogItem FindCatalog(int id) => Catalog.FirstOrDefault(c => c.Id == id);

    /// <summary>
    /// Операция каталога по коду получателя: номер каталога или имя операции (CreateVirtualCard)
    /// </summary>
    public CatalogItem FindRespondent(string name) =>
        Catalog.FirstOrDefault(c => c.Type == CatalogItem.Operation && (c.Id.ToString() == name || c.Name == name));

    /// <summary>Код ApiData.OperationCodes</summary>
    public string Code(string key) => ApiState.SelectToken("OperationCodes." + key)?.Value<string>() ?? string.Empty;
}

/// <summary>
/// Узел каталога: папка (Type 0) или операция (Type 1) с формой в respondent-schema XML
/// </summary>
public class CatalogItem
{
    public const int Folder = 0, Operation = 1;

    public int Id, ParentId, Type;
    public string Caption, Description, Picture, BigImage, Category;
    /// <summary>Имя операции, которым приложение может её назвать вместо номера</summary>
    public string Name;
    /// <summary>Вид обработки операции (CatalogOperations)</summary>
    public string Kind;
    public string Form;

    public JObject ToJson(BankState state, bool withChildren)
    {
        var json = new JObject
        {
            ["Id"] = Id,
            ["Type"] = Type,
            ["Active"] = true,
            ["Caption"] = Caption,
            ["Description"] = Description,
            ["ParentId"] = ParentId,
            ["Category"] = Category,
            ["Picture"] = Picture,
            ["BigImage"] = BigImage,
        };
        if (Type == Operation)
            json["ConfirmItem"] = true;
        else if (withChildren)
            json["Childrens"] = new JArray(state.Catalog.Where(c => c.ParentId == Id && c.Id != Id).Select(c => c.ToJson(state, true)));
        return json;
    }
}

/// <summary>
/// Шаблон операции; Period 0 — разовый, 1 ежедневно, 2 еженедельно, 3 ежемесячно
/// </summary>
public class Template
{
    public int Id, PersonId, Period, DayNumber;
    public string Name, CatalogId;
    public DateTime? Nextdate;
    public bool IsActive = true;
    public Dictionary<string, string> Properties = new();
    /// <summary>Ждёт подтверждения кодом (новый регулярный шаблон)</summary>
    [JsonIgnore] public bool Pending;
    [JsonIgnore] public Confirmation Confirmation;
    [JsonIgnore] public Template Draft;
}

public class Notice
{
    public int Id, PersonId, State, DaysAgo;
    public DateTime DateTime;
    public string Subject, ShortText, Text, Photo;
}

public class ChatMessage
{
    public Guid Id = Guid.NewGuid();
    public int PersonId, DaysAgo;
    /// <summary>Номер MessageStatus приложения: 1 отправлено, 2 доставлено, 3 прочитано</summary>
    public int Status = 2;
    public bool IsBankMessage;
    public DateTime CreatedAt;
    public string Text;
}

public class SbpBank
{
    public string BankId, BankName, Logo;
}

/// <summary>
/// Магазин СБП и его QR-коды/ссылки: Payload — идентификатор ссылки (путь qr.nspk.ru/… или sub.nspk.ru/…)
/// </summary>
public class Merchant
{
    public string Payload, QrcType, MerchantName, ReceiverName, BankName, Purpose, SubscriptionComment, RedirectUrl;
    public decimal Sum;
}

public class C2BBinding
{
    public string Binding, Name, MerchantName, MerchantInfo, Contract, Payload;
    public int PersonId;
    public decimal? MaxSum;
}

/// <summary>
/// Команда сервера приложению (ServerCommandData); Response — ответ приложения
/// </summary>
public class ServerCommand
{
    public int Id, PersonId;
    public string TypeCommand, Caption, Message, Responses, Response;
    public Dictionary<string, string> CommandData = new();
    public bool Answered;
}
