/*
 * Builds a credit request view from a flat list of named custom fields, copying each known name
 * into its property as raw text. Only the status is converted, into a CreditRequestStates value;
 * the sum, period, rate and payment stay strings exactly as the fields hold them.
 */
using System;
using ObvaTo.VelneLin.Services;
using System.Collections.Generic;

namespace ObvaTo.VelneLin.Data
{
    public class CreditRequestData
    {
        public CreditRequestData(List<CustomField> customFields)
        {
            var f = GetCustomField(customFields, "RequestStatus");
            // RequestState is set only when the text parses as an enum member name or number; an
            // absent or unparsable status leaves the enum's default value.
            if (f != null && Enum.TryParse(f.Value, out CreditRequestStates res))
                this.RequestState = res;

            f = GetCustomField(customFields, "Summa");
            if (f != null)
                this.Summa = f.Value;

            f = GetCustomField(customFields, "Period");
            if (f != null)
                this.Period = f.Value;

            f = GetCustomField(customFields, "PercentRate");
            if (f != null)
                this.PercentRate = f.Value;

            f = GetCustomField(customFields, "Payment");
            if (f != null)
                this.Payment = f.Value;

            f = GetCustomField(customFields, "CancelCatId");
            if (f != null)
                this.CancelCatId = f.Value;

            f = GetCustomField(customFields, "AcceptCatId");
            if (f != null)
                this.AcceptCatId = f.Value;

            f = GetCustomField(customFields, "CreditType");
            if (f != null)
                this.CreditType = f.Value;
        }

        public string Summa { get; set; }

        public string Period { get; set; }

        public string PercentRate { get; set; }

        public CreditRequestStates RequestState { get; set; }

        public string Payment { get; set; }

        public string CancelCatId { get; set; }

        public string AcceptCatId { get; set; }

        public string CreditType { get; set; }

        /// <summary>
        /// Linear search with an ordinal, case-sensitive name comparison; the first match wins when
        /// names repeat, and null means no field has that name.
        /// </summary>
        public CustomField GetCustomField(List<CustomField> fields, string name)
        {
            foreach (var field in fields)
                if (field.Name == name)
                    return field;
            return null;
        }
    }
}
