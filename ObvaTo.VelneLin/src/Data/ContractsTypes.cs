/*
 * Contract account kinds, with None as the zero default.
 */
namespace ObvaTo.VelneLin.Data;

public enum ContractsTypes
{
    None,
    DepositAccounts,
    TimeAccounts,
    CurrentAccount,
    CardAccount,
    CreditAccount,
}
