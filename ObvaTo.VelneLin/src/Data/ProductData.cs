/*
 * Builds one catalog entry from JSON, choosing which nodes to read by the type string under
 * Properties. An entry without a type reads its caption, image, url and catalog id from the top
 * level. Deposit and credit entries take their name and picture from Properties and collect their
 * child products. Respondent and category entries fill a CatalogData, and any other type leaves
 * only Type and the two lists set.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class ProductData
    {
        public string Caption;
        public string Image;
        public string Url;
        public int? CatalogId;
        public string Type;
        public List<DepositData> DepositList;
        public List<CreditData> CreditList;
        public CatalogData CatalogData;

        public ProductData ()
        {
            CreditList = new List<CreditData> ();
            DepositList = new List<DepositData> ();
            CatalogData = new CatalogData ();
        }

        public ProductData (JObject src)
        {
            if (src == null)
                return;
            
            DepositList = new List<DepositData> ();
            CreditList = new List<CreditData> ();
            var propsSrc = src.SelectObject ("Properties");
            // Type starts empty, so a source without a Properties node or without a type key falls
            // into the top-level branch.
            Type = string.Empty;
            if (propsSrc != null)
                Type = propsSrc.GetOrDefault ("type", string.Empty);
            // A type not listed reaches the default branch, leaving the caption, image and
            // CatalogData unset.
            switch (Type) {
                default:
                    break;
                case "":
                    Caption = src.GetOrDefault ("caption", string.Empty);
                    Image = BankClientService.PrepareHttpLink(src.GetOrDefault ("image", string.Empty));
                    Url = BankClientService.PrepareHttpLink(src.GetOrDefault ("url", string.Empty));
                    CatalogId = src.GetOrDefault ("catalogId", (int?)null);
                    break;
                case "deposit":
                    var depSrc = src.SelectObject ("InnerData.Data.childs.InnerData.Data");
                    Caption = propsSrc.GetOrDefault ("name", string.Empty);
                    var depImg = propsSrc.GetOrDefault ("picture", string.Empty);
                    // A blank picture falls back to the plain file name catalog_operation.png,
                    // which is not passed through PrepareHttpLink.
                    if (string.IsNullOrWhiteSpace(depImg))
                        Image = "catalog_operation.png"; 
                    else
                        Image = BankClientService.PrepareHttpLink(depImg);
                    // A missing childs node leaves DepositList empty; each child
                    // value is cast to JObject, so non-object children throw.
                    if (depSrc != null)
                    foreach (var c in depSrc) {
                        DepositList.Add (new DepositData ((JObject)c.Value));
                    }
                    break;
                case "respondent":
                case "category":
                    // Respondent and category share one branch. The catalog picture is prepared
                    // once and reused as Image, and the blank check runs after PrepareHttpLink,
                    // with the same file-name fallback.
                    CatalogData = new CatalogData ();
                    CatalogData.Id = propsSrc.GetOrDefault ("catalogId", 0);
                    CatalogData.Caption = propsSrc.GetOrDefault ("name", string.Empty);
                    CatalogData.Description = propsSrc.GetOrDefault ("desc", string.Empty);
                    CatalogData.Picture = BankClientService.PrepareHttpLink(propsSrc.GetOrDefault ("picture", string.Empty));
                    Caption = CatalogData.Caption;
                    if (string.IsNullOrWhiteSpace(CatalogData.Picture))
                        Image = "catalog_operation.png";
                    else
                        Image = CatalogData.Picture;
                    break;
                case "credit":
                    var crSrc = src.SelectObject ("InnerData.Data.childs.InnerData.Data");
                    Caption = propsSrc.GetOrDefault ("name", string.Empty);
                    var cImg = propsSrc.GetOrDefault ("picture", string.Empty);
                    if (string.IsNullOrWhiteSpace(cImg))
                        Image = "catalog_operation.png"; 
                    else
                        Image = BankClientService.PrepareHttpLink(cImg);
                    // Same child handling as the deposit branch, filling CreditList instead.
                    if (crSrc != null)
                    foreach (var c in crSrc) {
                        CreditList.Add (new CreditData ((JObject)c.Value));
                    }
                    break;
            }
        }
    }
}
