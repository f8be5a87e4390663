/*
 * Card lifecycle states, from issue through delivery, blocking and closing. Values follow
 * declaration order, so inserting a member renumbers every later one.
 */
namespace ObvaTo.VelneLin.Data;

public enum CardsStates
{
    Issued,
    Active,
    Blocked,
    Unblocking,
    ReIssued,
    Deleting,
    Deleted,
    Blocking,
    SendingFromPC,
    Closing,
    Closed,
    Expired,
    ManualClosed,
    RECEIVEDFROMPC,
    SendedToAgent,
    SendedToAgentByPost,
    ReceivedByAgent,
    SendedToClient,
    SendedToClientByPost,
    CoverDefective,
    CoverMissed,
}
