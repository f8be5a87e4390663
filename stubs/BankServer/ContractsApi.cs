// Replacement of the bank's server (stubs/BankServer): the client's contracts and cards, their
// statements, requisites, credit schedule, deposit forecast, receipts and PDF files.
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Stubs.Bank;

internal sealed class ContractsApi : IApiModule
{
    private static readonly CultureInfo Ru = new("ru-RU");

    public void Map(WebApplication app, BankState state)
    {
        app.Post(state, "api/contracts", true, c => new JObject { ["Items"] = new JArray(c.State.ContractsOf(c.Person).Select(k => k.ToJson(c.State))) });

        app.Post(state, "api/contract", true, c => c.State.FindContract(c.Person, c.Int("Id")).ToJson(c.State));

        app.Post(state, "api/contract/alias", true, c =>
        {
            var alias = c.Str("Alias")?.Trim();
            if (string.IsNullOrEmpty(alias))
                throw new BankError("Псевдоним не может быть пустым.");
            c.State.FindContract(c.Person, c.Int("Id")).Alias = alias;
            return null;
        });

        app.Post(state, "api/card/alias", true, c =>
        {
            var alias = c.Str("Alias")?.Trim();
            if (string.IsNullOrEmpty(alias))
                throw new BankError("Псевдоним не может быть пустым.");
            c.State.FindCard(c.Person, c.Int("Id")).Alias = alias;
            return null;
        });

        app.Post(state, "api/contract/statement", true, c => AccountStatement(c, c.State.FindContract(c.Person, c.Int("ContractId"))));

        app.Post(state, "api/contract/statement/file", true, c =>
        {
            var contract = c.State.FindContract(c.Person, c.Int("ContractId"));
            var statement = AccountStatement(c, contract);
            var properties = statement.SelectToken("SystemInfo.Data.Properties");
            var lines = new List<string> { $"Выписка по счёту {contract.MainAccount} за период {c.Date("DateBegin"):dd.MM.yyyy} - {c.Date("DateEnd"):dd.MM.yyyy}" };
            lines.Add($"Входящий остаток: {-properties.Value<decimal>("beginRest"):0.00}");
            foreach (var row in Items(statement))
                lines.Add($"{row.Value<DateTime>("RegDate"):dd.MM.yyyy}  {row.Value<decimal>("Sum"),12:0.00}  {row["Description"]}");
            lines.Add($"Исходящий остаток: {-properties.Value<decimal>("endRest"):0.00}");
            return new JObject { ["data"] = SaveFile(c.State, "statement", lines) };
        });

        app.Post(state, "api/contract/details", true, c =>
        {
            var contract = c.State.FindContract(c.Person, c.Int("Id"));
            var bank = c.State.Bank;
            var details = new JObject
            {
                ["BankName"] = bank["BankName"],
                ["Inn"] = bank["Inn"],
                ["Kpp"] = bank["Kpp"],
                ["Ks"] = bank["Ks"],
                ["Bik"] = bank["Bik"],
                ["Rs"] = contract.MainAccount,
                ["RecepientName"] = $"{c.Person.Surname} {c.Person.Name} {c.Person.SecondName}".Trim(),
                ["Info"] = $"Счёт № {contract.MainAccount} в {bank["BankName"]}",
            };
            return Api.Envelope("AccountDetails", 0, 2, null, null, Api.Rows(new[] { Api.Node(details) }));
        });

        app.Post(state, "api/contract/schedule", true, c =>
        {
            var contract = c.State.FindContract(c.Person, c.Int("Id"));
            if (contract.ContractType != Contract.Credit)
                throw new BankError("График платежей есть только у кредита.");
            var schedule = CreditSchedule.Of(contract);
            var rows = schedule.Select(r => Api.Node(new JObject
            {
                ["Date"] = r.Date,
                ["MainRest"] = r.MainRest,
                ["MainSum"] = r.Main,
                ["PercSum"] = r.Percents,
                ["TotalSum"] = r.Total,
                ["State"] = r.Paid ? 1 : 0,
                ["FullRepaymentDate"] = r.Paid ? r.Date : null,
            }));
            var properties = new JObject { ["OverpaymentSum"] = schedule.Sum(r => r.Percents), ["currencyCharCode"] = contract.CurrencyCharCode };
            return Api.Envelope("CreditSchedule", 0, 2, null, properties, Api.Rows(rows));
        });

        app.Post(state, "api/contract/forecast", true, c =>
        {
            var contract = c.State.FindContract(c.Person, c.Int("Id"));
            if (contract.ContractType != Contract.Deposit && contract.ContractType != Contract.Time)
                throw new BankError("Прогноз доходности есть только у вклада.");
            var properties = new JObject { ["currencyCharCode"] = contract.CurrencyCharCode };
            return Api.Envelope("ContractForecast", 0, 2, null, properties, Api.Rows(Forecast(contract)));
        });

        app.Post(state, "api/card/statement", true, c => CardStatement(c, c.State.FindCard(c.Person, c.Int("CardId"))));

        app.Post(state, "api/card/statement/file", true, c =>
        {
            var card = c.State.FindCard(c.Person, c.Int("CardId"));
            var statement = CardStatement(c, card);
            var lines = new List<string>
            {
                $"Выписка по карте {Mask(card.Number)} за период {c.Date("DateBegin"):dd.MM.yyyy} - {c.Date("DateEnd"):dd.MM.yyyy}",
                $"Входящий остаток: {statement.SelectToken("SystemInfo.Data.Properties.restIn")}",
            };
            foreach (var row in Items(statement))
                lines.Add($"{row["RegDate"]}  {row.Value<decimal>("Sum"),12:0.00}  {row["Description"]}");
            lines.Add($"Исходящий остаток: {statement.SelectToken("SystemInfo.Data.Properties.restOut")}");
            return new JObject { ["data"] = SaveFile(c.State, "statement", lines) };
        });

        app.Post(state, "api/operation/receipt", true, c =>
        {
            var operation = c.State.Operations.Find(o => o.Id == c.Int("OperationId") && o.PersonId == c.Person.Id && o.RequestState == 2 && o.Description != null)
                ?? throw new BankError("Операция не найдена.");
            var rows = new List<(string, string)>
            {
                ("Дата", operation.Date.ToString("dd.MM.yyyy HH:mm")),
                ("Операция", operation.Description),
                ("Счёт", operation.ContractAlias),
                ("Сумма", $"{Math.Abs(operation.Sum).ToString("#,0.00", Ru)} {operation.Currency}"),
                ("Номер документа", operation.ReferenceId),
                ("Статус", "Исполнено"),
            };
            var html = $"<html><body><h3>{c.State.Bank["BankName"]}</h3><h4>Квитанция об операции</h4><table>"
                + string.Concat(rows.Select(r => $"<tr><td>{r.Item1}</td><td>{System.Net.WebUtility.HtmlEncode(r.Item2)}</td></tr>"))
                + "</table></body></html>";
            return new JObject { ["Html"] = html };
        });

        app.Post(state, "api/pdf", true, c =>
        {
            var text = Regex.Replace(c.Str("Html") ?? string.Empty, "<(br|/p|/tr|/h[1-6])[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</td>", "  ", RegexOptions.IgnoreCase);
            text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", string.Empty));
            var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            return new JObject { ["data"] = SaveFile(c.State, "receipt-" + c.Str("Name"), lines) };
        });
    }

    /// <summary>
    /// Выписка по счёту за период: проводки от новых к старым, остатки на начало и конец периода
    /// (знак остатков обратный — так их читает AccountStatementData)
    /// </summary>
    private static JObject AccountStatement(Call c, Contract contract)
    {
        var (begin, end) = (c.Date("DateBegin").Date, c.Date("DateEnd").Date);
        var entries = c.State.Statement.Where(e => e.ContractId == contract.Id).ToList();
        var period = entries.Where(e => e.Date.Date >= begin && e.Date.Date <= end).OrderByDescending(e => e.Date).ToList();
        var endRest = contract.Rest - entries.Where(e => e.Date.Date > end).Sum(e => e.Sum);
        var beginRest = endRest - period.Sum(e => e.Sum);
        var properties = new JObject
        {
            ["contractId"] = contract.Id,
            ["take"] = c.Int("Take"),
            ["skip"] = c.Int("Skip"),
            ["sortType"] = 0,
            ["size"] = period.Count,
            ["dateFrom"] = begin,
            ["dateTo"] = end,
            ["beginRest"] = -beginRest,
            ["endRest"] = -endRest,
        };
        var rows = period.Skip(c.Int("Skip")).Take(c.Int("Take") > 0 ? c.Int("Take") : period.Count).Select(e => Api.Node(new JObject
        {
            ["RegDate"] = e.Date,
            ["CommitDate"] = e.Status == 1 ? e.Date : null,
            ["Sum"] = e.Sum,
            ["Description"] = e.Description,
            ["Reference"] = e.Reference,
            ["MCCName"] = e.MCCName,
            ["MCCColor"] = e.MCCColor,
            ["Address"] = e.Address,
            ["CatalogId"] = e.CatalogId,
            ["Status"] = e.Status,
            ["IsSbp"] = e.IsSbp,
        }, new JObject
        {
            ["Details"] = Api.Node(new JObject
            {
                ["Дата"] = e.Date.ToString("dd.MM.yyyy HH:mm"),
                ["Сумма"] = e.Sum.ToString("#,0.00", Ru),
                ["Описание"] = e.Description,
                ["Категория"] = e.MCCName,
            }),
        }));
        return Api.Envelope("AccountStatement", 0, 2, properties, null, Api.Rows(rows));
    }

    /// <summary>
    /// Выписка по карте за период (sortType 1 — от новых к старым); остатки — карточного счёта
    /// </summary>
    private static JObject CardStatement(Call c, Card card)
    {
        var contract = c.State.ContractOfCard(card);
        var (begin, end) = (c.Date("DateBegin").Date, c.Date("DateEnd").Date);
        var period = c.State.Statement.Where(e => e.CardId == card.Id && e.Date.Date >= begin && e.Date.Date <= end);
        period = c.Int("SortType") == 1 ? period.OrderByDescending(e => e.Date) : period.OrderBy(e => e.Date);
        var list = period.ToList();
        var accountEntries = c.State.Statement.Where(e => e.ContractId == contract.Id).ToList();
        var restOut = contract.Rest - accountEntries.Where(e => e.Date.Date > end).Sum(e => e.Sum);
        var restIn = restOut - accountEntries.Where(e => e.Date.Date >= begin && e.Date.Date <= end).Sum(e => e.Sum);
        var properties = new JObject
        {
            ["cardId"] = card.Id,
            ["creditSum"] = list.Where(e => e.Sum > 0).Sum(e => e.Sum),
            ["debitSum"] = -list.Where(e => e.Sum < 0).Sum(e => e.Sum),
            ["restIn"] = restIn,
            ["restOut"] = restOut,
            ["size"] = list.Count,
        };
        var rows = list.Skip(c.Int("Skip")).Take(c.Int("Take") > 0 ? c.Int("Take") : list.Count).Select(e => Api.Node(new JObject
        {
            ["RegDate"] = e.Status == 1 ? e.Date.ToString("dd.MM.yyyy") : "На исполнении",
            ["CommitTime"] = e.Date,
            ["UniqueID"] = e.Reference,
            ["PAN"] = Mask(card.Number),
            ["Sum"] = e.Sum,
            ["TransSum"] = e.Sum,
            ["TransCurCode"] = contract.CurrencyCharCode,
            ["MCC"] = e.MCC,
            ["MCCName"] = e.MCCName,
            ["MCCColor"] = e.MCCColor,
            ["Description"] = e.Description,
            ["Address"] = e.Address,
            ["Status"] = e.Status,
        }));
        return Api.Envelope("CardStatement", 0, 2, properties, new JObject { ["currencyCharCode"] = contract.CurrencyCharCode }, Api.Rows(rows));
    }

    /// <summary>
    /// Прогноз вклада по месяцам до окончания (или на год): проценты месяца, доход с начала
    /// прогноза и остаток (с капитализацией проценты прибавляются к остатку)
    /// </summary>
    private static IEnumerable<JObject> Forecast(Contract contract)
    {
        var rest = contract.Rest;
        var income = 0m;
        var date = DateTime.Today;
        var last = contract.DateEnd ?? date.AddYears(1);
        while ((date = date.AddMonths(1)) <= last.AddDays(1))
        {
            var percents = Math.Round(rest * contract.PercentRate / 1200m, 2);
            income += percents;
            if (contract.Capitalization)
                rest += percents;
            yield return Api.Node(new JObject { ["Date"] = date, ["Income"] = income, ["Percents"] = percents, ["Rest"] = rest });
        }
    }

    private static IEnumerable<JToken> Items(JObject envelope) =>
        ((JObject)envelope.SelectToken("Data.InnerData.Data")).Properties().Select(p => p.Value["Properties"]);

    private static string Mask(string number) =>
        number?.Length >= 16 ? number[..4] + " " + number[4..6] + "** **** " + number[^4..] : number;

    private static string SaveFile(BankState state, string name, IEnumerable<string> lines)
    {
        var fileName = $"{name}-{state.Files.Count + 1}.pdf";
        state.Files[fileName] = Pdf.FromLines(lines);
        return "files/" + fileName;
    }
}

/// <summary>
/// Аннуитетный график кредита: сумма Loan, ставка PercentRate, ежемесячно от DateOpen до DateEnd
/// </summary>
public record CreditSchedule(DateTime Date, decimal MainRest, decimal Main, decimal Percents, bool Paid)
{
    public decimal Total => Main + Percents;

    public static List<CreditSchedule> Of(Contract credit)
    {
        var result = new List<CreditSchedule>();
        if (credit.DateOpen == null || credit.DateEnd == null || credit.Loan <= 0)
            return result;

        var open = credit.DateOpen.Value;
        var months = (credit.DateEnd.Value.Year - open.Year) * 12 + credit.DateEnd.Value.Month - open.Month;
        var rate = (double)credit.PercentRate / 1200;
        var payment = rate == 0 ? credit.Loan / months : Math.Round(credit.Loan * (decimal)(rate / (1 - Math.Pow(1 + rate, -months))), 2);
        var rest = credit.Loan;
        for (var i = 1; i <= months; i++)
        {
            var percents = Math.Round(rest * (decimal)rate, 2);
            var main = i == months ? rest : Math.Min(rest, payment - percents);
            rest -= main;
            var date = open.AddMonths(i);
            result.Add(new CreditSchedule(date, rest, main, percents, date < DateTime.Today));
        }
        return result;
    }
}
