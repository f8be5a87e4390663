// Replacement of the bank's server (stubs/BankServer): the whole state, loaded from seed.json at
// start and changed in memory by the requests; sessions, SMS and confirmation codes.
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

/// <summary>
/// Сессия входа: куки .ASPXAUTH ведёт к клиенту
/// </summary>
public class Session
{
    public Person Person;
    public DateTime LastSeen;
}

/// <summary>
/// SMS, «отправленное» клиенту (напечатано в консоль сервера)
/// </summary>
public record Sms(string Phone, string Text, string Code);

/// <summary>
/// Состояние сервера. Разделы seed.json — его открытые поля; другие части сервера добавляют свои
/// разделы в этот partial-класс.
/// </summary>
public partial class BankState
{
    public const int MaxCodeAttempts = 3;

    /// <summary>Ответ на api/state (ApiData): версии, коды операций, настройки</summary>
    public JObject ApiState = new();
    /// <summary>Реквизиты банка для реквизитов счёта</summary>
    public JObject Bank = new();
    public List<Person> Persons = new();
    public List<Contract> Contracts = new();
    public List<StatementEntry> Statement = new();
    public List<Operation> Operations = new();
    /// <summary>Сведения об устройствах (SetClientDeviceInfo) по их идентификатору</summary>
    public Dictionary<string, JObject> Devices = new();

    [JsonIgnore] public Dictionary<string, Session> Sessions = new();
    [JsonIgnore] public List<Sms> SentSms = new();
    [JsonIgnore] public Dictionary<string, byte[]> Files = new();
    [JsonIgnore] public TimeSpan SessionLifetime = TimeSpan.FromMinutes(20);

    public static BankState Load(string path)
    {
        var state = JsonConvert.DeserializeObject<BankState>(File.ReadAllText(path));
        var today = DateTime.Today;
        foreach (var e in state.Statement.Where(e => e.Date == default))
            e.Date = today.AddDays(-e.DaysAgo).AddHours(10 + e.DaysAgo % 10);
        foreach (var o in state.Operations.Where(o => o.Date == default))
            o.Date = today.AddDays(-o.DaysAgo).AddHours(12);
        foreach (var a in state.Persons.SelectMany(p => p.Authorizations).Where(a => a.Time == default))
            a.Time = today.AddDays(-a.DaysAgo).AddHours(9);
        // Условия работы и тарифы, на которые ссылаются RulesFile и TarifsFile в api/state
        state.Files["rules.pdf"] = Pdf.FromLines(new[] { "Условия работы в мобильном приложении" });
        state.Files["tarifs.pdf"] = Pdf.FromLines(new[] { "Тарифы на обслуживание в мобильном приложении" });
        return state;
    }

    /// <summary>Код из SMS, отправленного последним</summary>
    public string LastCode => SentSms.LastOrDefault(s => s.Code != null)?.Code;

    /// <summary>
    /// Клиент по логину или альтернативному логину, без учёта регистра
    /// </summary>
    public Person FindPerson(string login)
    {
        if (string.IsNullOrWhiteSpace(login))
            return null;
        login = login.Trim();
        return Persons.Find(p => !string.IsNullOrEmpty(p.Login)
            && (string.Equals(p.Login, login, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Alias, login, StringComparison.OrdinalIgnoreCase)));
    }

    public IEnumerable<Contract> ContractsOf(Person person) => Contracts.Where(c => c.PersonId == person.Id);

    public Contract FindContract(Person person, string referenceId) =>
        ContractsOf(person).FirstOrDefault(c => c.ReferenceId == referenceId) ?? throw new BankError("Договор не найден.");

    public Contract FindContract(Person person, int id) =>
        ContractsOf(person).FirstOrDefault(c => c.Id == id) ?? throw new BankError("Договор не найден.");

    public Card FindCard(Person person, int id) =>
        ContractsOf(person).SelectMany(c => c.Cards).FirstOrDefault(c => c.Id == id) ?? throw new BankError("Карта не найдена.");

