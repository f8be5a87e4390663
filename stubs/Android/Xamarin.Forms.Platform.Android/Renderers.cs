// Stand-in for Xamarin.Forms.Platform.Android's renderer base classes: nothing is rendered; they keep
// Element and Control so the app's renderers compile and their ExportRenderer registrations are honoured.
using System;
using System.ComponentModel;
using global::Android.Content;
using global::Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Never set in this stub, so it stays null and OnElementChanged never runs, unlike
        /// Xamarin.Forms, where SetElement assigns it and raises OnElementChanged.
        /// </summary>
        public TElement Element { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e) => base.DispatchTouchEvent(e);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Stays null in this stub, unlike Xamarin.Forms, where SetNativeControl assigns it.
        /// </summary>
        public TNativeView Control { get; private set; }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
    }
}
