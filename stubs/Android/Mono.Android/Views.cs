// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Webkit, Android.Graphics(.Drawables),
// Android.Util and Android.Text: views hold what the app's code sets on them, nothing is drawn.
// A click is delivered by PerformClick (the device's user taps a view).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;

namespace Android.Views
{
    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public Drawable Background { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public IViewParent Parent { get; internal set; }

        public Resources Resources => Context.Resources;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// Always returns false, unlike Android, which hands the event to the view's touch handling
        /// and returns whether it was handled.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => false;

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public bool DisallowIntercept { get; private set; }

        /// <summary>
        /// Only stores the flag, whereas Android's ViewGroup also passes the request up to its own
        /// parent.
        /// </summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) => DisallowIntercept = disallowIntercept;
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
    }

    public enum Keycode
    {
        Back = 4,
        Menu = 82,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(Keycode keyCode)
        {
            KeyCode = keyCode;
        }

        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
    }
}

namespace Android.Views.InputMethods
{
    internal static class Placeholder
    {
    }
}

namespace Android.Text
{
    internal static class Placeholder
    {
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public Android.Views.GravityFlags Gravity { get; set; }

        public string Hint { get; set; }

        public string Text { get; set; }

        public Drawable[] CompoundDrawablesRelative { get; private set; } = new Drawable[4];

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) =>
            CompoundDrawablesRelative = new[] { start, top, end, bottom };
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        private string _text;

        /// <summary>
        /// Context and duration are ignored here, while Android keeps a long toast on screen longer
        /// than a short one.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show() => Phone.ShowToast(_text);
    }
}

namespace Android.Webkit
{
    public enum CacheModes
    {
        Default = -1,
        NoCache = 2,
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public CacheModes CacheMode { get; set; }
        public bool DatabaseEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool LoadsImagesAutomatically { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool SafeBrowsingEnabled { get; set; }
        public bool SaveFormData { get; set; }
        public int TextZoom { get; set; } = 100;
        public bool UseWideViewPort { get; set; }
        public bool AppCacheEnabled { get; private set; }
        public bool GeolocationEnabled { get; private set; }
        public bool SupportMultipleWindows { get; private set; }

        public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;

        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;

        public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
    }

    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public static Color Transparent => new Color(0);

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcAtop = 9,
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The resource a drawable was loaded from, when it was.</summary>
        public string Name { get; internal set; }

        public int Alpha { get; private set; } = 255;

        public Android.Graphics.Color? ColorFilter { get; private set; }

        public void SetAlpha(int alpha) => Alpha = alpha;

        /// <summary>
        /// Does nothing, unlike Android, where the bounds are kept and decide where the drawable is
        /// drawn.
        /// </summary>
        public void SetBounds(int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// Only the color is kept and the mode is ignored, whereas Android blends the color using
        /// the given Porter-Duff mode.
        /// </summary>
        public void SetColorFilter(Android.Graphics.Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }

        public float CornerRadius { get; private set; }

        public int StrokeWidth { get; private set; }

        public int StrokeColor { get; private set; }

        public void SetColor(int argb) => Color = argb;

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetStroke(int width, int color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Has no methods here, unlike Android.Util.Log, which writes messages such as Debug and Error
    /// to the system log.
    /// </summary>
    public static class Log
    {
    }

    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
