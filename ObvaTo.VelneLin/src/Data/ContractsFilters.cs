/*
 * Bit flags for filtering contracts by withdraw and deposit ability, account type, state and
 * currency; flags combine with |.
 */
using System;

namespace ObvaTo.VelneLin.Data;

[Flags]
public enum ContractsFilters
{
    None = 0,
    WithdrawEnable = 1,
    WithdrawDisable = 2,
    DepositEnable = 4,
    DepositDisable = 8,
    TypeDeposit = 16, // 0x00000010
    TypeTime = 32, // 0x00000020
    TypeCurrent = 64, // 0x00000040
    TypeCard = 128, // 0x00000080
    StateOpened = 256, // 0x00000100
    StateClosed = 512, // 0x00000200
    CurrencyMain = 1024, // 0x00000400
    CurrencyOthers = 2048, // 0x00000800
    TypeCredit = 4096, // 0x00001000
    CurrencyUsd = 8192, // 0x00002000
    CurrencyEur = 16384, // 0x00004000
    CurrencyCny = 32768, // 0x00008000
    CurrencyChf = 65536, // 0x00010000
    TypeLinkedCard = 131072, // 0x00020000
    /// <summary>
    /// Covers the five type bits, 0x10F0, but not TypeLinkedCard, so All, 0x1FFFF, leaves it out as
    /// well.
    /// </summary>
    TypeAll = TypeCredit | TypeCard | TypeCurrent | TypeTime | TypeDeposit, // 0x000010F0
    WithdrawAll = WithdrawDisable | WithdrawEnable, // 0x00000003
    DepositAll = DepositDisable | DepositEnable, // 0x0000000C
    StateAll = StateClosed | StateOpened, // 0x00000300
    /// <summary>
    /// Main, others and the four named currencies together; a filter meant for any currency should
    /// use this.
    /// </summary>
    CurrencyAll = CurrencyChf | CurrencyCny | CurrencyEur | CurrencyUsd | CurrencyOthers | CurrencyMain, // 0x0001EC00
    All = CurrencyAll | StateAll | DepositAll | WithdrawAll | TypeAll, // 0x0001FFFF
}