    public Contract ContractOfCard(Card card) => Contracts.First(c => c.Cards.Contains(card));

    public static bool SamePhone(string a, string b)
    {
        string Digits(string s) => Regex.Replace(s ?? string.Empty, "[^0-9]", string.Empty);
        var x = Digits(a);
        var y = Digits(b);
        return x.Length >= 10 && y.Length >= 10 && x[^10..] == y[^10..];
    }

    /// <summary>
    /// «Отправка» SMS: текст печатается в консоль сервера и запоминается
    /// </summary>
    public void SendSms(string phone, string text, string code = null)
    {
        SentSms.Add(new Sms(phone, text, code));
        Console.WriteLine($"SMS {phone}: {text}");
    }

    /// <summary>
    /// Новый случайный код подтверждения (digits цифр), отправленный на телефон; живёт VerificationCodeTimeLife минут
    /// </summary>
    public Confirmation SendCode(string phone, string purpose, int digits = 4)
    {
        var code = RandomNumberGenerator.GetInt32((int)Math.Pow(10, digits)).ToString("D" + digits);
        var minutes = ApiState.SelectToken("ServiceSettings.VerificationCodeTimeLife")?.Value<int>() ?? 5;
        SendSms(phone, $"Код {code} для {purpose}. Никому его не сообщайте.", code);
        return new Confirmation { Phone = phone, Code = code, Expires = DateTime.Now.AddMinutes(minutes) };
    }

    /// <summary>
    /// Проверка кода. После MaxCodeAttempts неверных кодов код больше не действует, вход клиента
    /// блокируется на 15 минут и его сессии завершаются.
    /// </summary>
    public void Verify(Confirmation confirmation, string code, Person person)
    {
        if (confirmation.Expires < DateTime.Now)
            throw new BankError("Срок действия кода подтверждения истёк. Запросите новый код.");
        if (confirmation.Code == code?.Trim())
            return;
        if (++confirmation.Attempts < MaxCodeAttempts)
            throw new BankError("Неверный код подтверждения.");

        confirmation.Expires = DateTime.MinValue;
        if (person != null)
        {
            person.BlockedUntil = DateTime.Now.AddMinutes(15);
            EndSessions(person);
        }
        throw new BankError("Зафиксирован подбор кода подтверждения. Вход в приложение временно заблокирован.", true);
    }

    /// <summary>
    /// Завершение сессий клиента (всех, если клиент не указан)
    /// </summary>
    public void EndSessions(Person person = null)
    {
        foreach (var token in Sessions.Where(s => person == null || s.Value.Person == person).Select(s => s.Key).ToList())
            Sessions.Remove(token);
    }

    /// <summary>
    /// Смена пароля: пароль перестаёт быть одноразовым, ПИН-коды устройств сбрасываются
    /// </summary>
    public void SetPassword(Person person, string password)
    {
        if (password == null || password.Length < 8 || !Regex.IsMatch(password, "[A-Z]") || !Regex.IsMatch(password, "[a-z]") || !Regex.IsMatch(password, "[0-9]"))
            throw new BankError("Пароль должен быть не короче 8 символов и содержать заглавные и строчные латинские буквы и цифры.");
        if (password == person.Password)
            throw new BankError("Новый пароль должен отличаться от прежнего.");

        person.Password = password;
        person.OneTimePassword = false;
        person.Pins.Clear();
    }

    /// <summary>
    /// Новый одноразовый пароль, отправленный клиенту в SMS
    /// </summary>
    public void IssueOneTimePassword(Person person)
    {
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
        person.Password = new string(Enumerable.Range(0, 8).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        person.OneTimePassword = true;
        person.Pins.Clear();
        SendSms(person.MobileTel, $"Ваш логин {person.Login}, временный пароль {person.Password}. Смените его при входе.");
    }
}
