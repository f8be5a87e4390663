/*
 * Builds a bank account's requisites from a JSON response: the JObject constructor looks up one
 * Properties object and copies ten string values from it into public fields, trimming each one.
 */
using System;
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;

namespace ObvaTo.VelneLin.Data
{
    public class AccountDetailData
    {
        public string BankName;
        public string Inn;
        public string Kpp;
        public string Rs;
        public string RecepientName;
        public string Ks;
        public string Bik;
        public string Info;
        public string QrUrl;
        public string CurrAccDetails;

        public AccountDetailData() { }

        /// <summary>
        /// When src is null or the Data.InnerData.Data.0.Properties path yields null, the
        /// constructor returns early and every field stays null, as after the parameterless
        /// constructor.
        /// </summary>
        public AccountDetailData(JObject src)
        {
            if (src == null)
                return;

            var src1 = src.SelectObject("Data.InnerData.Data.0.Properties");
            if (src1 == null)
                return;

            this.BankName = src1.GetOrDefault("BankName",string.Empty).Trim();
            this.Inn = src1.GetOrDefault("Inn", string.Empty).Trim();
            this.Kpp = src1.GetOrDefault("Kpp", string.Empty).Trim();
            this.Rs = src1.GetOrDefault("Rs", string.Empty).Trim();
            this.RecepientName = src1.GetOrDefault("RecepientName", string.Empty).Trim();
            this.Ks = src1.GetOrDefault("Ks", string.Empty).Trim();
            this.Bik = src1.GetOrDefault("Bik", string.Empty).Trim();
            this.Info = src1.GetOrDefault("Info", string.Empty).Trim();
            // QrUrl is the only field also passed through BankClientService.PrepareHttpLink, after
            // trimming.
            this.QrUrl = BankClientService.PrepareHttpLink(src1.GetOrDefault("QrUrl", string.Empty).Trim());
            this.CurrAccDetails = src1.GetOrDefault("CurrAccDetails", string.Empty).Trim();
        }
    }
}
