/*
 * Holds one attachment's id, name, path and description, copied from JSON keys of the same names
 * with 0 or empty text as defaults.
 */
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
	/// <summary>
	/// Прикрепление
	/// </summary>
	public class AttachmentData
	{
		public int Id;
		public string Name;
		public string Path;
		public string Description;

		public AttachmentData()
		{
		}

		public AttachmentData(JObject src) : this()
		{
			if (src == null)
				return;

			this.Id = src.GetOrDefault("Id", 0);
			this.Name = src.GetOrDefault("Name", string.Empty);
			this.Path = src.GetOrDefault("Path", string.Empty);
			this.Description = src.GetOrDefault("Description", string.Empty);
		}
	}
}
