/*
 * Outcome of a subscription operation: success, still in progress, or error.
 */
namespace ObvaTo.VelneLin.Data;

public enum SubscriptionStateEnum
{
    Success,
    InProccess,
    Error,
}
