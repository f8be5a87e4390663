namespace ObvaTo.VelneLin.Data;

/// <summary>
/// Период выписки по счёту: WithCustomDateTimePeriod — с датой начала и окончания
/// </summary>
public enum PeriodAccountStatementTypes
{
    WithCustomDateTimePeriod = 0,
}
