/*
 * Registers the Android renderer for CysalinPicker, adding the end-side down arrow with a
 * configurable side and colour, and tinting the stock native background by state. On API 21 and
 * above, a ColorStateList tints the background blue while the field is both focused and enabled,
 * and grey otherwise. Older versions get a fixed grey colour filter instead. Later changes to
 * IsRightAlign or IsWhite reapply only the matching setter.
 */
using System;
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
using TPicker = Xamarin.Forms.Platform.Android.PickerRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaTo.NorsaTec.CysalinPicker), typeof(ObvaTo.NorsaTec.Droid.CysalinPickerRenderer))]

namespace ObvaTo.NorsaTec.Droid
{
    /// <summary>
    /// Picker renderer for CysalinPicker. It tints the stock background blue while focused and enabled,
    /// grey otherwise, and adds the direction and colour arrow.
    /// </summary>
    public class CysalinPickerRenderer : TPicker
    {

        public CysalinPickerRenderer( Context context ) : base( context )
        {

        }

        protected override void OnElementChanged( ElementChangedEventArgs<Xamarin.Forms.Picker> e )
        {
            base.OnElementChanged( e );

            if( Control == null || e.NewElement == null )
                return;

            var element = e.NewElement as CysalinPicker;
            if( element == null )
                return;

            SetIsRightAlign( element.IsRightAlign );
            SetIsWhite( element.IsWhite );

            var gray = new Android.Graphics.Color( 100, 100, 100 );
            if( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop )
            {
                // ColorStateList takes the first row whose states all match. The
                // focused-and-enabled row must therefore come first, and the empty row, which
                // matches any state, acts as the fallback. As a result, a focused but disabled
                // picker gets grey.
                var states = new int[][]
                {
                    new int[] { Android.Resource.Attribute.StateFocused, Android.Resource.Attribute.StateEnabled },
                    new int[]{}
                };
                // Colours pair with the state rows by index: RGB 22,77,143 goes with the first row
                // and the grey with the fallback.
                int[] colors =
                    {
                        new Android.Graphics.Color( 22, 77, 143 ), // opened
                        gray  // closed
                    };
                Control.BackgroundTintList = new Android.Content.Res.ColorStateList( states, colors );
            }
            else
            {
                // SrcAtop paints the grey over only the background's non-transparent pixels, and
                // with no state list the colour stays the same whether the field is focused or
                // not.
                Control.Background.SetColorFilter( gray, PorterDuff.Mode.SrcAtop );
            }
        }

        protected override void OnElementPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            base.OnElementPropertyChanged( sender, e );

            var element = Element as CysalinPicker;
            if( element == null )
                return;

            if( e.PropertyName == CysalinPicker.IsRightAlignProperty.PropertyName )
                SetIsRightAlign( element.IsRightAlign );
            else if( e.PropertyName == CysalinPicker.IsWhiteProperty.PropertyName )
                SetIsWhite( element.IsWhite );
        }

        void SetIsRightAlign( bool isRight )
        {
            Control.Gravity = ( isRight ? GravityFlags.Right : GravityFlags.Left ) | GravityFlags.CenterVertical;
        }

        void SetIsWhite( bool isWhite )
        {
            // The arrow colour comes from isWhite, and the API check only selects the GetDrawable
            // overload, passing the app theme from Lollipop on.
            Drawable arrowDrawable = Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Lollipop ? Resources.GetDrawable( isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down ) : Resources.GetDrawable( isWhite ? Resource.Drawable.arrow_down_white : Resource.Drawable.arrow_down, Android.App.Application.Context.Theme );
            arrowDrawable.SetBounds( 0, 0, 0, 0 );
            arrowDrawable.SetAlpha( 100 );
            Control.SetCompoundDrawablesRelativeWithIntrinsicBounds( null, null, arrowDrawable, null );
        }
    }




}
