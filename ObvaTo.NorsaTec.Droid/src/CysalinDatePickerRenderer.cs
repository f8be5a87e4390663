/*
 * Registers the Android renderer for CysalinDatePicker, giving the native field a white rounded
 * box with a light grey border, the down arrow, and a hint shown while no date is chosen.
 * OnElementChanged builds the box and then applies alignment, arrow, empty text and hint in that
 * order. OnElementPropertyChanged reapplies only the setter whose bindable property changed.
 * Together, SetNullableText and SetPlaceholder make a null NullableDate look like an empty field
 * showing the placeholder text.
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
using TDatePicker = Xamarin.Forms.Platform.Android.DatePickerRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaTo.NorsaTec.CysalinDatePicker), typeof(ObvaTo.NorsaTec.Droid.CysalinDatePickerRenderer))]

namespace ObvaTo.NorsaTec.Droid
{
    /// <summary>
    /// Date picker renderer for CysalinDatePicker. It draws a white rounded box with a light grey
    /// border and the arrow, and shows a null date as an empty field with a hint.
    /// </summary>
    public class CysalinDatePickerRenderer : TDatePicker
    {

        public CysalinDatePickerRenderer( Context context ) : base( context )
        {

        }

        protected override void OnElementChanged( ElementChangedEventArgs<Xamarin.Forms.DatePicker> e )
        {
            base.OnElementChanged( e );

            if( Control == null || e.NewElement == null )
                return;

            var element = e.NewElement as CysalinDatePicker;
            if( element == null )
                return;

            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetColor( Color.White.ToAndroid() );
            // Corner radius and stroke width are given in pixels, so the box has 10 px corners and
            // a 2 px border whatever the screen density.
            gradientDrawable.SetCornerRadius( 10 );
            gradientDrawable.SetStroke( 2, Color.LightGray.ToAndroid() );
            Control.Background = gradientDrawable;

            SetIsRightAlign( element.IsRightAlign );
            SetIsWhite( element.IsWhite );
            // The text is cleared after base.OnElementChanged has already filled it from Date, so
            // a null NullableDate takes effect on first display.
            SetNullableText( element );
            SetPlaceholder( element );
        }

        protected override void OnElementPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            base.OnElementPropertyChanged( sender, e );

            var element = Element as CysalinDatePicker;
            if( element == null )
                return;

            if( e.PropertyName == CysalinDatePicker.IsRightAlignProperty.PropertyName )
                SetIsRightAlign( element.IsRightAlign );
            else if( e.PropertyName == CysalinDatePicker.IsWhiteProperty.PropertyName )
                SetIsWhite( element.IsWhite );
            else if( e.PropertyName == CysalinDatePicker.NullableDateProperty.PropertyName )
                SetNullableText( element );
            else if( e.PropertyName == CysalinDatePicker.PlaceholderProperty.PropertyName )
                SetPlaceholder( element );
        }

        private void SetIsRightAlign( bool isRight )
        {
            Control.Gravity = ( isRight ? GravityFlags.Right : GravityFlags.Left ) | GravityFlags.CenterVertical;
        }

        private void SetIsWhite( bool isWhite )
        {
            Drawable arrowDrawable = Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Lollipop ? Resources.GetDrawable( isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down ) : Resources.GetDrawable( isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down, Android.App.Application.Context.Theme );
            arrowDrawable.SetBounds( 0, 0, 0, 0 );
            arrowDrawable.SetAlpha( 100 );
            Control.SetCompoundDrawablesRelativeWithIntrinsicBounds( null, null, arrowDrawable, null );
        }

        private void SetNullableText( CysalinDatePicker view )
        {
            // Only the null case is handled here, so when a date is present the text the base
            // renderer formatted is left as it is.
            if( !view.NullableDate.HasValue )
            {
                Control.Text = string.Empty;
            }
        }

        private void SetPlaceholder( CysalinDatePicker view )
        {
            // EditText shows its hint only while the text is empty, which is why clearing the text
            // above makes the placeholder visible.
            Control.Hint = view.Placeholder;
        }
    }




}
