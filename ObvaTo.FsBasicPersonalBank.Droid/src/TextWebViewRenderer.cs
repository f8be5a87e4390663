/*
 * Configures the native WebView behind a TextWebView for showing content. Layout fit and text zoom
 * come from the shared control. Caching, JavaScript, storage, form saving, extra windows,
 * geolocation and app cache are switched off, and file and content access are enabled. It also
 * keeps touch gestures inside the web view instead of letting a parent take them.
 */
using Android.Content;
using Java.Util;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Build = Android.OS.Build;
using Debug = Android.Util.Log;

[assembly: ExportRenderer(typeof(ObvaTo.VelneLin.TextWebView), typeof(ObvaTo.FsBasicPersonalBank.Droid.TextWebViewRenderer))]

namespace ObvaTo.FsBasicPersonalBank.Droid
{
    public class TextWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Built on the passed activity context.
        /// </summary>
        public TextWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            // Settings are applied only when both a native view and a new element exist. Plain
            // WebView elements are also skipped below and keep their defaults.
            if (Control == null || e.NewElement == null)
                return;

            var tv = e.NewElement as ObvaTo.VelneLin.TextWebView;
            if (tv == null)
                return;

            // IsFit drives both settings together. When true, the page is laid out with a wide
            // viewport and zoomed out to fit the width; when false, it is shown at normal scale.
            Control.Settings.LoadWithOverviewMode = tv.IsFit;
            Control.Settings.UseWideViewPort = tv.IsFit;

            // A null TextZoom leaves the WebView's own default text zoom in place.
            if (tv.TextZoom != null)
                Control.Settings.TextZoom = tv.TextZoom.Value;

            Control.Settings.CacheMode = Android.Webkit.CacheModes.NoCache;
            Control.Settings.JavaScriptEnabled = false;
            Control.Settings.LoadsImagesAutomatically = true;

            Control.Settings.AllowContentAccess = true;
            Control.Settings.AllowFileAccess = true;
            Control.Settings.AllowFileAccessFromFileURLs = true;
            Control.Settings.AllowUniversalAccessFromFileURLs = true;
            Control.Settings.DomStorageEnabled = false;
            Control.Settings.DatabaseEnabled = false;
            Control.Settings.SaveFormData = false;
            Control.Settings.SetSupportMultipleWindows(false);
            // The safe browsing setting exists only from API 26, hence the version check.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                Control.Settings.SafeBrowsingEnabled = false;
            Control.Settings.SetGeolocationEnabled(false);
            Control.Settings.SetAppCacheEnabled(false);
        }

        public override bool DispatchTouchEvent(Android.Views.MotionEvent e)
        {
            // This runs on every touch, so an enclosing scrolling container cannot intercept
            // scrolls or zooms aimed at the page.
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
