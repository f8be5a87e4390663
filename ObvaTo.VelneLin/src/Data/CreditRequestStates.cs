/*
 * Review states of a credit request, with UnderConsideration as zero.
 */
namespace ObvaTo.VelneLin.Data;

public enum CreditRequestStates
{
    UnderConsideration,
    Approved,
    Canceled,
}
