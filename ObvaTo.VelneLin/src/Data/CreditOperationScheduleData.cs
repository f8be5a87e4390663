/*
 * Maps one schedule row, given as a JSON object of named properties, onto public fields, with the
 * currency code supplied by the caller rather than read from the row. Amounts that each row
 * carries are plain decimals with 0 as the fallback, while penalty, outstanding and repaid amounts
 * and the repayment dates are nullable, so an absent key stays distinct from zero.
 */
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;
using System;

namespace ObvaTo.VelneLin.Data
{
    public class CreditOperationScheduleData
    {
        public DateTime Date;
        public decimal MainRest;
        public decimal MainSum;
        public decimal PercSum;
        public decimal TotalSum;
        public decimal? PenaltySum;
        public int State;
        public DateTime? FullRepaymentDate;
        public DateTime? LastRepaymentDate;
        public decimal? PenaltyPercSum;
        public decimal? OutMainSum;
        public decimal? OutPercSum;
        public decimal? RepayMainSum;
        public decimal? RepayPercSum;
        public string CurrencyCharCode;
        public int TypeLP;

        public CreditOperationScheduleData()
        { }

        /// <summary>
        /// A null source leaves every field at its type default, including a null currency, because
        /// the currency assignment is skipped too.
        /// </summary>
        public CreditOperationScheduleData(JObject src, string currency)
        {
            if (src == null)
                return;

            // Date falls back to DateTime.MinValue when the key is absent.
            this.Date = src.GetOrDefault("Date", DateTime.MinValue);
            this.MainRest = src.GetOrDefault("MainRest", 0m);
            this.MainSum = src.GetOrDefault("MainSum", 0m);
            this.PercSum = src.GetOrDefault("PercSum", 0m);
            this.TotalSum = src.GetOrDefault("TotalSum", 0m);
            this.PenaltySum = src.GetOrDefault<decimal?>("PenaltySum");
            this.PenaltyPercSum = src.GetOrDefault<decimal?>("PenaltyPercSum");
            this.OutMainSum = src.GetOrDefault<decimal?>("OutMainSum");
            this.OutPercSum = src.GetOrDefault<decimal?>("OutPercSum");
            this.RepayMainSum = src.GetOrDefault<decimal?>("RepayMainSum");
            this.RepayPercSum = src.GetOrDefault<decimal?>("RepayPercSum");
            this.CurrencyCharCode = currency;
            this.State = src.GetOrDefault<int>("State", 0);
            this.FullRepaymentDate = src.GetOrDefault<DateTime?>("FullRepaymentDate");
            this.LastRepaymentDate = src.GetOrDefault<DateTime?>("LastRepaymentDate");
            this.TypeLP = src.GetOrDefault<int>("TypeLP", 0);
        }
    }
}
