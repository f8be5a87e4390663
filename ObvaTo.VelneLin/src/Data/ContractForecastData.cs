/*
 * Turns a forecast JSON object into a currency code plus a list of dated operation rows. The outer
 * constructor reads the currency from Data.Properties and passes the Properties object of each
 * member of Data.InnerData.Data to ContractOperationForecastData, which reads Date, Income,
 * Percents and Rest.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class ContractForecastData
    {
        public ContractForecastData()
        {
            Operations = new List<ContractOperationForecastData>();
        }

        /// <summary>
        /// Expects Data.Properties to be present; a missing Data.InnerData.Data leaves no
        /// operations.
        /// </summary>
        public ContractForecastData(JObject src) : this ()
        {
            if (src == null)
                return;
            var p = src.SelectObject("Data.Properties");
            CurrencyCharCode = p.GetOrDefault<string>("currencyCharCode", string.Empty);
            var operationsJson = src.SelectObject("Data.InnerData.Data");
            if (operationsJson != null)
            foreach(var obj in operationsJson)
            {
                // Members are visited in JSON order, and each is expected to be an object holding
                // Properties. The member keys themselves are ignored.
                var props = (obj.Value as JObject).SelectObject("Properties");
                Operations.Add(new ContractOperationForecastData(props));
            }
        }

        public List<ContractOperationForecastData> Operations;

        public string CurrencyCharCode;
    }


    public class ContractOperationForecastData
    {
        public ContractOperationForecastData ()
        {
        }

        public ContractOperationForecastData(JObject src) : this()
        {
            if (src == null)
                return;
            // A missing Date falls back to DateTime.MinValue. A null src leaves all four fields at
            // their defaults.
            Date = src.GetOrDefault<DateTime>("Date", DateTime.MinValue);
            Income = src.GetOrDefault<decimal>("Income");
            Percents = src.GetOrDefault<decimal>("Percents");
            Rest = src.GetOrDefault<decimal>("Rest");
        }

        public DateTime Date;
        public decimal Income;
        public decimal Percents;
        public decimal Rest;
    }
}
