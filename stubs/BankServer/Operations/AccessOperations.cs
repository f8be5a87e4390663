// Replacement of the bank's server (stubs/BankServer): operations made before sign-in: the device's
// details, registration in the app and recovery of access.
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
/// Регистрация клиента банка в приложении: по карте и телефону (или по одному телефону, без карты);
/// логином становится телефон, одноразовый пароль уходит в SMS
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
            && (string.IsNullOrWhiteSpace(c["surname"]) || string.Equals(p.Surname, c["surname"].Trim(), StringComparison.OrdinalIgnoreCase)))
            ?? throw new BankError("Клиент с указанными данными не найден. Обратитесь в отделение банка.");
        if (!string.IsNullOrEmpty(person.Login))
            throw new BankError("Вы уже зарегистрированы. Войдите со своим логином или восстановите доступ.");

        person.Login = "+" + new string(phone.Where(char.IsDigit).ToArray());
        person.CodeWord = c["codeWord"];
        c.State.IssueOneTimePassword(person);
        c.Result["login"] = person.Login;
    }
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
