/*
 * States of a request's preparation and execution, with their error outcomes.
 */
namespace ObvaTo.VelneLin.Data;

public enum RequestsStates
{
    None,
    Executing,
    Executed,
    Denied,
    Preparing,
    Prepared,
    PrepareError,
    ExecuteError,
}
