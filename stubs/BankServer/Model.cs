// Replacement of the bank's server (stubs/BankServer): the clients, accounts, cards, statement
// entries and operations it keeps in memory. Public fields are the keys of seed.json and, where an
// object is sent as it is, the keys the app's Data classes read.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

/// <summary>
/// Клиент банка и его доступ к приложению
/// </summary>
public class Person
{
    public int Id;
    /// <summary>Логин; пустой, пока клиент не зарегистрирован в приложении</summary>
    public string Login;
    /// <summary>Альтернативный логин</summary>
    public string Alias;
    public string Password;
    /// <summary>Пароль выдан банком и должен быть сменён при входе</summary>
    public bool OneTimePassword;
    /// <summary>Вход по паролю подтверждается кодом из SMS</summary>
    public bool TwoFactor;
    public string Surname, Name, SecondName, MobileTel, EMail, Inn, Snils, MainDocNumber, RegAddress, CodeWord, Avatar;
    public int Mode;
    public bool EnableSbpIn, EnableSbpOut;
    public string DefaultInAccount, DefaultOutAccount;
    public DateTime? AcceptedRulesTime;
    /// <summary>ПИН-коды входа по устройствам</summary>
    public Dictionary<string, string> Pins = new();
    public List<Authorization> Authorizations = new();
    [JsonIgnore] public Confirmation LoginCode;
    [JsonIgnore] public DateTime BlockedUntil;

    /// <summary>
    /// Профиль в том виде, что читает PersonInfoData; пароль и ПИН-коды не уходят
    /// </summary>
    public JObject ToJson() => new JObject
    {
        ["Id"] = Id,
        ["ReferenceId"] = "P" + Id,
        ["Login"] = Login,
        ["Alias"] = Alias,
        ["Surname"] = Surname,
        ["Name"] = Name,
        ["SecondName"] = SecondName,
        ["MobileTel"] = MobileTel,
        ["EMail"] = EMail,
        ["Inn"] = Inn,
        ["Snils"] = Snils,
        ["MainDocNumber"] = MainDocNumber,
        ["RegAddress"] = RegAddress,
        ["Mode"] = Mode,
        ["EnableSbpIn"] = EnableSbpIn,
        ["EnableSbpOut"] = EnableSbpOut,
        ["DefaultInAccount"] = DefaultInAccount,
        ["DefaultOutAccount"] = DefaultOutAccount,
        ["AcceptedRulesTime"] = AcceptedRulesTime,
        ["Avatar"] = Avatar,
    };
}

/// <summary>
/// Договор (счёт, вклад, кредит, карточный счёт); ContractType — номер ContractsTypes приложения
/// </summary>
public class Contract
{
    public const int Deposit = 1, Time = 2, Current = 3, CardAccount = 4, Credit = 5;

    public int Id;
    public int PersonId;
    public string ReferenceId, Alias, Number, MainAccount, ContractTypeName, DepositName, DisplayName, LinkedDepositAccountNum, PayPercentsPeriod;
    public string CurrencyCharCode = "RUR";
    public int ContractType;
    public DateTime? DateOpen, DateEnd, DateClose;
    public decimal Rest, PercentRate, FullLimit, UnusedLimit, DepositSum, MinDepositRest;
    /// <summary>Сумма кредита: по ней одной строится график (CreditSchedule); приложению не уходит</summary>
    public decimal Loan;
    public bool CanDeposit, CanWithdraw, Capitalization, CanEarlyRepay, Hidden;
    public List<Card> Cards = new();

