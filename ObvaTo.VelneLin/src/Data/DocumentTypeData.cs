/*
 * Maps a document type entry from JSON: the numeric Id and Code fall back to 0, and the name, mask
 * and category to empty strings.
 */
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class DocumentTypeData
    {
        public int Id { get; set; }

        public int Code { get; set; }

        public string DisplayName { get; set; }

        public string Mask { get; set; }

        public string Category { get; set; }

        public DocumentTypeData()
        { }
        /// <summary>
        /// A null source leaves all properties at their defaults: 0 for numbers and null for
        /// strings.
        /// </summary>
        public DocumentTypeData(JObject src)
        {
            if (src == null)
                return;

            this.Id = src.GetOrDefault("Id", 0);
            this.Code = src.GetOrDefault("Code", 0);
            this.DisplayName = src.GetOrDefault("DisplayName", string.Empty);
            this.Mask = src.GetOrDefault("Mask", string.Empty);
            this.Category = src.GetOrDefault("Category", string.Empty);
        }
    }
}
