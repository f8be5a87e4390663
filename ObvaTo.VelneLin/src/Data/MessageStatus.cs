/*
 * Delivery progress of a message, with Failed as the error outcome.
 */
namespace ObvaTo.VelneLin.Data;

public enum MessageStatus
{
    InProgress,
    Sent,
    Delivered,
    Read,
    Failed,
}
