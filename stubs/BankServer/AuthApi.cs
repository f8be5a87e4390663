// Replacement of the bank's server (stubs/BankServer): sign-in (password, two-factor code, one-time
// password, PIN per device), the session, the client's profile and the change of its credentials.
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

internal sealed class AuthApi : IApiModule
{
    public void Map(WebApplication app, BankState state)
    {
        app.Post(state, "api/auth/login", false, Login);

        app.Post(state, "api/auth/logout", false, c =>
        {
            var token = c.Http.Request.Cookies[Api.AuthCookie];
            if (token != null)
                c.State.Sessions.Remove(token);
            c.Http.Response.Cookies.Delete(Api.AuthCookie, new CookieOptions { Path = "/" });
            return null;
        });

        app.Post(state, "api/auth/ping", true, c => null);

        app.Post(state, "api/person", true, c => c.Person.ToJson());

        app.Post(state, "api/auth/pin", true, c =>
        {
            var pin = c.Str("Pin") ?? string.Empty;
            if (!Regex.IsMatch(pin, "^[0-9]{4}$"))
                throw new BankError("ПИН-код должен состоять из 4 цифр.");
            if (string.IsNullOrWhiteSpace(c.Str("DeviceId")))
                throw new BankError("Идентификатор устройства не задан.");
            c.Person.Pins[c.Str("DeviceId")] = pin;
            return null;
        });

        app.Post(state, "api/person/avatar", true, c =>
        {
            c.Person.Avatar = c.Str("Avatar");
            return null;
        });

        app.Post(state, "api/auth/alias", true, c =>
        {
            var alias = c.Str("Alias")?.Trim() ?? string.Empty;
            if (!Regex.IsMatch(alias, "^[A-Za-z0-9_-]{3,}$"))
                throw new BankError("Логин должен содержать не менее 3 символов: латинские буквы, цифры, дефис и нижнее подчеркивание.");
            var owner = c.State.FindPerson(alias);
            if (owner != null && owner != c.Person)
                throw new BankError("Этот логин уже занят.");
            c.Person.Alias = alias;
            return null;
        });

        app.Post(state, "api/auth/history", true, c =>
        {
            var begin = c.Date("DateBegin").Date;
            var end = c.Date("DateEnd").Date.AddDays(1);
            var items = c.Person.Authorizations.Where(a => a.Time >= begin && a.Time < end).OrderByDescending(a => a.Time);
            return new JObject { ["Items"] = JArray.FromObject(items) };
        });
    }

    /// <summary>
    /// Вход по логину и паролю или по ПИН-коду устройства (ПИН-код биометрии — Base64
    /// идентификатора устройства). С новым паролем вход меняет пароль: одноразовый — обязательно,
    /// обычный — по желанию клиента. Код из SMS при двухфакторной аутентификации не спрашивается
    /// при входе с одноразовым паролем и при смене пароля в открытой сессии.
    /// </summary>
    private static JToken Login(Call c)
    {
        var state = c.State;
        var person = state.FindPerson(c.Str("Login")) ?? throw new BankError("Неверный логин или пароль.");
        if (person.BlockedUntil > DateTime.Now)
            throw new BankError("Вход в приложение временно заблокирован. Повторите попытку позже.");

        var devId = c.Str("DevId") ?? string.Empty;
        var pin = c.Str("Pin");
        var byPin = string.IsNullOrEmpty(c.Str("Password")) && !string.IsNullOrEmpty(pin);
        try
        {
            if (byPin)
            {
                if (!person.Pins.TryGetValue(devId, out var devicePin))
                    throw new BankError("Ошибка авторизации: ПИН-код для этого устройства не установлен.");
                if (pin != devicePin && pin != Convert.ToBase64String(Encoding.UTF8.GetBytes(devId)))
                    throw new BankError("Неверный ПИН-код.");
            }
            else if (c.Str("Password") != person.Password)
                throw new BankError("Неверный логин или пароль.");
            else if (person.OneTimePassword && string.IsNullOrEmpty(c.Str("NewPassword")))
                throw new BankError("Попытка доступа с одноразовым паролем. Установите новый пароль.");
            else if (person.TwoFactor && !person.OneTimePassword && c.TryAuthorize() != person)
            {
                if (string.IsNullOrEmpty(c.Str("ConfirmCode")) || person.LoginCode == null)
                {
                    person.LoginCode = state.SendCode(person.MobileTel, "входа в приложение");
                    throw new BankError("Действует двухфакторная аутентификация. Введите код подтверждения из SMS.");
                }
                state.Verify(person.LoginCode, c.Str("ConfirmCode"), person);
                person.LoginCode = null;
            }
            if (!byPin && !string.IsNullOrEmpty(c.Str("NewPassword")))
                state.SetPassword(person, c.Str("NewPassword"));
        }
        catch (BankError)
        {
            Record(c, person, devId, false);
            throw;
        }

        c.SignIn(person);
        Record(c, person, devId, true);
        return new JObject
        {
            ["NeedAcceptRules"] = person.AcceptedRulesTime == null ? "1" : "0",
            ["Mode"] = person.Mode,
        };
    }

    private static void Record(Call c, Person person, string devId, bool success)
    {
        c.State.Devices.TryGetValue(devId, out var device);
        person.Authorizations.Add(new Authorization
        {
            Time = DateTime.Now,
            Ip = c.Ip,
            Success = success,
            PlatformName = device?.Value<string>("os"),
            PlatformVersion = device?.Value<string>("appVersion"),
        });
    }
}
