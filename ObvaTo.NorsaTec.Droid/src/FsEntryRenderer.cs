/*
 * Registers a renderer for the base Xamarin.Forms Entry type, so it styles any entry that has no
 * more specific renderer registered. On API 21 and above, it tints the stock native background
 * blue while the field is focused and enabled, and grey otherwise. On older versions, it tints the
 * background a fixed grey through a colour filter.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TEntryRenderer = Xamarin.Forms.Platform.Android.EntryRenderer;


[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(ObvaTo.NorsaTec.Droid.FsEntryRenderer))]

namespace ObvaTo.NorsaTec.Droid
{
    public class FsEntryRenderer : TEntryRenderer
    {

        public FsEntryRenderer( Context context ) : base( context )
        {

        }

        protected override void OnElementChanged( ElementChangedEventArgs<Xamarin.Forms.Entry> e )
        {
            base.OnElementChanged( e );

            if( Control == null || e.NewElement == null ) return;

            var gray = new Android.Graphics.Color( 100, 100, 100 );
            if( Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop )
            {
                // The first matching row wins, so the empty catch-all row has to stay last.
                var states = new int[][]
                {
                    new int[] { Android.Resource.Attribute.StateFocused, Android.Resource.Attribute.StateEnabled },
                    new int[]{}
                };
                int[] colors =
                    {
                        new Android.Graphics.Color( 22, 77, 143 ), // opened
                        gray  // closed
                    };
                Control.BackgroundTintList = new Android.Content.Res.ColorStateList( states, colors );
            }
            else
            {
                // This path has no state list, so focus does not change the colour.
                Control.Background.SetColorFilter( gray, PorterDuff.Mode.SrcAtop );
            }
        }
    }
}
