/*
 * Groups deposit products from a response into a dictionary keyed by a composite string. The root
 * Properties.groupKey lists, separated by '|', which product properties form the key, and each
 * product's values for them are joined with '|' in the same order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class DepositData
    {
        public Dictionary<string, DepositKindData> DepositKinds;

        public DepositData()
        {
            this.DepositKinds = new Dictionary<string, DepositKindData>();
        }

        public DepositData(JObject src)
        {
            if (src == null)
                return;

            this.DepositKinds = new Dictionary<string, DepositKindData>();

            var properties = src.SelectObject("$.Properties");
            var groupKey = properties.GetOrDefault("groupKey", string.Empty);
            var dataObj = src.SelectObject("InnerData.Data");
            foreach (var j in dataObj)
            {
                var data = new DepositKindData((JObject)j.Value);

                var props = ((JObject)j.Value).SelectObject("$.Properties");
                var groupKeys = groupKey.Split('|');
                var sb = new StringBuilder();
                for (int i = 0; i < groupKeys.Length; i++)
                {
                    // A product lacking one of the named properties contributes an empty segment:
                    // groupKey 'currency|term' with currency 'USD' and no term gives the key
                    // 'USD|'.
                    sb.Append(props.GetOrDefault<string>(groupKeys[i], string.Empty));
                    if (i < groupKeys.Length - 1)
                        sb.Append("|");
                }
                // A later product with the same key replaces the earlier one.
                this.DepositKinds[sb.ToString()] = data;
            }
        }
    }
}
