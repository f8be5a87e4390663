/*
 * Styles a Xamarin.Forms date picker on Android when its element is a CysalinDatePicker, making
 * the native background transparent and drawing a down arrow at the end of the field.
 * OnElementChanged applies gravity, arrow and background once for each newly attached element.
 * After that, OnElementPropertyChanged reapplies the gravity or the arrow when IsRightAlign or
 * IsWhite changes.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using Color = Xamarin.Forms.Color;
using Xamarin.Forms.Platform.Android;
using TDatePicker = Xamarin.Forms.Platform.Android.DatePickerRenderer;
using Android.Text;
using ObvaTo.NorsaTec.Views;

namespace ObvaTo.NorsaTec.Droid
{
    /// <summary>
    /// Date picker renderer for CysalinDatePicker. It clears the native background and adds a down
    /// arrow whose side and colour follow the element's bindable properties.
    /// </summary>
    public class CustomRoundedDatePickerRenderer : TDatePicker
    {

        public CustomRoundedDatePickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);

            // Control is null until the base renderer has built the native view, and NewElement is
            // null when the renderer is being detached, so in both cases the view is left
            // untouched.
            if (Control == null || e.NewElement == null) return;

            var element = e.NewElement as CysalinDatePicker;
            // A plain DatePicker keeps the stock look; only CysalinDatePicker is styled.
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

            var element = Element as CysalinDatePicker;
            if (element == null) return;

            if (e.PropertyName == CysalinDatePicker.IsRightAlignProperty.PropertyName)
                SetIsRightAlign(element.IsRightAlign);
            else if (e.PropertyName == CysalinDatePicker.IsWhiteProperty.PropertyName)
                SetIsWhite(element.IsWhite);
        }

        void SetIsRightAlign(bool isRight)
        {
            // The horizontal side and vertical centring are OR-ed together, so true gives Right |
            // CenterVertical and false gives Left | CenterVertical.
            Control.Gravity = (isRight ? GravityFlags.Right : GravityFlags.Left) | GravityFlags.CenterVertical;
        }

        void SetIsWhite(bool isWhite)
        {
            // Before Lollipop only the GetDrawable overload without a theme is available, so from
            // API 21 the application theme is passed to let theme attributes in the drawable
            // resolve.
            Drawable arrowDrawable = Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Lollipop ? Resources.GetDrawable(isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down) : Resources.GetDrawable(isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down, Android.App.Application.Context.Theme);
            arrowDrawable.SetBounds(0, 0, 0, 0);
            // Alpha runs from 0 to 255, so a value of 100 draws the arrow at about 39 percent
            // opacity.
            arrowDrawable.SetAlpha(100);
            Control.SetCompoundDrawablesRelativeWithIntrinsicBounds(null, null, arrowDrawable, null);
        }
    }




}
