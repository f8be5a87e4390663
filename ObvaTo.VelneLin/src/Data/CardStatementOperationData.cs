/*
 * Maps one statement operation's JSON properties onto fields, using empty strings, zero or
 * DateTime.MinValue as fallbacks. It also passes the image link through PrepareHttpLink and
 * adjusts one RegDate value.
 */
using System;

using Newtonsoft.Json.Linq;

using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class CardStatementOperationData
    {
        public string RegDate;
        public DateTime CommitTime;
        public string AuthCode;
        public string UniqueID;
        public string PAN;
        public decimal Sum;
        public decimal FeeSum;
        public decimal TransSum;
        public string TransCurCode;
        public string MCC;
        public string MCCDesc;
        public string MCCImageUrl;
        public string MCCName;
        public string MCCColor;
        public string Description;
        public string Address;
        public string ApprovalCode;
        public int Status;
        public decimal Cashback;

        /// <summary>
        /// With a null source every field keeps its default, so strings stay null rather than empty
        /// and CommitTime is DateTime.MinValue.
        /// </summary>
        public CardStatementOperationData(JObject src)
        {
            if (src == null)
                return;

            AuthCode = src.GetOrDefault("AuthCode", string.Empty);
            CommitTime = src.GetOrDefault("CommitTime", DateTime.MinValue);
            Description = src.GetOrDefault("Description", string.Empty);
            FeeSum = src.GetOrDefault("FeeSum", decimal.Zero);
            MCC = src.GetOrDefault("MCC", string.Empty);
            MCCName = src.GetOrDefault("MCCName", string.Empty);
            // The raw URL passes through BankClientService.PrepareHttpLink before it is stored,
            // the same step catalog pictures go through.
            MCCImageUrl = BankClientService.PrepareHttpLink(src.GetOrDefault("MCCImageUrl", string.Empty));
            MCCColor = src.GetOrDefault("MCCColor", string.Empty);
            RegDate = src.GetOrDefault("RegDate", string.Empty);
            // Only this exact text gets a leading space; any other RegDate, including an empty
            // one, is stored as received.
            if (RegDate == "На исполнении")
                RegDate = " " + RegDate;
            Sum = src.GetOrDefault("Sum", decimal.Zero);
            TransCurCode = src.GetOrDefault("TransCurCode", string.Empty);
            TransSum = src.GetOrDefault("TransSum", decimal.Zero);
            UniqueID = src.GetOrDefault("UniqueID", string.Empty);
            Address = src.GetOrDefault("Address", string.Empty);
            PAN = src.GetOrDefault("PAN", string.Empty);
            ApprovalCode = src.GetOrDefault("ApprovalCode", string.Empty);
            // Status is kept as a raw integer, 0 when absent; no enum mapping is applied here.
            Status = src.GetOrDefault("Status", 0);
            Cashback = src.GetOrDefault("Cashback", decimal.Zero);
        }
    }
}
