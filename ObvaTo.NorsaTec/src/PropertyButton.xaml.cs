/*
 * A tappable frame shows a caption label and an image, both driven by two-way bindable properties.
 * Their change callbacks copy each new value into the Lbl and Img controls that the XAML defines,
 * and a tap on the frame is re-raised as the Clicked event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyButton : Frame
    {
        public event EventHandler Clicked;

        /// <summary>
        /// Caption is typed as object, but CaptionChanged only displays strings.
        /// </summary>
        public static readonly BindableProperty CaptionProperty =
            BindableProperty.Create(nameof(Caption),
                                    typeof(object),
                                    typeof(PropertyButton),
                                    null,
                                    BindingMode.TwoWay,
                                    propertyChanged: CaptionChanged);

        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image),
                                    typeof(object),
                                    typeof(PropertyButton),
                                    null,
                                    BindingMode.TwoWay,
                                    propertyChanged: ImageChanged);
        public PropertyButton()
        {
            InitializeComponent();
        }

        public object Caption
        {
            set => SetValue(CaptionProperty, value);
            get => GetValue(CaptionProperty);
        }

        public object Image
        {
            set => SetValue(ImageProperty, value);
            get => GetValue(ImageProperty);
        }

        static void CaptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PropertyButton button))
                return;
            // A non-string value, for example the integer 5, becomes null through the "as" cast,
            // which clears the label.
            button.Lbl.Text = newValue as string;
        }

        static void ImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PropertyButton button))
                return;
            // A string reaches Source through Xamarin.Forms' implicit string-to-ImageSource
            // conversion. An ImageSource object passed in fails the cast and becomes null.
            button.Img.Source = newValue as string;
        }

        private void Frame_Tapped(object sender, EventArgs e)
        {
            // The event is re-raised with this button as the sender, so handlers do not see the
            // gesture recognizer.
            Clicked?.Invoke(this, e);
        }
    }
}
