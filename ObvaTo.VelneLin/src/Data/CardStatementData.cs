/*
 * Builds a card statement from a nested JSON response. Totals and balances come from
 * SystemInfo.Data.Properties, each operation comes from Data.InnerData.Data, and the currency code
 * comes from Data.Properties.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class CardStatementData
    {
        public int CardId;
        public int ContractId;
        public decimal CreditSum;
        public decimal DebitSum;
        public DateTime DateBegin;
        public DateTime DateEnd;
        public string Reference;
        public string CurrencyCharCode;

        /// <summary>
        /// Computed on every read from CurrencyCharCode, so it follows any later change to that
        /// field.
        /// </summary>
        public string CurrencySymbol => ContractData.CurrencyCharCodeToSymbol(CurrencyCharCode);

        public decimal RestIn;
        public decimal RestOut;
        public int Size;
        public int Skip;
        public int SortType;
        public int Take;

        public List<CardStatementOperationData> Operations;

        /// <summary>
        /// The list is created here so both constructors leave Operations non-null, even when the
        /// JObject constructor returns early on a null source.
        /// </summary>
        public CardStatementData()
        {
            Operations = new List<CardStatementOperationData>();
        }

        /// <summary>
        /// Only CardId, the sums, Reference, the rests, Size, Operations and CurrencyCharCode are
        /// filled. ContractId, the dates, Skip, SortType and Take keep their defaults.
        /// </summary>
        public CardStatementData(JObject src) : this()
        {
            if (src == null)
                return;

            var statementData = src.SelectObject("SystemInfo.Data.Properties");
            CardId = statementData.GetOrDefault("cardId", 0);
            CreditSum = statementData.GetOrDefault("creditSum", decimal.Zero);
            DebitSum = statementData.GetOrDefault("debitSum", decimal.Zero);
            Reference = statementData.GetOrDefault("reference", string.Empty);
            RestIn = statementData.GetOrDefault("restIn", decimal.Zero);
            RestOut = statementData.GetOrDefault("restOut", decimal.Zero);
            Size = statementData.GetOrDefault("size", 0);

            var operations = src.SelectObject("Data.InnerData.Data");
            // Each entry's value is cast to JObject and its Properties object is parsed, so
            // operations keep the property order of the source object.
            foreach (var op in operations)
                Operations.Add(new CardStatementOperationData((op.Value as JObject).SelectObject("Properties")));

            var data = src.SelectObject("Data.Properties");
            CurrencyCharCode = data.GetOrDefault("currencyCharCode", string.Empty);
        }
    }
}
