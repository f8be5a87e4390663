/*
 * Card payment networks, with Unknow as the zero default.
 */
namespace ObvaTo.VelneLin.Data;

public enum CardsPlasticTypes
{
    Unknow,
    Visa,
    MasterCard,
    Mir,
}
