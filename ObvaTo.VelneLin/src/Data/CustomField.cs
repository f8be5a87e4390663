/*
 * Holds one name, title and value triple; CreditRequestData looks these up by Name and reads
 * Value.
 */
namespace ObvaTo.VelneLin.Data
{
    public class CustomField
    {
        public string Name;
        public string Title;
        public string Value;

        public CustomField(string name, string title, string value)
        {
            this.Name = name;
            this.Title = title;
            this.Value = value;
        }
    }
}
