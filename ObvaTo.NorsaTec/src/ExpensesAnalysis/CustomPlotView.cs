/*
 * An OxyPlot PlotView subclass that adds nothing beyond the base constructor.
 */
using OxyPlot.Xamarin.Forms;

namespace ObvaTo.NorsaTec.ExpensesAnalysis
{
    public class CustomPlotView : PlotView
    {
        public CustomPlotView()
        {
        }
    }
}
