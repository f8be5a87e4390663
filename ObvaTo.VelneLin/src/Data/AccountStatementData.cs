/*
 * Turns an account statement response into two parts: the query parameters echoed back under
 * SystemInfo.Data.Properties, and one AccountStatementOperationData for each child of
 * Data.InnerData.Data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;

namespace ObvaTo.VelneLin.Data
{
    public class AccountStatementData
    {
        public List<AccountStatementOperationData> Operations;

        public int ContractId;
        public int Take;
        public int Skip;
        public DateTime DateBegin;
        public DateTime DateEnd;
        public int SortType;
        public int Size;

        public DateTime? DateFrom;
        public DateTime? DateTo;
        public decimal BeginRest;
        public decimal EndRest;

        public AccountStatementData()
        {
            // The JObject constructor chains to this one, so Operations is an empty list rather
            // than null when src is null or the operations path is missing.
            Operations = new List<AccountStatementOperationData>();
        }

        public AccountStatementData(JObject src) : this()
        {
            if (src == null)
                return;
            
            var debugInfo = src.SelectObject("SystemInfo.Data.Properties");
            ContractId = debugInfo.GetOrDefault("contractId", -1);
            Take = debugInfo.GetOrDefault("take", 0);
            Skip = debugInfo.GetOrDefault("skip", 0);
            SortType = debugInfo.GetOrDefault("sortType", 0);
            Size = debugInfo.GetOrDefault("size", 0);
            DateFrom = debugInfo.GetOrDefault<DateTime?>("dateFrom", null);
            DateTo = debugInfo.GetOrDefault<DateTime?>("dateTo", null);
            BeginRest = debugInfo.GetOrDefault("beginRest", 0M);
            EndRest = debugInfo.GetOrDefault("endRest", 0M);
            // Both rests are stored with their sign flipped: a beginRest of -1500 becomes 1500,
            // and 200 becomes -200.
            BeginRest = BeginRest * -1;
            EndRest = EndRest * -1;

            var operationsJson = src.SelectObject("Data.InnerData.Data");
            if (operationsJson == null)
                return;
            // A child whose value is not a JObject is passed on as null, and the operation
            // constructor then returns early, so the list still gets an entry with default fields
            // and empty Details.
            foreach (var operationJson in operationsJson)
                Operations.Add(new AccountStatementOperationData(operationJson.Value as JObject));
        }
    }
}
