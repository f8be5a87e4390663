// Stand-in for OxyPlot.Xamarin.Forms: PlotView shows a PlotModel of OxyPlot.Core (nothing is drawn), and the
// Android renderer's Init, which the Android app calls at start.
namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : global::Xamarin.Forms.View
    {
        public static readonly global::Xamarin.Forms.BindableProperty ModelProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}

#if NET
namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public static class PlotViewRenderer
    {
        /// <summary>Called at start so that the renderer's assembly is kept with the app.</summary>
        public static void Init()
        {
        }
    }
}
#endif
