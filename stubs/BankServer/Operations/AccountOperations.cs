// Replacement of the bank's server (stubs/BankServer): operations on the client's contracts and
// cards: visibility, default accounts, block/unblock and the PIN of a card.
using System.Text.RegularExpressions;

namespace Stubs.Bank;

/// <summary>contractId, hidden ("1"/"0")</summary>
public sealed class SetContractVisibility : OperationHandler
{
    public override void Prepare(OperationContext c) => c.State.FindContract(c.Person, int.Parse(c["contractId"] ?? "0"));

    public override void Execute(OperationContext c) => c.State.FindContract(c.Person, int.Parse(c["contractId"])).Hidden = c["hidden"] == "1";
}

/// <summary>cardId, hidden ("1"/"0")</summary>
public sealed class SetCardVisibility : OperationHandler
{
    public override void Prepare(OperationContext c) => c.State.FindCard(c.Person, int.Parse(c["cardId"] ?? "0"));

    public override void Execute(OperationContext c) => c.State.FindCard(c.Person, int.Parse(c["cardId"])).Hidden = c["hidden"] == "1";
}

/// <summary>contract: счёт зачислений по умолчанию</summary>
public sealed class SetDefaultInAccount : OperationHandler
{
    public override void Prepare(OperationContext c) => c.State.FindContract(c.Person, c["contract"]);

    public override void Execute(OperationContext c) => c.Person.DefaultInAccount = c["contract"];
}

/// <summary>contract: счёт списаний по умолчанию</summary>
public sealed class SetDefaultOutAccount : OperationHandler
{
    public override void Prepare(OperationContext c) => c.State.FindContract(c.Person, c["contract"]);

    public override void Execute(OperationContext c) => c.Person.DefaultOutAccount = c["contract"];
}

/// <summary>
/// contract, card, block ("1" — заблокировать, "0" — разблокировать); с кодом из SMS
/// </summary>
public sealed class BlockUnblockCard : OperationHandler
{
    public override bool NeedConfirm(OperationContext c) => true;

    public override void Prepare(OperationContext c)
    {
        var card = Target(c);
        if (c["block"] == "1" && card.State == Card.Blocked)
            throw new BankError("Карта уже заблокирована.");
        if (c["block"] != "1" && card.State != Card.Blocked)
            throw new BankError("Карта не заблокирована.");
    }

    public override void Execute(OperationContext c) => Target(c).State = c["block"] == "1" ? Card.Blocked : Card.Active;

    private static Card Target(OperationContext c) =>
        c.State.FindContract(c.Person, c["contract"]).Cards.Find(k => k.ReferenceId == c["card"]) ?? throw new BankError("Карта не найдена.");
}

/// <summary>
/// card, newPin; первый шаг отдаёт operationReferenceId, второй присылает его с кодом из SMS
/// </summary>
public sealed class ChangeCardPin : OperationHandler
{
    public override bool NeedConfirm(OperationContext c) => true;

    public override void Prepare(OperationContext c)
    {
        Target(c);
        if (!Regex.IsMatch(c["newPin"] ?? string.Empty, "^[0-9]{4}$"))
            throw new BankError("ПИН-код карты должен состоять из 4 цифр.");
        c.Result["operationReferenceId"] = c.Operation.ReferenceId;
    }

    public override void Execute(OperationContext c)
    {
        if (c["operationReferenceId"] != c.Operation.ReferenceId)
            throw new BankError("Операция не найдена.");
        Target(c).Pin = c["newPin"];
    }

    private static Card Target(OperationContext c) =>
        c.State.ContractsOf(c.Person).SelectMany(k => k.Cards).FirstOrDefault(k => k.ReferenceId == c["card"]) ?? throw new BankError("Карта не найдена.");
}
