/*
 * Read-only holder for a showcase page's type, caption and raw JSON data, all set in the
 * constructor.
 */
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class ShowcasePageInfo
    {
        public ShowcasePageInfo(string type, string caption, JObject data)
        {
            Type = type;
            Caption = caption;
            Data = data;
        }

        public string Type { get; }
        public string Caption { get; }
        public JObject Data { get; }
    }
}
