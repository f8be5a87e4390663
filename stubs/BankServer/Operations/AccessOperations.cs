// Replacement of the bank's server (stubs/BankServer): operations made before sign-in: the device's
// details, registration in the app and recovery of access.
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

/// <summary>deviceId, appVersion, os, model, pushToken, pushEnabled</summary>
public sealed class SetClientDeviceInfo : OperationHandler
{
    public override bool RequiresAuth => false;

    public override void Execute(OperationContext c)
    {
        if (string.IsNullOrWhiteSpace(c["deviceId"]))
            throw new BankError("Идентификатор устройства не задан.");
        c.State.Devices[c["deviceId"]] = JObject.FromObject(c.Operation.Properties);
    }
}

/// <summary>
/// Регистрация клиента банка в приложении: по карте и телефону (или по одному телефону, без карты),
/// а также по заполненным в форме ФИО и паспорту; логином становится телефон, одноразовый пароль
/// уходит в SMS
/// </summary>
public sealed class Registration : OperationHandler
{
    public override bool RequiresAuth => false;

    public override void Execute(OperationContext c)
    {
        var byPhoneOnly = string.IsNullOrWhiteSpace(c["card"]);
        var phone = c["phone"];
        var person = c.State.Persons.Find(p => BankState.SamePhone(p.MobileTel, phone)
            && (byPhoneOnly || c.State.ContractsOf(p).SelectMany(k => k.Cards).Any(k => k.Number == c["card"]))
            && Matches(c["surname"], p.Surname) && Matches(c["name"], p.Name) && Matches(c["patronymic"], p.SecondName)
            && Matches(c["documentSN"], p.MainDocNumber))
            ?? throw new BankError("Клиент с указанными данными не найден. Обратитесь в отделение банка.");
        if (!string.IsNullOrEmpty(person.Login))
            throw new BankError("Вы уже зарегистрированы. Войдите со своим логином или восстановите доступ.");

        person.Login = "+" + new string(phone.Where(char.IsDigit).ToArray());
        person.CodeWord = c["codeWord"];
        c.State.IssueOneTimePassword(person);
        c.Result["login"] = person.Login;
    }

    /// <summary>Поле формы не заполнено или совпадает с данными клиента без учёта регистра и пробелов</summary>
    private static bool Matches(string given, string known) => string.IsNullOrWhiteSpace(given)
        || string.Equals(Regex.Replace(given, @"\s", string.Empty), Regex.Replace(known ?? string.Empty, @"\s", string.Empty), StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// Восстановление доступа: клиент находится по карте и телефону, код подтверждения уходит на
/// телефон, после него — новый одноразовый пароль в SMS и логин в ответе (dboLogin)
/// </summary>
public class RecoveryLogin : OperationHandler
{
    public override bool RequiresAuth => false;

    public override bool NeedConfirm(OperationContext c) => true;

    public override void Prepare(OperationContext c)
    {
        c.Person = c.State.Persons.Find(p => !string.IsNullOrEmpty(p.Login) && BankState.SamePhone(p.MobileTel, c["phone"])
            && c.State.ContractsOf(p).SelectMany(k => k.Cards).Any(k => k.Number == c["card"]))
            ?? throw new BankError("Клиент с указанными картой и телефоном не найден.");
    }

    public override void Execute(OperationContext c)
    {
        c.State.IssueOneTimePassword(c.Person);
        c.Result["dboLogin"] = c.Person.Login;
    }
}

public sealed class RecoveryPassword : RecoveryLogin
{
}
