// Replacement of the bank's server (stubs/BankServer): the catalog operations — own accounts,
// another client by phone, SBP Me2Me, mobile phone, barcode, SBP C2B, open and close a deposit,
// virtual card. Assign fills the form, prepare checks it (errors per field) and sends the code,
// execute checks the code, moves the money and records the operation and its statement entries.
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

/// <summary>
/// Операции каталога: код получателя — номер каталога или имя операции (CreateVirtualCard)
/// </summary>
public sealed class CatalogOperation : OperationHandler
{
    /// <summary>Коды получателей операций каталога всех загруженных состояний</summary>
    public static readonly HashSet<string> Names = new();

    public override bool Handles(string name) => Names.Contains(name);

    private static bool IsAssign(OperationContext c) => c.Call.Http.Request.Path.Value.EndsWith("/assign");

    private static CatalogItem Item(OperationContext c) =>
        c.State.FindRespondent(c.Operation.Name) ?? throw new BankError($"Операция «{c.Operation.Name}» не поддерживается.");

    public override bool NeedConfirm(OperationContext c) => !IsAssign(c) && c.SystemChildren?["errors"] == null;

    /// <summary>
    /// Проверка формы; ошибки полей уходят в errors запроса, код тогда не отправляется
    /// </summary>
    public override void Prepare(OperationContext c)
    {
        if (IsAssign(c))
            return;
        var item = Item(c);
        if (item.Kind == "C2B" && !c.Person.EnableSbpOut)
            throw new BankError("Необходимо разрешить исходящие переводы по Системе быстрых платежей.");
        var errors = Check(c, item, c.Operation.Properties);
        Answer(c, item);
        if (errors.Count > 0)
        {
            c.SystemChildren["errors"] = Api.Node(errors);
            c.Operation.DenialRequest = "Форма заполнена с ошибками.";
        }
    }

    /// <summary>
    /// Заполнение формы по полю AssignProperty: получатель по телефону, реквизиты квитанции,
    /// платёж СБП по ссылке, условия вклада
    /// </summary>
    public override void Assign(OperationContext c)
    {
        // An assign of a new form works out the form only; the dispatcher keeps no operation for it.
        if ((c.Call.Body.SelectToken("SystemInfo.OperationId")?.Value<int?>() ?? 0) == 0)
            c.State.Operations.Remove(c.Operation);
        var item = Item(c);
        var values = c.Operation.Properties;
        var name = c.Call.Body.SelectToken("SystemInfo.AssignProperty")?.Value<string>();
        string Value(string key) => values.TryGetValue(key, out var v) ? v ?? string.Empty : string.Empty;
        var state = c.State;
        switch (item.Kind)
        {
            case "ToPhone" when name == "phone":
                var receiver = Receiver(state, Value("phone"));
                values["receiverName"] = receiver == null ? string.Empty : $"{receiver.Name} {receiver.SecondName} {receiver.Surname?[..1]}.";
                break;
            case "Barcode" when name == "barcode":
                var fields = Value("barcode").Split('|').Select(f => f.Split('=', 2)).Where(f => f.Length == 2).ToDictionary(f => f[0], f => f[1]);
                if (!Value("barcode").StartsWith("ST0001") || !fields.ContainsKey("PersonalAcc"))
                    throw new BankError("Код не распознан: это не код платёжной квитанции.");
                values["receiverName"] = fields.GetValueOrDefault("Name", string.Empty);
                values["receiverAccount"] = fields["PersonalAcc"];
                values["purpose"] = fields.GetValueOrDefault("Purpose", string.Empty);
                if (fields.TryGetValue("Sum", out var kopecks) && long.TryParse(kopecks, out var k))
                    values["sum"] = (k / 100m).ToString("0.00", CultureInfo.InvariantCulture);
                break;
            case "C2B" when name == "qrcLink":
                var merchant = Merchant(state, Value("qrcLink")) ?? throw new BankError("Платёж по этому QR-коду не найден. Убедитесь, что продавец активировал оплату.");
                var binding = state.C2BBindings.FirstOrDefault(b => b.PersonId == c.Person.Id && b.Payload == merchant.Payload);
                values["qrcType"] = merchant.QrcType;
                values["sbpID"] = "SBP" + state.NextId();
                values["merchantName"] = merchant.MerchantName;
                values["receiverName"] = merchant.ReceiverName;
                values["bankName"] = merchant.BankName;
                values["purpose"] = merchant.Purpose ?? string.Empty;
                values["subscriptionComment"] = merchant.SubscriptionComment ?? string.Empty;
                values["redirectUrl"] = merchant.RedirectUrl ?? string.Empty;
                values["bindingExists"] = binding == null ? "0" : "1";
                values["bindingName"] = binding?.Name ?? string.Empty;
                if (merchant.Sum > 0)
                    values["sum"] = merchant.Sum.ToString("0.00", CultureInfo.InvariantCulture);
                state.PendingC2B[values["sbpID"]] = merchant;
                break;
            case "OpenDeposit" when name == "depositID":
                var kind = CatalogForms.DepositKinds(state).FirstOrDefault(d => d.Value<string>("depositID") == Value("depositID"));
                values["rate"] = kind?.Value<string>("rate") ?? string.Empty;
                values["term"] = kind?.Value<string>("term") ?? string.Empty;
                break;
        }
        foreach (var value in values)
            c.Result[value.Key] = value.Value;
    }

