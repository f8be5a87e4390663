/*
 * Registers an Android renderer for MaskedEntry whose only change is to swap the native background
 * for a transparent GradientDrawable whenever a new element is attached.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidEntry = Xamarin.Forms.Platform.Android.EntryRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaTo.VelneLin.Controls.MaskedEntry), typeof(ObvaTo.NorsaTec.Droid.CustomRoundedEntryRenderer))]

namespace ObvaTo.NorsaTec.Droid
{
    public class CustomRoundedEntryRenderer : AndroidEntry
    {

        public CustomRoundedEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            // With no native control, or with the element being removed, there is nothing to
            // restyle.
            if (Control == null || e.NewElement == null) return;

            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetColor(Android.Graphics.Color.Transparent.ToArgb());
            Control.SetBackgroundDrawable(gradientDrawable);
        }
    }
}
