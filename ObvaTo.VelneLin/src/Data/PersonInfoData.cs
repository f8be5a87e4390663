/*
 * Builds a user profile from a JSON object, normalising the letter case of the three name parts
 * and unpacking custom fields that arrive as an XML string. FIO joins the name parts for display,
 * and Clear wipes the identity and contact fields. GetCustomField searches the parsed list by
 * name.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class PersonInfoData
    {
        public string Login;
        public string Alias;
        public string Surname;
        public string Name;
        public string Patronymic;
        public string EMail;
        public string MobileTel;
        public int Id;
        public string ReferenceId;
        public int AccessRole;
        public string Snils;
        public string Inn;
        public string MainDocNumber;
        public string RegAddress;
        public int Mode;
        public bool EnableSbpIn;
        public bool EnableSbpOut;
        public bool SbpAccept;
        public DateTime? AcceptedRulesTime;
        public DateTime? AcceptedKDBOTime;
        public string DefaultInAccount;
        public string DefaultOutAccount;
        public int? SmsPacketId;
        public string Avatar;
        public bool IsRestHidden;
        public bool VIP;
        public bool NeedSetPush;
        public List<CustomField> CustomFields;

        public PersonInfoData() {
            CustomFields = new List<CustomField>();
        }

        public PersonInfoData(JObject src)
        {
            // A null source returns at once, leaving every field at its CLR default.
            if (src == null)
                return;
            
            Login = src.GetOrDefault ("Login", string.Empty);
            Alias = src.GetOrDefault ("Alias", string.Empty);
            Surname = CorrectFIO(src.GetOrDefault ("Surname", string.Empty));
            Name = CorrectFIO(src.GetOrDefault ("Name", string.Empty));
            // The patronymic is read from the SecondName key.
            Patronymic = CorrectFIO(src.GetOrDefault ("SecondName", string.Empty));
            EMail = src.GetOrDefault ("EMail", string.Empty);
            MobileTel = src.GetOrDefault ("MobileTel", string.Empty);
            Id = src.GetOrDefault ("Id", 0);
            ReferenceId = src.GetOrDefault ("ReferenceId", string.Empty);
            AccessRole = src.GetOrDefault ("AccessRole", 0);
            Snils = src.GetOrDefault ("Snils", string.Empty);
            Inn = src.GetOrDefault ("Inn", string.Empty);
            // An INN given as "0" is stored as empty, so it reads the same as a missing INN.
            if (Inn == "0")
                Inn = string.Empty;
            MainDocNumber = src.GetOrDefault ("MainDocNumber", string.Empty);
            RegAddress = src.GetOrDefault ("RegAddress", string.Empty);
            Mode = src.GetOrDefault ("Mode", 0);
            EnableSbpIn = src.GetOrDefault ("EnableSbpIn", false);
            EnableSbpOut = src.GetOrDefault ("EnableSbpOut", false);
            SbpAccept = src.GetOrDefault ("SbpAccept", false);
            // The two acceptance times and SmsPacketId default to null, so a missing key can be
            // told apart from a real value.
            AcceptedRulesTime = src.GetOrDefault ("AcceptedRulesTime", (DateTime?)null);
            AcceptedKDBOTime = src.GetOrDefault ("AcceptedKDBOTime", (DateTime?)null);
            DefaultInAccount = src.GetOrDefault ("DefaultInAccount", string.Empty);
            DefaultOutAccount = src.GetOrDefault ("DefaultOutAccount", string.Empty);
            SmsPacketId = src.GetOrDefault ("SmsPacketId", (int?)null);
            VIP = src.GetOrDefault ("VIP", false);
            Avatar = src.GetOrDefault ("Avatar", String.Empty);
            IsRestHidden = src.GetOrDefault ("IsRestHidden", false);
            NeedSetPush = src.GetOrDefault ("NeedSetPush", false);
            // Custom fields arrive as XML text with a Fields root holding Field elements, whose
            // name, title and value attributes fill each CustomField. A missing attribute gives
            // null, and blank text gives an empty list. Malformed XML makes XDocument.Parse throw.
            string cfs = src.GetOrDefault ("CustomFields", string.Empty);
            CustomFields = new List<CustomField> ();
            if (!string.IsNullOrWhiteSpace(cfs)) {
                var cfsXml = XDocument.Parse (cfs);
                foreach (var el in cfsXml.Elements ("Fields").Elements ("Field"))
                    CustomFields.Add (new CustomField (
                        el.Attribute("name")?.Value,
                        el.Attribute("title")?.Value,
                        el.Attribute("value")?.Value));
            }
        }

        /// <summary>
        /// Leaves a name that already mixes upper and lower case as it is. Otherwise it capitalises
        /// the first letter and lowercases the rest: "ABC" and "abc" become "Abc", "XyZ" stays, a
        /// single "a" becomes "A", and blank input gives an empty string.
        /// </summary>
        private string CorrectFIO(string src){
            if (string.IsNullOrWhiteSpace (src))
                return string.Empty;
            if (src.Length == 1)
                return src.ToUpperInvariant ();
            if (src.Any (Char.IsUpper))
            {
                if (src.Any (Char.IsLower))
                    return src;
            }
            return src.Substring(0,1).ToUpperInvariant() + src.ToLowerInvariant ().Substring (1);
        }

        /// <summary>
        /// Surname and name are always joined by a space, even if either is empty. The patronymic
        /// is appended only when it is not blank.
        /// </summary>
        public string FIO {
            get {
                return Surname + " " + Name + (string.IsNullOrWhiteSpace(Patronymic) ? string.Empty : " " + Patronymic);
            }
        }

        /// <summary>
        /// Resets login, alias, name parts, contacts, Id, ReferenceId and AccessRole. The remaining
        /// fields keep their values.
        /// </summary>
        public void Clear()
        {
            Login = string.Empty;
            Alias = string.Empty;
            Surname = string.Empty;
            Name = string.Empty;
            Patronymic = string.Empty;
            EMail = string.Empty;
            MobileTel = string.Empty;
            Id = 0;
            ReferenceId = string.Empty;
            AccessRole = 0;
        }

        /// <summary>
        /// Returns the first field whose name matches exactly, including case, or null when none
        /// does.
        /// </summary>
        public CustomField GetCustomField (string name) {
            foreach (var cf in CustomFields) {
                if (cf.Name == name)
                    return cf;
            }
            return null;
        }
    }
}
