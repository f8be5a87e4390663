/*
 * Reads the cashback currency and selected category, then totals the Sum of every indexed entry
 * under InnerData.Data.
 */
using Newtonsoft.Json.Linq;

using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class CashBackData
    {
        public string SelectedCategory;
        public string CurrencyCharCode;
        public decimal FullIncomeCashBack;

        public CashBackData(JObject src)
        {
            FullIncomeCashBack = default;
            
            if (src == null)
                return;

            var currentProperty = src.SelectObject("$.Properties");

            CurrencyCharCode = currentProperty.GetOrDefault("CurrencyCharCode", string.Empty);
            SelectedCategory = currentProperty.GetOrDefault("SelectedCategory", string.Empty);

            var i = 0;
            // Indexes are read as 0, 1, 2 and so on until SelectObject returns null, so a gap ends
            // the total. For example, sums of 10.5, missing and 4 at indexes 0 to 2 give 14.5, and
            // the loop stops at index 3.
            do
            {
                currentProperty = src.SelectObject($"$.InnerData.Data.{i}.Properties");
                if (currentProperty != null)
                {
                    var sum = currentProperty.GetOrDefault<decimal?>("Sum");
                    FullIncomeCashBack += sum.HasValue ? sum.Value : decimal.Zero;
                    
                    i++;
                }
            }
            while (currentProperty != null);
        }
    }
}
