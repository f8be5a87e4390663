/*
 * Plain holder of a card reference, an optional sum and an optional count, each with its own code,
 * and a period.
 */
namespace ObvaTo.VelneLin.Data
{
    public class CardLimitSetter
    {
        public string RefCardId = string.Empty;
        public string SummaCode = string.Empty;
        public decimal? Summa;
        public string CountCode = string.Empty;
        public int? Count;
        public int Period;
    }
}
