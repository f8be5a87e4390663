/*
 * Parses one property element of the respondent XML into form field settings: type, visibility,
 * validation text, list values, images, colours and layout hints. Attributes are read as strings
 * and converted one by one, each with its own fallback when the text does not parse. ObjectsList
 * properties recurse into their subproperty elements with the same namespace manager and
 * description map. Image links go through BankClientService.PrepareHttpLink, and DeclarationData
 * later reads TabIndex and sets the phone flags.
 */
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Data
{
    public class DeclarationPropertyData
    {
        public string Name;
        public string Caption;
        public string Description;
        public DeclarationPropertiesTypes Type;
        public int[] DisplayRestModes;
        public string Default;
        public bool Required;
        public bool Assign;
        public int Size;
        public string Mask;
        public string Check;
        public string CheckMsg;
        public int Filter;
        public DeclarationPropertiesViews View;
        public string Error;
        public string ListType;
        public Dictionary<string, DeclarationPropertyValueData> Values;
        public bool Image;
        public string ActionImage;
        public bool Find;
        public string Logo;
        public bool IsCanContactPhone;
        public bool IsContactPhone;
        public string CurrencyFrom;
        public bool Multiline;
        public bool Password;
        public string Postfix;
        public string Text;
        public string Footer;
        public Color Color;
        public Color TextColor;
        public string Value;
        public TextStyles TextStyle;
        public List<DeclarationPropertyData> SubProperties;
        public string SubPropertyDisplayName;
        public int MaxObjectsCountInList;
        public int TabIndex;
        public bool IsAddress;
        public bool Accept;

        /// <summary>
        /// int.MaxValue marks a property whose mobileTabIndex attribute is absent or not an
        /// integer.
        /// </summary>
        public bool HasTabIndex
        {
            get
            {
                if (this.TabIndex == int.MaxValue)
                    return false;
                return true;
            }
        }

        public DeclarationPropertyData()
        {
            this.Values = new Dictionary<string, DeclarationPropertyValueData>();
        }
        /// <summary>
        /// A null node leaves only the empty Values dictionary set; Type then holds the enum's
        /// default value.
        /// </summary>
        public DeclarationPropertyData(XmlNode xn, XmlNamespaceManager xnm, Dictionary<string, string> dPropsDescr) : this()
        {
            if (xn == null)
                return;

            this.Name = xn.GetAttributeValue("name");
            this.Caption = xn.GetAttributeValue("caption");
            this.Default = xn.GetAttributeValue("default");
            this.Mask = xn.GetAttributeValue("mask");
            // Descriptions come from the map built over the description block, keyed by the name
            // attribute.
            if (dPropsDescr != null && dPropsDescr.ContainsKey(this.Name))
                this.Description = dPropsDescr[this.Name];


            // Type names are matched in lower case, so 'Int32' and 'int32' both give Int; any
            // unrecognised or empty name falls back to String.
            string xsTypeValue = xn.GetAttributeValue("type").ToLowerInvariant();
            switch (xsTypeValue)
            {
                case "int":
                case "int32":
                    this.Type = DeclarationPropertiesTypes.Int;
                    break;
                case "decimal":
                    this.Type = DeclarationPropertiesTypes.Decimal;
                    break;
                case "boolean":
                    this.Type = DeclarationPropertiesTypes.Boolean;
                    break;
                case "datetime":
                    this.Type = DeclarationPropertiesTypes.DateTime;
                    break;
                case "useraccount":
                    this.Type = DeclarationPropertiesTypes.UserAccount;
                    break;
                case "action":
                    this.Type = DeclarationPropertiesTypes.Action;
                    break;
                case "button":
                    this.Type = DeclarationPropertiesTypes.Button;
                    break;
                case "contactphonetype":
                    this.Type = DeclarationPropertiesTypes.ContactPhoneType;
                    break;
                case "extmessage":
                    this.Type = DeclarationPropertiesTypes.ExtMessage;
                    break;
                case "objectslist":
                    this.Type = DeclarationPropertiesTypes.ObjectsList;
                    break;
                case "file":
                    this.Type = DeclarationPropertiesTypes.File;
                    break;
                default:
                    this.Type = DeclarationPropertiesTypes.String;
                    break;
            }

            // Sub-properties are parsed with this same constructor, so they may themselves be
            // object lists, and SubProperties stays null for every other type.
            if (this.Type == DeclarationPropertiesTypes.ObjectsList)
            {
                var subProps = xn.SelectNodes("R:subproperty", xnm);

                this.SubProperties = new List<DeclarationPropertyData>();
                foreach (XmlNode xSubProp in subProps)
                {
                    var subProp = new DeclarationPropertyData(xSubProp, xnm, dPropsDescr);
                    this.SubProperties.Add(subProp);
                }
            }

            this.SubPropertyDisplayName = xn.GetAttributeValue("displayName");
            xsTypeValue = xn.GetAttributeValue("maxObjects");
            // MaxObjectsCountInList is -1 when maxObjects is absent or not an integer.
            if (!int.TryParse(xsTypeValue, out this.MaxObjectsCountInList))
                this.MaxObjectsCountInList = -1;

            // Required, assign, multiline and password accept '1' or 'true' in any letter case.
            xsTypeValue = xn.GetAttributeValue("required").ToLowerInvariant();
            this.Required = xsTypeValue == "1" || xsTypeValue == "true";

            xsTypeValue = xn.GetAttributeValue("assign").ToLowerInvariant();
            this.Assign = xsTypeValue == "1" || xsTypeValue == "true";

            xsTypeValue = xn.GetAttributeValue("multiline").ToLowerInvariant();
            this.Multiline = xsTypeValue == "1" || xsTypeValue == "true";

            xsTypeValue = xn.GetAttributeValue("password").ToLowerInvariant();
            this.Password = xsTypeValue == "1" || xsTypeValue == "true";

            // isAddress and accept are not lower-cased, so only '1' or exactly 'true' set them;
            // 'True' leaves them false.
            xsTypeValue = xn.GetAttributeValue("isAddress");
            this.IsAddress = xsTypeValue == "1" || xsTypeValue == "true";

            xsTypeValue = xn.GetAttributeValue("accept");
            this.Accept = xsTypeValue == "1" || xsTypeValue == "true";

            xsTypeValue = xn.GetAttributeValue("filter");
            // TryParse already yields 0 on failure, so Filter is 0 for an absent or non-integer
            // value.
            if (!int.TryParse(xsTypeValue, out this.Filter))
                this.Filter = 0;

            xsTypeValue = xn.GetAttributeValue("size");
            // Int properties always end with Size 0, whatever the attribute says; otherwise an
            // unparsable size gives 2 for Decimal, 1000 for String and 0 for other types. For
            // example type 'decimal' with no size gives 2, and type 'int' with size '5' gives 0.
            if (!int.TryParse(xsTypeValue, out this.Size) || this.Type == DeclarationPropertiesTypes.Int)
            {
                this.Size = this.Type == DeclarationPropertiesTypes.Decimal ? 2 :
                    this.Type == DeclarationPropertiesTypes.String ? 1000 : 0;
            }

            xsTypeValue = xn.GetAttributeValue("view").Trim();
            // After trimming, '2' hides the field, '1' makes it read-only and any other value,
            // including none, leaves it editable.
            if (xsTypeValue == "2")
                this.View = DeclarationPropertiesViews.Hidden;
            else if (xsTypeValue == "1")
                this.View = DeclarationPropertiesViews.Readonly;
            else
                this.View = DeclarationPropertiesViews.Editable;

            xsTypeValue = xn.GetAttributeValue("image").ToLowerInvariant().Trim();
            // For Action the image attribute, already lower-cased above, is a link stored as
            // ActionImage; for other types it is a true/false flag and ActionImage stays null.
            if (this.Type == DeclarationPropertiesTypes.Action)
            {
                this.ActionImage = BankClientService.PrepareHttpLink(xsTypeValue);
            }
            else
            {
                xsTypeValue = xsTypeValue.ToLowerInvariant().Trim();
                this.Image = xsTypeValue == "true" || xsTypeValue == "1";
            }
            // The default image link is prepared only for properties flagged with Image.
            string xDefaultImage = this.Image ? BankClientService.PrepareHttpLink(xn.GetAttributeValue("defaultImage")) : string.Empty;

            this.ListType = xn.GetAttributeValue("listType");
            // List values are read only when listType is non-blank, and this must come after Image
            // and the default image, which each value's image depends on.
            if (!string.IsNullOrWhiteSpace(this.ListType))
            {
                var dVals = xn.SelectNodes("R:value", xnm);
                foreach (System.Xml.XmlElement dVal in dVals)
                {
                    string vImage = this.Image ? dVal.GetAttributeValue("image") : string.Empty;
                    // A value without its own image borrows the default image, when one is set.
                    if (this.Image && string.IsNullOrWhiteSpace(vImage) && !string.IsNullOrWhiteSpace(xDefaultImage))
                        vImage = xDefaultImage;
                    // Values is keyed by the value attribute, so a repeated value throws; the
                    // caption is stored in the entry's Value field.
                    this.Values.Add(dVal.GetAttributeValue("value"), new DeclarationPropertyValueData(dVal.GetAttributeValue("caption"), BankClientService.PrepareHttpLink(vImage)));
                }
            }

            xsTypeValue = xn.GetAttributeValue("find").ToLowerInvariant().Trim();
            this.Find = xsTypeValue == "true" || xsTypeValue == "1";

            this.Logo = BankClientService.PrepareHttpLink(xn.GetAttributeValue("logo"));

            // Both phone flags start false here; DeclarationData sets them after construction from
            // its operation tables.
            this.IsCanContactPhone = false;
            this.IsContactPhone = false;

            this.Check = xn.GetAttributeValue("check").Trim();
            this.CheckMsg = xn.GetAttributeValue("checkMsg").Trim();
            this.CurrencyFrom = xn.GetAttributeValue("currencyFrom").Trim();
            this.Postfix = xn.GetAttributeValue("postfix").Trim();
            this.Text = xn.GetAttributeValue("text").Trim();
            this.Footer = xn.GetAttributeValue("footer").Trim();

            xsTypeValue = xn.GetAttributeValue("color").Trim();
            // Colours are set only for a non-empty attribute, parsed as a hex colour, and
            // otherwise keep default(Color).
            if (!string.IsNullOrEmpty(xsTypeValue))
            {
                this.Color = Color.FromHex(xsTypeValue);
            }

            xsTypeValue = xn.GetAttributeValue("textColor").Trim();
            if (!string.IsNullOrEmpty(xsTypeValue))
            {
                this.TextColor = Color.FromHex(xsTypeValue);
            }

            this.Value = xn.GetAttributeValue("value").Trim();
            this.TextStyle = default(TextStyles);
            // The number is converted to TextStyles through its string form; non-numeric text
            // leaves the default style.
            if (int.TryParse(xn.GetAttributeValue("textStyle").Trim(), out int xTextStyle))
            {
                Enum.TryParse(xTextStyle.ToString(), out this.TextStyle);
            }

            xsTypeValue = xn.GetAttributeValue("mobileTabIndex");
            // A missing or non-integer mobileTabIndex gives int.MaxValue, which HasTabIndex treats
            // as no index and which sorts last.
            if (!int.TryParse(xsTypeValue, out this.TabIndex))
                this.TabIndex = int.MaxValue;

            // There are always five slots: comma-separated parts fill them in order, extra parts
            // are ignored and missing or unparsable ones stay 0. For example '1,x,3' gives 1, 0,
            // 3, 0, 0.
            this.DisplayRestModes = new int[5];
            var xsDisplayRestModes = xn.GetAttributeValue("displayRestModes").Split(',');
            for (int i = 0; i < this.DisplayRestModes.Count(); i++)
            {
                if (xsDisplayRestModes.Count() > i)
                {
                    int displayRestMode;
                    if (int.TryParse(xsDisplayRestModes[i], out displayRestMode))
                        this.DisplayRestModes[i] = displayRestMode;
                }
            }
        }
    }
}
