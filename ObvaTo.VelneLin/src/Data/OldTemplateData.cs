/*
 * Builds a payment-template record from JSON whose amount and currency arrive as text. The
 * parameterless constructor sets every field to an empty or zero value, and the JSON constructor
 * chains to it, so a null source or a missing key still leaves those defaults.
 */
using Newtonsoft.Json.Linq;
using System.Globalization;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class OldTemplateData
    {
        public string TemplateName;
        public string VendorId;
        public string TemplateId;
        public decimal Sum;
        public string Contract;
        public int Curr;
        public bool NeedExecute;

        public OldTemplateData ()
        {
            TemplateName = string.Empty;
            VendorId = string.Empty;
            TemplateId = string.Empty;
            Sum = 0m;
            Contract = string.Empty;
            Curr = 0;
            NeedExecute = false;
        }

        public OldTemplateData (JObject src) : this()
        {
            if (src == null)
                return;

            TemplateName = src.GetOrDefault ("templateName", string.Empty);
            // Names longer than 33 characters are cut to the first 32 plus an ellipsis. A
            // 40-character name becomes 35 characters, while one of exactly 33 stays whole.
            if (TemplateName.Length > 33)
                TemplateName = TemplateName.Substring (0, 32) + "...";

            VendorId = src.GetOrDefault ("vendorId", string.Empty);
            TemplateId = src.GetOrDefault ("templateId", string.Empty);

            // Sum and curr arrive as strings and are parsed with the invariant culture, so a dot
            // is the decimal separator; text that does not parse yields 0.
            if (!decimal.TryParse (src.GetOrDefault ("sum", string.Empty), NumberStyles.Number, CultureInfo.InvariantCulture, out Sum))
                Sum = 0m;

            Contract = src.GetOrDefault ("contract", string.Empty);

            // Curr is parsed with the current culture, unlike Sum. Text that fails to parse leaves
            // 0.
            if (!int.TryParse (src.GetOrDefault ("curr", string.Empty), out Curr))
                Curr = 0;

            NeedExecute = src.GetOrDefault ("needExecute", false);
        }
    }
}
