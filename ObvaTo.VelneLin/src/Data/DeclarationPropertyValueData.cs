/*
 * Holds one list choice, its display text in Value and its image link in Image;
 * DeclarationPropertyData keys these by the choice's value attribute.
 */
namespace ObvaTo.VelneLin.Data
{
    public class DeclarationPropertyValueData
    {
        public string Value;
        public string Image;

        public DeclarationPropertyValueData()
        { }

        public DeclarationPropertyValueData(string value, string image)
        {
            this.Value = value;
            this.Image = image;
        }
    }
}
