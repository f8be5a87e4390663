/*
 * A composite control that lays out a label (xLabel) and an image (xImage) and drives them through
 * three bindable properties. Each property's change callback casts the bindable back to VButton
 * and copies the new value onto the matching child. VButtonClicked re-raises whatever click it
 * receives as the control's own Clicked event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VButton : StackLayout
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(object), typeof(VButton), null,
                                                                BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate), TextChanged);
        /// <summary>
        /// The default of 16 matches the value the constructor assigns to xLabel, so the label and
        /// the property start out agreeing.
        /// </summary>
        public static readonly BindableProperty LabelMaxLinesProperty = BindableProperty.Create("LabelMaxLines", typeof(int), typeof(VButton), 16,
                                                                BindingMode.TwoWay, default(BindableProperty.ValidateValueDelegate), LabelMaxLinesChanged);
        public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(object), typeof(VButton), null,
                                                                BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate), ImageChanged);

        public VButton()
        {
            InitializeComponent();
            // A property's default value does not invoke its change callback, so the label's
            // initial line limit is set here directly.
            xLabel.MaxLines = 16;
        }

        public int LabelMaxLines
        {
            get { return (int)GetValue(LabelMaxLinesProperty); }
            set { SetValue(LabelMaxLinesProperty, value); }
        }

        public object Text
        {
            get { return GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public object Image
        {
            get { return GetValue(ImageProperty);}
            set { SetValue(ImageProperty, value);}
        }

        private static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var _this = bindable as VButton;
            if (_this == null) return;
            
            // Only strings are shown. A non-string value such as the number 5 becomes null through
            // as, and that clears the label just as blank or whitespace text does.
            var value = newValue as String;
            _this.xLabel.Text = !String.IsNullOrWhiteSpace(value) ? value : string.Empty;
        }

        private static void LabelMaxLinesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var _this = bindable as VButton;
            if (_this == null) return;
            // Zero and int.MinValue are ignored and leave the previous limit in place: setting 3
            // and then 0 keeps MaxLines at 3.
            if (newValue != null && (int)newValue != 0 && ((int)newValue != int.MinValue))
                _this.xLabel.MaxLines = (int)newValue;
        }

        private static void ImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var _this = bindable as VButton;
            if (_this == null)
                return;

            // Only string sources are applied. Any other object, or a blank string, sets the
            // source to an empty string.
            var value = newValue as String;
            _this.xImage.Source = !String.IsNullOrWhiteSpace(value) ? value : string.Empty;
        }

        public event EventHandler Clicked;

        void VButtonClicked(object sender, EventArgs e)
        {
            // The sender passed on is the one this handler received, not necessarily this VButton.
            Clicked?.Invoke(sender, e);
        }
    }
}
