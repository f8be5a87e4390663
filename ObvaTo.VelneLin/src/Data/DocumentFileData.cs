/*
 * Maps a stored document record from JSON into bindable properties, with ids falling back to 0,
 * text to empty strings and the expiry to null. ExpiredText formats that expiry for display.
 */
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;
using System;

namespace ObvaTo.VelneLin.Data
{
    public class DocumentFileData
    {
        public int Id { get; set; }

        public int PersonId { get; set; }

        public int ContractId { get; set; }

        public int OperationId { get; set; }

        public bool Confirmed { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime? Expired { get; set; }

        /// <summary>
        /// Empty when there is no expiry; otherwise a fixed Russian label followed by the date with
        /// zero-padded two-digit day and month and a four-digit year, separated by dots.
        /// </summary>
        public string ExpiredText
        {
            get
            {
                if (!this.Expired.HasValue)
                    return string.Empty;

                return $"Срок хранения до {this.Expired.Value.ToString("dd.MM.yyyy")}";
            }
        }
        public DocumentFileData()
        { }
        public DocumentFileData(JObject src)
        {
            if (src == null)
                return;

            this.Id = src.GetOrDefault("Id", 0);
            this.PersonId = src.GetOrDefault("PersonId", 0);
            this.ContractId = src.GetOrDefault("ContractId", 0);
            this.OperationId = src.GetOrDefault("OperationId", 0);
            this.Confirmed = src.GetOrDefault("Confirmed", false);
            this.Name = src.GetOrDefault("Name", string.Empty);
            this.Description = src.GetOrDefault("Description", string.Empty);
            this.Expired = src.GetOrDefault<DateTime?>("Expired");
        }
    }
}
