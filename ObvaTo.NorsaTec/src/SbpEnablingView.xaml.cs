/*
 * Xamarin.Forms stack layout exposing a bindable SbpEnabling view model, which becomes the
 * layout's binding context whenever a new non-null value arrives, so the XAML children bind to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Controls;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpEnablingView : StackLayout
    {
        public static readonly BindableProperty SbpEnablingProperty =
            BindableProperty.Create("SbpEnabling", typeof(SbpEnablingViewModel), typeof(SbpEnablingView), null, BindingMode.OneWay, null, SbpEnablingChanged);

        public SbpEnablingView()
        {
            InitializeComponent();
        }

        public SbpEnablingViewModel SbpEnabling {
            get => (SbpEnablingViewModel)GetValue(SbpEnablingProperty);
            set => SetValue(SbpEnablingProperty, value);
        }

        private static void SbpEnablingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var b = bindable as SbpEnablingView;
            // Skips non-view bindables, the same reference and null, so clearing the property
            // keeps the previous binding context.
            if (b == null || oldValue == newValue || newValue == null)
                return;
            b.BindingContext = newValue;
        }
    }
}
