/*
 * Turns a schedule response into a list of operation rows plus the overpayment and currency taken
 * from Data.Properties. The currency is read once here and passed into every row, so rows carry
 * the schedule's code rather than their own.
 */
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ObvaTo.VelneLin.Data
{
    public class CreditScheduleData
    {
        public List<CreditOperationScheduleData> Operations;
        public decimal OverpaymentSum;
        public string CurrencyCharCode;

        public CreditScheduleData()
        {
            this.Operations = new List<CreditOperationScheduleData>();
        }

        public CreditScheduleData(JObject src) : this()
        {
            if (src == null)
                return;

            var opsObj = src.SelectObject("Data.InnerData.Data");
            var propsObj = src.SelectObject("Data.Properties");
            OverpaymentSum = propsObj != null ? propsObj.GetOrDefault("OverpaymentSum", 0m) : 0m;
            // Without Data.Properties the currency is null, but with it and no currencyCharCode
            // key it falls back to an empty string.
            CurrencyCharCode = propsObj != null ? propsObj.GetOrDefault("currencyCharCode", string.Empty) : null;

            // If Data.InnerData.Data is missing, opsObj is null and no rows are added.
            if (opsObj != null)
                foreach (var j in opsObj)
                    this.Operations.Add(new CreditOperationScheduleData((j.Value as JObject).SelectObject("Properties"), CurrencyCharCode));
        }
    }
}
