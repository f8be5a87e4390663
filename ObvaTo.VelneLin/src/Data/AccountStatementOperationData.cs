/*
 * Parses one statement operation in two steps. The pairs under InnerData.Data.Details.Properties
 * go into Details. Then the scalar fields are read from Properties. The steps are independent, so
 * Details is filled even when Properties is missing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class AccountStatementOperationData
    {
        public DateTime RegDate;
        public DateTime? CommitDate;
        public decimal Sum;
        public string Description;
        public string Reference;
        public string MCCName;
        public string MCCColor;
        public string Picture;
        public string MCCImage;
        public string Address;
        public int CatalogId;
        public int Status;
        public bool IsSbp;

        public Dictionary<string, string> Details;

        /// <summary>
        /// Private, so it runs only through this() from the JObject constructor; it keeps Details
        /// from ever being null, even when src is null.
        /// </summary>
        private AccountStatementOperationData()
        {
            Details = new Dictionary<string, string>();
        }

        public AccountStatementOperationData(JObject src) : this()
        {
            if (src == null)
                return;

            // Детали операции
            var propsSrc = src.SelectObject("InnerData.Data.Details.Properties");
            if (propsSrc != null)
            {
                foreach (var jDetails in propsSrc)
                {
                    // JObject property names are unique, so Add does not meet a duplicate key
                    // here.
                    Details.Add(jDetails.Key, propsSrc.GetOrDefault(jDetails.Key,string.Empty));
                }
            }

            // Доп настройки
            var src1 = src.SelectObject("Properties");
            if (src1 == null)
                return;

            // RegDate falls back to DateTime.MinValue when absent, while CommitDate falls back to
            // null.
            RegDate = src1.GetOrDefault("RegDate", DateTime.MinValue);
            CommitDate = src1.GetOrDefault<DateTime?>("CommitDate", null);
            Sum = src1.GetOrDefault("Sum", 0.0M);
            Description = src1.GetOrDefault("Description", string.Empty);
            Reference = src1.GetOrDefault("Reference", string.Empty);
            MCCName = src1.GetOrDefault("MCCName", string.Empty);
            MCCColor = src1.GetOrDefault("MCCColor", string.Empty);
            Picture = src1.GetOrDefault("Picture", string.Empty); 
            Address = src1.GetOrDefault("Address", string.Empty);
            // A non-empty Picture wins. With Picture "a.png", MCCImage is "a.png". With Picture
            // empty, MCCImage takes MCCImageUrl, or the empty default.
            MCCImage = String.IsNullOrEmpty(Picture)?src1.GetOrDefault("MCCImageUrl", string.Empty):Picture;
            CatalogId = src1.GetOrDefault("CatalogId", 0);
            Status = src1.GetOrDefault("Status", 0);
            IsSbp = src1.GetOrDefault("IsSbp", false);

        }
    }
}