    /// <summary>
    /// Исполнение после проверки кода: движение денег, операция в истории и проводки
    /// </summary>
    public override void Execute(OperationContext c)
    {
        var item = Item(c);
        var operation = c.Operation;
        if (operation.DenialRequest != null)
            throw new BankError("Операция не найдена.");
        var errors = Check(c, item, operation.Properties);
        if (errors.Count > 0)
            throw new BankError(string.Join(" ", errors.Properties().Select(p => p.Value)));

        operation.Name = item.Id.ToString();
        operation.RequestState = OperationsApi.Executed;
        operation.Date = DateTime.Now;
        operation.RequestName = item.Caption;
        operation.CategoryName = item.Category;
        operation.Picture = item.Picture;
        operation.BigImage = item.BigImage;
        Apply(c, item, operation);
        Answer(c, item);
        c.Rows = new JObject { ["OperationData"] = Api.Node(PaymentsApi.OperationJson(c.State, operation)) };
    }

    /// <summary>
    /// Ответ с формой: значения, детали для подтверждения и заголовок
    /// </summary>
    private static void Answer(OperationContext c, CatalogItem item)
    {
        foreach (var value in c.Operation.Properties)
            c.Result[value.Key] = value.Value;
        c.SystemProperties["Caption"] = item.Caption;
        c.SystemProperties["Picture"] = item.Picture;
        c.SystemProperties["BigImage"] = item.BigImage;
        // Перед подтверждением клиент видит заполненную форму
        c.SystemProperties["OperationInfoExt"] = true;
        c.SystemChildren ??= new JObject();
        c.SystemChildren["VerificationData"] = Details(c.State, c.Person, item, c.Operation);
    }

    /// <summary>
    /// VerificationData: детали операции (заголовок поля → значение) и заголовок
    /// </summary>
    public static JObject Details(BankState state, Person person, CatalogItem item, Operation operation)
    {
        var details = item != null ? CatalogForms.Details(state, person, item, operation.Properties) : new JObject
        {
            ["Операция"] = operation.Description,
            ["Сумма"] = Math.Abs(operation.Sum).ToString("#,0.00", CatalogForms.Ru) + " " + operation.Currency,
        };
        return Api.Node(details, new JObject { ["Header"] = Api.Node(new JObject { ["Caption"] = item?.Caption ?? operation.RequestName }) });
    }

