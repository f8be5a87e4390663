/*
 * Gathers one operation request from a nested JSON response into flat lists and dictionaries, and
 * lets the caller edit its property list before comparing it. The JSON constructor first runs the
 * parameterless one so every collection exists. It then reads template settings and state from
 * SystemInfo and the entered properties from Data.Properties. Side tables such as views, filters,
 * errors, verification details, list values, document files and numbered objects come from their
 * own paths. Keys, Values and Types are parallel lists that SetProperty keeps index-aligned, and
 * GetPropertyValue reads through the same index.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class OperationRequestData
    {
        public string RespondentCode;
        public int OperationId;
        public int TemplateId;
        public string TemplateName;
        public string AssignProperty;
        public string VerificationCode;
        public bool NeedConfirm;
        public bool NeedInfoBeforeExecute;
        public bool NeedCompletePrepare;
        public string NextButtonCaption;
        public string NeedAcceptUri;
        public string NeedAcceptMessage;
        public RequestsStates RequestState;
        public string Description;
        public String Caption;
        public string ClientTime;
        public string Picture;
        public string BigImage;
        public List <string> Keys;
        public List <string> Values;
        public List <string> Types;
        public Dictionary<string,DeclarationPropertiesViews> Views;
        public Dictionary <string, string> PrepareData;
        public Dictionary <string, int> Filters;
        public Dictionary <string, string> Errors;
        public Dictionary <string, string> ListDefaults;
        public Dictionary <string, string> AssignDescription;
        public Dictionary <string, string> Details;
        public string Message;
        public Dictionary<string, Dictionary<string,string>> ListValues;
        public Dictionary<int, DocumentFileData> DocumentFiles;
        /// <summary>
        /// Built anew from ObjectsDictionary on each read, so adding to or removing from the
        /// returned list does not reach the dictionary. The inner dictionaries are the same
        /// objects, though.
        /// </summary>
        public List<Dictionary<string,string>> ListObjects {
            get {
                return ObjectsDictionary.Values.ToList();
            }
        }
        public Dictionary<int,Dictionary<string,string>> ObjectsDictionary;
        public Dictionary<int,Dictionary<string,string>> ServerCommandData;
        public OperationData OperationData;

        public OperationRequestData()
        {
            Keys = new List <string> ();
            Values = new List <string> ();
            Types = new List <string> ();
            // Stamps the local time of construction in year-month-day, 24-hour form. It is not
            // refreshed later.
            ClientTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Views = new Dictionary<string, DeclarationPropertiesViews> ();
            PrepareData = new Dictionary <string, string> ();
            Filters = new Dictionary <string, int> ();
            Errors = new Dictionary <string, string> ();
            Details = new Dictionary <string,string> ();
            ListDefaults = new Dictionary <string,string> ();
            ListValues = new Dictionary<string, Dictionary<string,string>> ();
            DocumentFiles = new Dictionary <int, DocumentFileData> ();
            AssignDescription = new Dictionary <string,string> ();
            ObjectsDictionary = new Dictionary <int,Dictionary<string,string>> ();
            ServerCommandData = new Dictionary <int,Dictionary<string,string>> ();
            TemplateName = string.Empty;
            Message = string.Empty;
            // OperationData starts as an empty instance rather than null, so a request built
            // without JSON can still be read through it.
            OperationData = new OperationData ();
        }

        public OperationRequestData(JObject src) : this ()
        {
            if (src == null)
                return;

            var systemInfo = src.SelectObject ("SystemInfo");
            // Template fields, state, verification data, errors, list values and document files
            // are all looked up below SystemInfo. The entered properties, views, prepare data,
            // filters and numbered objects sit below the top-level Data node.
            OperationId = systemInfo.GetOrDefault ("OperationId", 0);

            var obdSrc = src.SelectObject("Data.InnerData.Data.OperationData.Properties");
            OperationData = new OperationData(obdSrc);
            RespondentCode = src.GetOrDefault ("Name", string.Empty);

            var templSrc = systemInfo.SelectObject ("Data.Properties");
            TemplateId = templSrc.GetOrDefault ("templateId", 0);
            TemplateName = templSrc.GetOrDefault ("templateName", string.Empty);
            // NeedCompletePrepare defaults to true when the key is missing, unlike the other flags
            // here, which default to false.
            NeedCompletePrepare = templSrc.GetOrDefault ("NeedCompletePrepare", true);
            NeedInfoBeforeExecute = templSrc.GetOrDefault ("OperationInfoExt", false);
            NextButtonCaption = templSrc.GetOrDefault ("NextButtonCaption", string.Empty);
            NeedAcceptUri = templSrc.GetOrDefault ("NeedAcceptUri", string.Empty);
            NeedAcceptMessage = templSrc.GetOrDefault ("NeedAcceptMessage", string.Empty);
            JToken discard;
            // A Confirm key, matched without regard to case and holding a non-null value, wins.
            // Otherwise NeedConfirm is the negation of NotConfirm, so a template with neither key
            // requires confirmation.
            if (templSrc.TryGetValue ("Confirm", StringComparison.OrdinalIgnoreCase, out discard) && discard.Type != JTokenType.Null)
                NeedConfirm = templSrc.GetOrDefault ("Confirm", false);
            else
                NeedConfirm = !templSrc.GetOrDefault ("NotConfirm", false);
            
            Description = templSrc.GetOrDefault ("description", string.Empty);
            Message = templSrc.GetOrDefault ("message", string.Empty);

            var verPropSrc = systemInfo.SelectObject ("Data.InnerData.Data.VerificationData.InnerData.Data.Header.Properties");
            // The caption from the verification header is preferred. When that node is missing or
            // its caption is blank, the template's own Caption is used.
            Caption = verPropSrc != null ? verPropSrc.GetOrDefault ("Caption", string.Empty) : null;
            if (String.IsNullOrWhiteSpace (Caption))
                Caption = templSrc.GetOrDefault ("Caption", string.Empty);
            
            Picture = BankClientService.PrepareHttpLink(templSrc.GetOrDefault ("Picture", string.Empty));
            BigImage = BankClientService.PrepareHttpLink(templSrc.GetOrDefault ("BigImage", string.Empty));

            // Cast directly from the integer State, with no check that it names a RequestsStates
            // member.
            RequestState = (RequestsStates)systemInfo.GetOrDefault ("State", 0);

            // Each property adds one key and its value text at the same index. Types is not filled
            // here, so it stays shorter than Keys until SetProperty pads it.
            foreach (var prop in src.SelectObject ("Data.Properties"))
            {
                Keys.Add (prop.Key);
                Values.Add (prop.Value.ToString ());
            }

            var views = src.SelectObject ("Data.InnerData.Data.views.Properties");
            if (views != null) {
                foreach (var prop in views) {
                    // Each view value is read as an integer with 0 as the default and then cast to
                    // DeclarationPropertiesViews.
                    Views.Add (prop.Key, (DeclarationPropertiesViews)views.GetOrDefault (prop.Key, 0));
                }
            }

            var prepSrc = src.SelectObject ("Data.InnerData.Data.PrepareData.Properties");
            if (prepSrc != null)
                foreach (var prop in prepSrc)
                    PrepareData.Add (prop.Key, prepSrc.GetOrDefault (prop.Key, (string)null));

            var filtersSrc = src.SelectObject ("Data.InnerData.Data.filters.Properties");
            if (filtersSrc != null)
                foreach (var prop in filtersSrc)
                    Filters.Add (prop.Key, filtersSrc.GetOrDefault (prop.Key, 0));

            var errObj = src.SelectObject("SystemInfo.Data.InnerData.Data.errors.Properties");
            if (errObj != null)
                foreach (var prop in errObj)
                    Errors.Add (prop.Key, errObj.GetOrDefault(prop.Key, string.Empty));

            var verSrc = systemInfo.SelectObject ("Data.InnerData.Data.VerificationData.Properties");
            if (verSrc != null)
            {
                foreach (var prop in verSrc)
                {
                    string propVal = verSrc.GetOrDefault (prop.Key, string.Empty);
                    // Values longer than three characters that end in RUR, USD or EUR, in any
                    // case, have that code replaced by its symbol. A value ending in "usd" keeps
                    // its number part and gains the symbol from
                    // ContractData.CurrencyCharCodeToSymbol. A bare "USD" is exactly three
                    // characters and stays as it is.
                    if (propVal.Length > 3)
                    {
                        var currVal = propVal.Substring (propVal.Length - 3, 3).ToUpper ();
                        if (currVal == "RUR" || currVal == "USD" || currVal == "EUR")
                            propVal = propVal.Substring (0, propVal.Length - 3) + ContractData.CurrencyCharCodeToSymbol (currVal);
                    }
                    Details.Add (prop.Key, propVal);
                }
            }

            var dsObj = src.SelectObject("Data.InnerData.Data.listDefaults.Properties");
            if (dsObj != null)
                foreach (var prop in dsObj)
                    ListDefaults.Add (prop.Key, dsObj.GetOrDefault(prop.Key, string.Empty));

            var descrObj = src.SelectObject("Data.InnerData.Data.description.Properties");
            if (descrObj != null)
                foreach (var prop in descrObj)
                    AssignDescription.Add (prop.Key, descrObj.GetOrDefault(prop.Key, string.Empty));

            var listValsObj = src.SelectObject("SystemInfo.Data.InnerData.Data.listValues.InnerData.Data");
            if (listValsObj != null)
                foreach (var prop in listValsObj)
                {
                    // Only children that are objects with a Properties node become entries. Each
                    // entry is keyed by its JSON property name and holds that node's keys and
                    // string values.
                    var nextObj = prop.Value as JObject;
                    if (nextObj != null)
                    {
                        var nextProp = nextObj.SelectObject("Properties");
                        if (nextProp != null)
                        {
                            var kvp = new Dictionary<string,string> ();
                            foreach (var prop2 in nextProp)
                                kvp.Add (prop2.Key, nextProp.GetOrDefault(prop2.Key, string.Empty));
                            ListValues.Add (prop.Key, kvp);
                        }
                    }
                }

            var docFilesObj = src.SelectObject("SystemInfo.Data.InnerData.Data.DocumentFiles.InnerData.Data");
            if (docFilesObj != null)
                foreach (var prop in docFilesObj)
                {
                    var nextObj = prop.Value as JObject;
                    if (nextObj != null)
                    {
                        var nextProp = nextObj.SelectObject("Properties");
                        if (nextProp != null)
                        {
                            var dfd = new DocumentFileData (nextProp);
                            // Entries are keyed by the Id the file record reports, so two files
                            // with the same Id make Dictionary.Add throw.
                            DocumentFiles.Add (dfd.Id, dfd);
                        }
                    }
                }
            // Objects are read at consecutive numeric keys 0, 1, 2 and so on until the first
            // missing index. With nodes 0, 1 and 3, only 0 and 1 are loaded.
            for (int i = 0 ;; ++i) {
                var objsSrc = src.SelectObject ("Data.InnerData.Data." + i + ".Properties");
                if (objsSrc == null)
                    break;
                var attrDict = new Dictionary<string, string> ();
                foreach (var prop in objsSrc)
                    attrDict.Add (prop.Key, objsSrc.GetOrDefault (prop.Key, string.Empty));
                ObjectsDictionary.Add (i, attrDict);

                // Command data is optional per object. ServerCommandData gets an entry only for
                // indices that carry a CommandData node, so its keys can skip numbers that
                // ObjectsDictionary has.
                var cmdObjsSrc = src.SelectObject ("Data.InnerData.Data." + i + ".InnerData.Data.CommandData.Properties");
                if (cmdObjsSrc != null) {
                    var cmdAttrDict = new Dictionary<string, string> ();
                    foreach (var prop in cmdObjsSrc)
                        cmdAttrDict.Add (prop.Key, cmdObjsSrc.GetOrDefault (prop.Key, string.Empty));
                    ServerCommandData.Add (i, cmdAttrDict);
                }
            }
        }

        /// <summary>
        /// Finds the first matching key and returns the value at the same index. An unknown key
        /// returns an empty string rather than null.
        /// </summary>
        public string GetPropertyValue(string key)
        {
            int n = Keys.IndexOf (key);
            if (n < 0)
                return string.Empty;
            return Values [n];
        }

        public void SetProperty(string key, string value, DeclarationPropertiesTypes type)
        {
            // A null, empty or whitespace key is ignored and no list is changed.
            if (String.IsNullOrWhiteSpace (key))
            {
                return;
            }
            int n = Keys.IndexOf (key);
            // Keys loaded from JSON received no type, so each of them is given "String" here. A
            // key whose type this method has set keeps that type.
            while (Types.Count < Keys.Count)
                Types.Add ("String");
            if (n >= 0) {
                Values [n] = value;
                // Types is padded above to the length of Keys, so keys loaded from JSON are
                // indexed safely.
                Types[n] = PropertyTypeToString(type);
            }
            else {
                // A new key is appended to all three lists together, keeping them the same length.
                Keys.Add (key);
                Values.Add (value);
                Types.Add(PropertyTypeToString(type));
            }
        }

        /// <summary>
        /// Maps a property type to the name stored in Types. UserAccount and any value without its
        /// own case both become "String".
        /// </summary>
        public static string PropertyTypeToString(DeclarationPropertiesTypes type)
        {
            string propType = string.Empty;
            switch (type) {
            case DeclarationPropertiesTypes.Int: 
                propType = "Int";
                break;
            case DeclarationPropertiesTypes.Decimal: 
                propType = "Decimal";
                break;
            case DeclarationPropertiesTypes.DateTime: 
                propType = "DateTime";
                break;
            case DeclarationPropertiesTypes.Boolean: 
                propType = "Boolean";
                break;
            case DeclarationPropertiesTypes.UserAccount: 
                propType = "String";
                break;
            default:
                propType = "String";
                break; 
            }
            return propType;
        }

        /// <summary>
        /// Compares only the Values lists, element by element and in order, ignoring keys and
        /// types. Two requests whose values match position for position count as equal even when
        /// their keys differ.
        /// </summary>
        public static bool CompareValues (OperationRequestData first, OperationRequestData second)
        {
            if (first.Values.SequenceEqual (second.Values)) {
                return true;
            }
            return false;
        }
    }
}
