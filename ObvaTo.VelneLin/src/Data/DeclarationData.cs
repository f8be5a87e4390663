/*
 * Builds an operation's form from a catalog entry whose Value is an XML document in the
 * urn:respondent-schema namespace. It first collects per-property descriptions into a name-keyed
 * map, then turns each top-level property element into a DeclarationPropertyData that reads its
 * description from that map. Phone flags are set afterwards from the service's per-operation field
 * tables, and the list is reordered by tab index when any property declares one.
 */
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class DeclarationData
    {
        public int Id;
        public bool IsActive;
        public string Caption;
        public string NextButtonCaption;
        public string Description;
        public List<DeclarationPropertyData> Properties;
        public int TemplateId;
        public string TemplateName;

        public DeclarationData()
        {
            this.Properties = new List<DeclarationPropertyData>();
            this.TemplateName = string.Empty;
            this.TemplateId = 0;
        }
        public DeclarationData(int catalogId, JObject src) : this()
        {
            if (src == null)
                return;

            this.Id = catalogId;
            this.IsActive = src.GetOrDefault("IsActive", false);

            // A blank Value overrides the IsActive flag to false and returns with Properties still
            // the empty list from the default constructor.
            string checkValue = src.GetOrDefault("Value", string.Empty);
            if (string.IsNullOrWhiteSpace(checkValue))
            {
                this.IsActive = false;
                return;
            }
            var xml = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the XML are not fetched
            // during LoadXml.
            xml.XmlResolver = null;
            xml.LoadXml(checkValue);
            var xnm = new XmlNamespaceManager(xml.NameTable);
            // Every XPath below uses the R prefix, so elements must be in this namespace to be
            // found.
            xnm.AddNamespace("R", "urn:respondent-schema");

            var dRespondent = xml.SelectSingleNode("R:respondent", xnm);
            this.Caption = dRespondent.GetAttributeValue("caption");
            this.NextButtonCaption = dRespondent.GetAttributeValue("nextButtonCaption");

            Dictionary<string, string> dPropsDescr = new Dictionary<string, string>();
            System.Xml.XmlNode xmlDescr = dRespondent.SelectSingleNode("R:description", xnm);
            if (xmlDescr != null)
            {
                this.Description = xmlDescr.GetNodeValue("R:common", xnm);

                var xProps = xmlDescr.SelectSingleNode("R:properties", xnm);
                if (xProps != null)
                {
                    var xPropsXml = xProps.SelectNodes("R:property", xnm);
                    foreach (XmlNode xmlProp in xPropsXml)
                    {
                        var name = xmlProp.GetAttributeValue("name");
                        var descr = xmlProp.InnerXml;

                        // Dictionary.Add throws on a repeated property name, so each description
                        // name must be unique.
                        dPropsDescr.Add(name, descr);
                    }
                }
            }

            var props = new List<DeclarationPropertyData>();
            var hasTabIndexes = false;
            foreach (XmlNode xProperty in dRespondent.SelectNodes("R:property", xnm))
            {
                var dataProp = new DeclarationPropertyData(xProperty, xnm, dPropsDescr);
                var opId = Id.ToString();

                // This runs after the property constructor, which resets both phone flags to
                // false. The can-phone table is consulted only when the operation has no entry in
                // the phone table.
                if (BankClientService.ApiState.OperationPhoneFields.TryGetValue(opId, out string fieldName))
                    dataProp.IsContactPhone = fieldName == dataProp.Name;
                else if (BankClientService.ApiState.OperationCanPhoneFields.TryGetValue(opId, out string canFieldName))
                    dataProp.IsCanContactPhone = canFieldName == dataProp.Name;

                props.Add(dataProp);

                if (!hasTabIndexes && dataProp.HasTabIndex)
                    hasTabIndexes = true;
            }

            // OrderBy is stable and properties without a tab index hold int.MaxValue, so they keep
            // document order after all indexed ones; tab indexes 2, none, 1 give the order 1, 2,
            // none.
            if (hasTabIndexes)
            {
                this.Properties = props.OrderBy(dpd => dpd.TabIndex).ToList();
            }
            else
            {
                this.Properties = props;
            }
        }
    }
}
