/*
 * Holds one expense category's name, display color and summed amount as a settable implementation
 * of ICategory.
 */
using OxyPlot;

namespace ObvaTo.NorsaTec.ExpensesAnalysis
{
    public class CategoryViewModel : ICategory
    {
        public string Name { get; set; }
        public Xamarin.Forms.Color Color { get; set; }
        public double Sum { get; set; }

        public CategoryViewModel(string name, Xamarin.Forms.Color color, double sum)
        {
            Name = name;
            Color = color;
            Sum = sum;
        }
    }
}