    /// <summary>
    /// Проверка формы: поле → текст ошибки
    /// </summary>
    private static JObject Check(OperationContext c, CatalogItem item, Dictionary<string, string> values)
    {
        var state = c.State;
        var errors = new JObject();
        string Value(string key) => values.TryGetValue(key, out var v) ? v ?? string.Empty : string.Empty;
        Contract Own(string key) => state.ContractsOf(c.Person).FirstOrDefault(k => k.ReferenceId == Value(key) && k.DateClose == null);

        var from = Own("contract");
        var hasSum = item.Kind != "CloseDeposit" && item.Kind != "VirtualCard";
        if (from == null)
            errors["contract"] = "Счёт не выбран или закрыт.";
        else if (hasSum && !from.CanWithdraw)
            errors["contract"] = "Со счёта нельзя списывать средства.";
        if (hasSum)
        {
            if (!CatalogForms.TryMoney(Value("sum"), out var sum) || sum <= 0)
                errors["sum"] = "Сумма должна быть больше 0.";
            else if (from != null && sum > Math.Max(from.Rest, 0) + from.UnusedLimit)
                errors["sum"] = "Недостаточно средств на счёте списания.";
        }

        switch (item.Kind)
        {
            case "ToContract":
            case "CloseDeposit":
                var to = Own("contractTo");
                if (to == null || !to.CanDeposit)
                    errors["contractTo"] = "Счёт зачисления не выбран или не принимает пополнение.";
                else if (to == from)
                    errors["contractTo"] = "Счета списания и зачисления совпадают.";
                if (item.Kind == "CloseDeposit" && from != null && from.ContractType != Contract.Deposit && from.ContractType != Contract.Time)
                    errors["contract"] = "Закрыть можно только вклад.";
                break;
            case "ToPhone":
                var receiver = Receiver(state, Value("phone"));
                if (receiver == null)
                    errors["phone"] = "Клиент банка с таким номером телефона не найден.";
                else if (receiver == c.Person)
                    errors["phone"] = "Для перевода себе выберите перевод между своими счетами.";
                break;
            case "Me2Me":
                if (!state.SbpBanks.Any(b => b.BankId == Value("bank")))
                    errors["bank"] = "Банк получателя не выбран.";
                if (!BankState.SamePhone(Value("phone"), c.Person.MobileTel))
                    errors["phone"] = "Перевод себе возможен только на свой номер телефона.";
                break;
            case "Mobile":
                if (Regex.Replace(Value("phone"), "[^0-9]", string.Empty).Length is < 10 or > 11)
                    errors["phone"] = "Номер телефона должен содержать 10 цифр.";
                break;
            case "Barcode":
                if (!Regex.IsMatch(Value("receiverAccount"), "^[0-9]{20}$"))
                    errors["barcode"] = "Не указан счёт получателя: отсканируйте код квитанции.";
                break;
            case "C2B":
                if (Merchant(state, Value("qrcLink")) == null)
                    errors["qrcLink"] = "Платёж по этому QR-коду не найден.";
                break;
            case "OpenDeposit":
                var kind = CatalogForms.DepositKinds(state).FirstOrDefault(d => d.Value<string>("depositID") == Value("depositID"));
                if (kind == null)
                    errors["depositID"] = "Вид вклада не выбран.";
                else if (CatalogForms.TryMoney(Value("sum"), out var amount) && amount < (kind.Value<decimal?>("minSum") ?? 0))
                    errors["sum"] = $"Минимальная сумма вклада {kind.Value<decimal>("minSum"):#,0} RUR.";
                break;
            case "VirtualCard":
                if (from != null && from.ContractType != Contract.CardAccount)
                    errors["contract"] = "Виртуальная карта выпускается только к карточному счёту.";
                if (!Regex.IsMatch(Value("embossedName"), "^[A-Za-z ]{2,26}$"))
                    errors["embossedName"] = "Имя на карте - латинскими буквами.";
                if (!Value("accept").Equals("true", StringComparison.OrdinalIgnoreCase) && Value("accept") != "1")
                    errors["accept"] = "Необходимо согласие с условиями выпуска карты.";
                break;
        }
        return errors;
    }

