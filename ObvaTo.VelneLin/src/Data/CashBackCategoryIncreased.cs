/*
 * Reads one increased-cashback category from JSON and forces Selected to 0 when it is absent.
 */
using Newtonsoft.Json.Linq;

using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
    public class CashBackCategoryIncreased
    {
        public string Id;
        public string Name;
        public string Description;
        public int? Selected;

        public CashBackCategoryIncreased(JObject src)
        {
            if (src == null)
                return;

            Id = src.GetOrDefault("Id", string.Empty);
            Description = src.GetOrDefault("Description", string.Empty);
            Name = src.GetOrDefault("Name", string.Empty);
            Selected = src.GetOrDefault<int?>("Selected");
            // After a non-null source Selected always has a value; for example, a missing
            // "Selected" yields 0. It stays null only when src is null.
            if (!Selected.HasValue)
                Selected = 0;
        }
    }
}
