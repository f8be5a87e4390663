/*
 * Holds two paths taken from the data and html keys of a JSON object, each empty when its key is
 * missing.
 */
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class PdfData
    {
        public string PdfPath;
        public string HtmlPath;

        public PdfData (JObject src)
        {
            PdfPath = src.GetOrDefault ("data", string.Empty);
            HtmlPath = src.GetOrDefault ("html", string.Empty);
        }
    }
}