    /// <summary>
    /// Исполнение: движение денег, описание и сумма операции для истории
    /// </summary>
    private static void Apply(OperationContext c, CatalogItem item, Operation operation)
    {
        var state = c.State;
        var values = operation.Properties;
        var from = state.FindContract(c.Person, values["contract"]);
        CatalogForms.TryMoney(values.GetValueOrDefault("sum"), out var sum);
        operation.ContractAlias = CatalogForms.AliasOf(from);
        operation.Sum = -sum;
        string description;
        switch (item.Kind)
        {
            case "ToContract":
                var to = state.FindContract(c.Person, values["contractTo"]);
                description = $"Перевод между своими счетами: {CatalogForms.AliasOf(from)} → {CatalogForms.AliasOf(to)}";
                Move(state, operation, item, from, to, sum, description);
                break;
            case "ToPhone":
                var receiver = Receiver(state, values["phone"]);
                var account = state.ContractsOf(receiver).FirstOrDefault(k => k.ReferenceId == receiver.DefaultInAccount)
                    ?? state.ContractsOf(receiver).First(k => k.CanDeposit && k.DateClose == null);
                description = $"Перевод клиенту {receiver.Name} {receiver.Surname?[..1]}. по телефону {values["phone"]}";
                Move(state, operation, item, from, account, sum, description);
                break;
            case "CloseDeposit":
                var target = state.FindContract(c.Person, values["contractTo"]);
                sum = from.Rest;
                description = $"Закрытие вклада {CatalogForms.AliasOf(from)}";
                Move(state, operation, item, from, target, sum, description);
                from.DateClose = DateTime.Today;
                from.CanDeposit = from.CanWithdraw = false;
                operation.Sum = -sum;
                break;
            case "OpenDeposit":
                var kind = CatalogForms.DepositKinds(state).First(d => d.Value<string>("depositID") == values["depositID"]);
                var id = state.Contracts.Max(k => k.Id) + 1;
                var deposit = new Contract
                {
                    Id = id,
                    PersonId = c.Person.Id,
                    ReferenceId = "D" + id,
                    ContractType = Contract.Time,
                    ContractTypeName = kind.Value<string>("type"),
                    DepositName = kind.Value<string>("name"),
                    DisplayName = $"Вклад «{kind.Value<string>("name")}»",
                    Number = $"{DateTime.Today:yyyy}/{id}",
                    MainAccount = "42305810" + id.ToString("D12"),
                    DateOpen = DateTime.Today,
                    DateEnd = DateTime.Today.AddMonths(int.Parse(kind.Value<string>("term"))),
                    PercentRate = decimal.Parse(kind.Value<string>("rate"), System.Globalization.CultureInfo.InvariantCulture),
                    CanDeposit = kind.Value<bool>("isReplenishment"),
                    CanWithdraw = false,
                    DepositSum = sum,
                };
                state.Contracts.Add(deposit);
                description = $"Открытие вклада «{deposit.DepositName}» на {kind["term"]} мес.";
                Move(state, operation, item, from, deposit, sum, description);
                break;
            case "VirtualCard":
                var cardId = state.Contracts.SelectMany(k => k.Cards).Select(k => k.Id).DefaultIfEmpty().Max() + 1;
                var number = "2200" + (700000000000L + cardId).ToString("D12");
                from.Cards.Add(new Card
                {
                    Id = cardId,
                    ReferenceId = "C" + cardId,
                    Number = number,
                    ExpDate = DateTime.Today.AddYears(3).ToString("MM/yy", CultureInfo.InvariantCulture),
                    EmbossedName = values["embossedName"].ToUpperInvariant(),
                    PlasticType = "МИР Виртуальная",
                    IsVirtualCard = true,
                });
                description = $"Выпуск виртуальной карты *{number[^4..]}";
                break;
            default:
                description = item.Kind switch
                {
                    "Me2Me" => $"Перевод себе в {state.SbpBanks.First(b => b.BankId == values["bank"]).BankName} по СБП",
                    "Mobile" => $"Оплата мобильной связи {values["phone"]}",
                    "Barcode" => $"Оплата по квитанции: {values.GetValueOrDefault("receiverName")}",
                    _ => $"Оплата по QR-коду СБП: {values.GetValueOrDefault("merchantName")}",
                };
                Move(state, operation, item, from, null, sum, description);
                break;
        }
        operation.Description = description;
    }

    /// <summary>
    /// Списание со счёта from и зачисление на счёт to (нет to — деньги уходят из банка) с проводками;
    /// списание с карточного счёта попадает и в выписку его основной (первой) карты
    /// </summary>
    public static void Move(BankState state, Operation operation, CatalogItem item, Contract from, Contract to, decimal sum, string description)
    {
        from.Rest -= sum;
        state.Statement.Add(new StatementEntry { ContractId = from.Id, CardId = from.Cards.FirstOrDefault()?.Id ?? 0, CatalogId = item?.Id ?? 0, Date = DateTime.Now, Sum = -sum, Description = description, Reference = operation.ReferenceId, IsSbp = item?.Kind is "Me2Me" or "C2B" });
        if (to == null)
            return;
        to.Rest += sum;
        state.Statement.Add(new StatementEntry { ContractId = to.Id, CatalogId = item?.Id ?? 0, Date = DateTime.Now, Sum = sum, Description = description, Reference = operation.ReferenceId });
    }

    private static Person Receiver(BankState state, string phone) => state.Persons.FirstOrDefault(p => BankState.SamePhone(p.MobileTel, phone));

    /// <summary>
    /// Магазин по ссылке СБП: последний сегмент пути (https://qr.nspk.ru/AD10…?…)
    /// </summary>
    public static Merchant Merchant(BankState state, string link)
    {
        if (!Uri.TryCreate(link ?? string.Empty, UriKind.Absolute, out var uri))
            return null;
        var payload = uri.AbsolutePath.Trim('/').Split('/').LastOrDefault();
        return state.Merchants.FirstOrDefault(m => m.Payload == payload);
    }
}
