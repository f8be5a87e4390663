/*
 * Holds a person's email address, mobile number, Snils and the two verification flags, read from a
 * JSON object with empty strings and false as defaults for missing keys.
 */
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class PersonContractInfoData
    {
        public string EMail;
        public string MobileTel;
        public string Snils;
        public bool MailVerification;
        public bool PhoneVerification;

        public PersonContractInfoData()
        { }

        public PersonContractInfoData(JObject src)
        {
            // With a null source every field keeps its CLR default, so the strings are null, not
            // empty.
            if (src == null)
                return;
            
            EMail = src.GetOrDefault ("EMail", string.Empty);
            MobileTel = src.GetOrDefault ("MobileTel", string.Empty);
            Snils = src.GetOrDefault ("Snils", string.Empty);
            MailVerification = src.GetOrDefault ("MailVerification", false);
            PhoneVerification = src.GetOrDefault ("PhoneVerification", false);
        }
    }
}
