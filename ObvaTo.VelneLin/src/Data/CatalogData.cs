/*
 * Builds a catalog tree from JSON. Each node reads its common display fields; operation nodes then
 * read their launch and access settings, and every other node type recurses into its "Childrens"
 * array. Children are created by the same constructor, so the whole subtree is parsed in one call,
 * and operation nodes never get children.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class CatalogData
    {
        public int Id;
        public CatalogsTypes CatalogType;
        public bool IsActive;
        public string Caption;
        public string Description;
        public int ParentId;
        public string Picture;
        public string BigImage;
        // операции
        public string ProgId;
        public string Config;
        public string Category;
        public bool IsConfirm;
        public bool IsDirect;
        public bool IsInformationAccess;
        public bool IsLimitedAccess;
        public bool IsOperationInfoExtItem;

        public bool IsProduct;
        public bool IsClientRequest;

        /// <summary>
        /// Always non-null after either constructor; it is empty for operation nodes and for nodes
        /// whose source has no children.
        /// </summary>
        public List<CatalogData> Childrens;

        public CatalogData()
        {
            Childrens = new List<CatalogData>();
        }

        public CatalogData(JObject src) : this()
        {
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", 0);
            // The integer is cast straight to the enum, so a number with no matching member is
            // stored as is without error.
            CatalogType = (CatalogsTypes) src.GetOrDefault("Type", 0);
            IsActive = src.GetOrDefault("Active", false);
            IsProduct = src.GetOrDefault("IsProduct", false);
            Caption = src.GetOrDefault("Caption", string.Empty);
            Description = src.GetOrDefault("Description", string.Empty);
            ParentId = src.GetOrDefault("ParentId", 0);
            Category = src.GetOrDefault("Category", string.Empty);
            // Both image links pass through BankClientService.PrepareHttpLink before they are
            // stored.
            Picture = BankClientService.PrepareHttpLink(src.GetOrDefault("Picture", string.Empty));
            BigImage = BankClientService.PrepareHttpLink(src.GetOrDefault("BigImage", string.Empty));
            IsClientRequest = src.GetOrDefault("IsClientRequest", false);

            // Operation-only fields keep their defaults (null strings, false flags) on every other
            // node type.
            if (CatalogType == CatalogsTypes.Operation)
            {
                ProgId = src.GetOrDefault("ProgId", string.Empty);
                Config = src.GetOrDefault("Config", string.Empty);
                IsConfirm = src.GetOrDefault("ConfirmItem", false);
                IsDirect = src.GetOrDefault("DirectItem", false);
                IsInformationAccess = src.GetOrDefault("InformationAccess", false);
                IsLimitedAccess = src.GetOrDefault("LimitedAccess", false);
                IsOperationInfoExtItem = src.GetOrDefault("OperationInfoExtItem", false);
            }
            else
            {
                var childrens = src.SelectObjects("Childrens");
                
                // Returning here leaves Childrens as the empty list created by the parameterless
                // constructor.
                if (childrens == null)
                    return;

                foreach (var child in childrens)
                {
                    Childrens.Add(new CatalogData(child));
                }
            }
        }
    }
}
