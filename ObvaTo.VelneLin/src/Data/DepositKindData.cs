/*
 * Reads one deposit product from a JSON object: display and condition texts, identifiers, limits,
 * the rate and the feature flags from its Properties object, plus an initData map from
 * InnerData.Data.initData.Properties. Text values fall back to empty strings and flags to false,
 * while the operation id, priority and sum limits are nullable so an absent key stays null.
 */
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ObvaTo.VelneLin.Data
{
    public class DepositKindData
    {
        public Dictionary<string, string> InitData;
        public string Image;
        public string Name;
        public string Type;
        public string ShortName;
        public string Currency;
        public int? OperId;
        public string InterestPayProc;
        public string ExpOperations;
        public string DepReplenishment;
        public string EarlyDissolution;
        public string OperKey;
        public string DepositID;
        public int? Priority;
        public string Term;
        public ProductTermTypes TermKind;
        public decimal Rate;
        public string RateStr;
        public decimal? MinSum;
        public decimal? MaxSum;
        public string SpecialConditions;
        public string MinGuaranteedRate;
        public string EarlyReturnRate;
        public string ExtendingTerm;
        public string InformationExchange;
        public string OtherConditions;
        public bool IsReplenishment;
        public bool IsExpOperations;
        public bool IsEarlyDissolution;

        public DepositKindData()
        {
            InitData = new Dictionary<string, string>();
        }

        /// <summary>
        /// A null source returns at once, leaving every field, InitData included, at its type
        /// default.
        /// </summary>
        public DepositKindData(JObject src)
        {
            if (src == null)
                return;

            // The '$' prefix roots the path at this product's own object, so these are the
            // product's properties rather than the response's.
            var props = src.SelectObject("$.Properties");

            this.Image = Services.BankClientService.PrepareHttpLink(props.GetOrDefault("productImage", string.Empty));
            this.Name = props.GetOrDefault("name", string.Empty);
            this.Type = props.GetOrDefault("type", string.Empty);
            this.ShortName = props.GetOrDefault("shortName", string.Empty);
            // Currency is upper-cased with the current culture, so 'usd' becomes 'USD'.
            this.Currency = props.GetOrDefault("currency", string.Empty).ToUpper();
            this.OperKey = props.GetOrDefault("operKey", string.Empty);
            // OperId and Priority are nullable, so a product without them stays null instead of 0.
            this.OperId = props.GetOrDefault<int?>("operId");
            this.DepositID = props.GetOrDefault("depositID", string.Empty);
            this.Priority = props.GetOrDefault<int?>("priority");
            this.Term = props.GetOrDefault("term", string.Empty);
            // Rate stays 0 when the rate text fails to parse; the parse uses the invariant culture,
            // so a dot is the decimal separator. RateStr keeps the raw
            // text.
            this.RateStr = props.GetOrDefault("rate", string.Empty); decimal.TryParse(this.RateStr, NumberStyles.Number, CultureInfo.InvariantCulture, out this.Rate);
            // MinSum and MaxSum are null when absent, so a missing limit stays distinct from a
            // zero limit.
            this.MinSum = props.GetOrDefault<decimal?>("minSum");
            this.MaxSum = props.GetOrDefault<decimal?>("maxSum");
            this.MinGuaranteedRate = props.GetOrDefault("minGuaranteedRate", string.Empty);
            this.InterestPayProc = props.GetOrDefault("interestPayProc", string.Empty);
            this.ExpOperations = props.GetOrDefault("expOperations", string.Empty);
            this.DepReplenishment = props.GetOrDefault("depReplenishment", string.Empty);
            this.EarlyDissolution = props.GetOrDefault("earlyDissolution", string.Empty);
            this.SpecialConditions = props.GetOrDefault("specialConditions", string.Empty);
            this.EarlyReturnRate = props.GetOrDefault("earlyReturnRate", string.Empty);
            this.ExtendingTerm = props.GetOrDefault("extendingTerm", string.Empty);
            this.InformationExchange = props.GetOrDefault("informationExchange", string.Empty);
            this.OtherConditions = props.GetOrDefault("otherConditions", string.Empty);
            // The flags default to false and are read from their own keys, separately from the
            // text fields above such as DepReplenishment.
            this.IsReplenishment = props.GetOrDefault("isReplenishment", false);
            this.IsExpOperations = props.GetOrDefault("isExpOperations", false);
            this.IsEarlyDissolution = props.GetOrDefault("isEarlyDissolution", false);
            // termKind is read as an int with fallback 0 and cast to ProductTermTypes, so a
            // missing key gives the value 0.
            this.TermKind = (ProductTermTypes)props.GetOrDefault("termKind", 0);

            // If initData.Properties is missing, initDataObj is null and InitData is left empty.
            var initDataObj = src.SelectObject("$.InnerData.Data.initData.Properties");
            // The initData properties are serialised back to JSON text and deserialised into a
            // string map, one entry per property name.
            this.InitData = initDataObj == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(initDataObj.ToString());
        }
    }
}
