/*
 * An Editor that re-measures itself on every text change, so layout can resize it as its text
 * grows or shrinks.
 */
using Xamarin.Forms;

namespace ObvaTo.VelneLin._Extensions;

public class MultilineEditor : Editor
{
    public MultilineEditor()
    {
        this.TextChanged += (sender, e) => this.InvalidateMeasure();
    }
}
