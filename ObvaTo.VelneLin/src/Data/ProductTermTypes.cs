/*
 * Units of a product term; numbering starts at 1, so 0 names no member.
 */
namespace ObvaTo.VelneLin.Data;

public enum ProductTermTypes
{
    Day = 1,
    Month = 2,
    Year = 3,
}
