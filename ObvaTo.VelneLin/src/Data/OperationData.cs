/*
 * Holds one account operation read from a JSON object, with each key falling back to a default
 * when absent. The identifier has a second source under SystemInfo, and image links go through
 * BankClientService.PrepareHttpLink. The currency symbol is derived on demand rather than stored.
 */
using System;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class OperationData
    {
        public int Id;
        public RequestsStates RequestState;
        public string RequestStateRem;
        public string ContractAlias;
        public DateTime Date;
        public string Description;
        public string DenialRequest;
        public string Currency;
        public decimal Sum;
        public string Picture;
        public string BigImage;
        public string Category;
        public bool IsRespondentActive;
        public bool IsRespondentDirect;
        public string ReferenceId;
        public string RequestName;

        /// <summary>
        /// Recomputed on each read from the current Currency code through
        /// ContractData.CurrencyCharCodeToSymbol, so changing Currency changes the symbol.
        /// </summary>
        public string CurrencySymbol {
            get {
                return ContractData.CurrencyCharCodeToSymbol (Currency);
            }
        }

        public OperationData()
        {}

        public OperationData(JObject src)
        {
            // A null source leaves every field at its CLR default, so the strings are null.
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", 0);
            // A missing or zero top-level Id falls back to SystemInfo.OperationId. If that node is
            // absent too, Id stays 0.
            if (Id == 0)
            {
                var ssrc = src.SelectObject("SystemInfo");
                if (ssrc != null)
                    Id = ssrc.GetOrDefault("OperationId", 0);
            }
            Category = src.GetOrDefault("CategoryName", string.Empty);
            // The integer is cast straight to RequestsStates, so a number with no named member is
            // still stored as it is.
            RequestState = (RequestsStates)src.GetOrDefault("RequestState", 0);
            RequestStateRem = src.GetOrDefault("RequestStateRem", string.Empty);
            ContractAlias = src.GetOrDefault("ContractAlias", string.Empty);
            Date = src.GetOrDefault("Date", DateTime.MinValue);
            Description = src.GetOrDefault("Description", string.Empty);
            DenialRequest = src.GetOrDefault("DenialRequest", string.Empty);
            Currency = src.GetOrDefault("Currency", string.Empty);
            Sum = src.GetOrDefault("Sum", 0.0m);
            Picture = BankClientService.PrepareHttpLink(src.GetOrDefault("Picture", string.Empty));
            BigImage = BankClientService.PrepareHttpLink(src.GetOrDefault("BigImage", string.Empty));
            IsRespondentActive = src.GetOrDefault("IsRespondentActive", false);
            IsRespondentDirect = src.GetOrDefault("IsRespondentDirect", false);
            ReferenceId = src.GetOrDefault("ReferenceId", string.Empty);
            RequestName = src.GetOrDefault("RequestName", string.Empty);
        }
    }
}