    /// <summary>
    /// The contract as ContractData reads it: the spendable sums follow the rest (a deposit's are the
    /// money on it), a credit's debt (its Rest too) and next payment follow its schedule, and its
    /// DepositSum is the balance of its linked account.
    /// </summary>
    public JObject ToJson(BankState state)
    {
        var json = JObject.FromObject(this);
        json.Remove("Loan");
        json["DisposableLimit"] = json["DisposableLimitProc"] = CanWithdraw || ContractType is Deposit or Time ? Math.Max(Rest, 0) + UnusedLimit : 0;
        if (ContractType == Credit)
        {
            var schedule = CreditSchedule.Of(this);
            var next = schedule.FirstOrDefault(r => !r.Paid);
            var debt = schedule.LastOrDefault(r => r.Paid)?.MainRest ?? Loan;
            json["Rest"] = json["OutstandingSumMain"] = json["OutstandingSum"] = debt;
            json["DepositSum"] = state.Contracts.FirstOrDefault(k => k.MainAccount == LinkedDepositAccountNum)?.Rest ?? 0;
            json["OutstandingSumPrc"] = 0;
            if (next != null)
            {
                json["MinPayDate"] = next.Date;
                json["MinPaySum"] = next.Total;
                json["MinPaySumMain"] = next.Main;
                json["MinPaySumPercents"] = next.Percents;
            }
        }
        return json;
    }
}

/// <summary>
/// Карта; State — номер CardsStates приложения. Заблокированную клиентом карту приложение считает
/// Issued (0): её оно и разблокирует (CardsStates.Blocked у него — блокировка банком)
/// </summary>
public class Card
{
    public const int Active = 1, Blocked = 0;

    public int Id;
    public int State = Active;
    public string Alias, ReferenceId, PlasticType, Number, ExpDate, EmbossedName, TariffName, TariffUrl, CustomFields;
    public bool Hidden, IsVirtualCard;
    [JsonIgnore] public string Pin;
}

/// <summary>
/// Проводка по счёту; CardId — карта, которой она сделана (0 — без карты)
/// </summary>
public class StatementEntry
{
    public int ContractId, CardId, CatalogId;
    /// <summary>In seed.json: the date as days before the server's start</summary>
    public int DaysAgo;
    public DateTime Date;
    public decimal Sum;
    public string Description, Reference, MCC, MCCName, MCCColor, Address;
    /// <summary>1 — проведена, 0 — на исполнении</summary>
    public int Status = 1;
    public bool IsSbp;
}

/// <summary>
/// Операция клиента: с ней ведётся подтверждение кодом; с описанием она видна в истории
/// </summary>
public class Operation
{
    public int Id, PersonId, DaysAgo;
    /// <summary>Код получателя (Name запроса)</summary>
    public string Name;
    /// <summary>Номер RequestsStates приложения</summary>
    public int RequestState;
    public DateTime Date;
    public string ReferenceId, Description, ContractAlias, CategoryName, RequestName, Picture, BigImage, DenialRequest;
    public string Currency = "RUR";
    public decimal Sum;
    public bool IsRespondentDirect;
    public Dictionary<string, string> Properties = new();
    [JsonIgnore] public Confirmation Confirmation;

    /// <summary>
    /// The operation as OperationData reads it
    /// </summary>
    public JObject ToJson()
    {
        var json = JObject.FromObject(this);
        json.Remove("Properties");
        return json;
    }
}

/// <summary>
/// Запись истории входов (AuthorizationsHistoryOperationData)
/// </summary>
public class Authorization
{
    public int DaysAgo;
    public DateTime Time;
    public string Ip, PlatformName, PlatformVersion;
    /// <summary>3 — мобильное приложение</summary>
    public int Source = 3;
    public bool Success;
}

/// <summary>
/// Код подтверждения, отправленный в SMS
/// </summary>
public class Confirmation
{
    public string Phone, Code;
    public int Attempts;
    public DateTime Expires;
}

/// <summary>
/// Отказ сервера: его текст уходит приложению в "Error"; EndSession ещё и снимает авторизацию
/// </summary>
public class BankError : Exception
{
    public bool EndSession { get; }

    public BankError(string message, bool endSession = false) : base(message)
    {
        EndSession = endSession;
    }
}
