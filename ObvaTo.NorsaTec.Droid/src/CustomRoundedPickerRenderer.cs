/*
 * Styles a Xamarin.Forms picker on Android when its element is a CysalinPicker, giving it a
 * transparent native background and a down arrow at the end of the text. Setup happens in
 * OnElementChanged for each newly attached element. Afterwards OnElementPropertyChanged reacts
 * only to IsRightAlign and IsWhite, so the rest of the styling stays as first applied.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObvaTo.NorsaTec.Views;
using System.ComponentModel;
using Color = Xamarin.Forms.Color;
using Xamarin.Forms.Platform.Android;
using AndroidPicker = Xamarin.Forms.Platform.Android.PickerRenderer;

namespace ObvaTo.NorsaTec.Droid
{
    /// <summary>
    /// Picker renderer for CysalinPicker: a transparent native background plus a down arrow whose side
    /// and colour follow IsRightAlign and IsWhite.
    /// </summary>
    public class CustomRoundedPickerRenderer : AndroidPicker
    {

        public CustomRoundedPickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            if (Control == null || e.NewElement == null) return;

            var element = e.NewElement as CysalinPicker;
            // Any other Picker subclass keeps the stock native look, because nothing below runs
            // for it.
            if (element == null) return;

            SetIsRightAlign(element.IsRightAlign);
            SetIsWhite(element.IsWhite);

            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetColor(Android.Graphics.Color.Transparent.ToArgb());
            Control.SetBackgroundDrawable(gradientDrawable);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var element = Element as CysalinPicker;
            if (element == null) return;

            // Changes to any other property name get only the base renderer's own handling.
            if (e.PropertyName == CysalinPicker.IsRightAlignProperty.PropertyName)
                SetIsRightAlign(element.IsRightAlign);
            else if (e.PropertyName == CysalinPicker.IsWhiteProperty.PropertyName)
                SetIsWhite(element.IsWhite);
        }

        void SetIsRightAlign(bool isRight)
        {
            Control.Gravity = (isRight ? GravityFlags.Right : GravityFlags.Left) | GravityFlags.CenterVertical;
        }

        void SetIsWhite(bool isWhite)
        {
            // The white or dark arrow resource is chosen by isWhite, while the Lollipop check only
            // decides which GetDrawable overload is used on the running API level.
            Drawable arrowDrawable = Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Lollipop ? Resources.GetDrawable(isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down) : Resources.GetDrawable(isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down, Android.App.Application.Context.Theme);
            arrowDrawable.SetBounds(0, 0, 0, 0);
            arrowDrawable.SetAlpha(100);
            // Putting the arrow in the relative end slot places it on the right in left-to-right
            // layouts and on the left in right-to-left ones; the other three slots are cleared.
            Control.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, arrowDrawable, null);
        }
    }




}
