/*
 * Reads a credit product description from JSON: string settings from $.Properties, two flags
 * parsed from string values, and a string map from $.InnerData.Data.initData.Properties. Apart
 * from the two flags, every value stays a string, so term, sum and rate limits are not parsed as
 * numbers here.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class CreditData
    {
        public CreditData ()
        {
            InitData = new Dictionary<string, string>();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor. With a null src, every field, InitData
        /// included, keeps its type default of null or false.
        /// </summary>
        public CreditData (JObject src)
        {
            if (src == null)
                return;
            var p = src.SelectObject("$.Properties");
            string typeEns = p.GetOrDefault<string>("TypeEnsure", string.Empty);
            string typeInsurance = p.GetOrDefault<string>("TypeInsurance", string.Empty);
            // Only the exact lowercase strings "true" and "false" are recognized. "True", "1" or
            // an absent value leave the flag false.
            if (typeEns == "true")
                TypeEnsure = true;
            else if (typeEns == "false")
                TypeEnsure = false;
            if (typeInsurance == "true")
                TypeInsurance = true;
            else if (typeInsurance == "false")
                TypeInsurance = false;
            OperKey = p.GetOrDefault<string>("operKey", string.Empty);
            TypeID = p.GetOrDefault<string>("TypeID", string.Empty);
            TypeProduct = p.GetOrDefault<string>("TypeProduct", string.Empty);
            TypeName = p.GetOrDefault<string>("TypeName", string.Empty);
            TypeCurName = p.GetOrDefault<string>("TypeCurName", string.Empty);
            TypeRate = p.GetOrDefault<string>("TypeRate", string.Empty);
            TypeSalary = p.GetOrDefault<string>("TypeSalary", string.Empty);
            TypePlanPay = p.GetOrDefault<string>("TypePlanPay", string.Empty);
            TypeMinTerm = p.GetOrDefault<string>("TypeMinTerm", string.Empty);
            TypeMaxTerm = p.GetOrDefault<string>("TypeMaxTerm", string.Empty);
            TypeMinSum = p.GetOrDefault<string>("TypeMinSum", string.Empty);
            TypeMaxSum = p.GetOrDefault<string>("TypeMaxSum", string.Empty);
            TypeComment = p.GetOrDefault<string>("TypeComment", string.Empty);
            TypeProductName = p.GetOrDefault<string>("TypeProductName", string.Empty);
            OperId = p.GetOrDefault<string>("OperId", string.Empty);
            // The Properties object is turned back into JSON text and deserialized by Json.NET
            // into a string-to-string dictionary. The result replaces InitData rather than merging
            // into it.
            var initProps = src.SelectObject("$.InnerData.Data.initData.Properties");
            InitData = JsonConvert.DeserializeObject<Dictionary<string, string>>(initProps.ToString());
        }


        public Dictionary<string, string> InitData;
        public string TypeID;
        public string TypeProduct;
        public string TypeName;
        public string TypeCurName;
        public string TypeRate;
        public bool TypeEnsure;
        public bool TypeInsurance;
        public string TypeSalary;
        public string TypePlanPay;
        public string TypeMinTerm;
        public string TypeMaxTerm;
        public string TypeMinSum;
        public string TypeMaxSum;
        public string TypeComment;
        public string OperId;
        public string OperKey;
        public string TypeProductName;
    }
}
