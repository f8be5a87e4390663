/*
 * A white Frame without a shadow holds an image and a label side by side. Title, ImageSource and
 * LabelFontSize reach the inner views only through their change callbacks. A tap anywhere on the
 * frame raises OnClick with the button as sender.
 */
using System;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Кнопка-плашка: картинка и надпись в рамке, нажатие вызывает OnClick
    /// </summary>
    public class FrameButton : Frame
    {
        /// <summary>
        /// The callback runs only when the value changes, so with no Title set the label stays
        /// empty.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(FrameButton), default(string),
            propertyChanged: (b, o, n) => ((FrameButton)b)._label.Text = (string)n);

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(FrameButton), default(ImageSource),
            propertyChanged: (b, o, n) => ((FrameButton)b)._image.Source = (ImageSource)n);

        /// <summary>
        /// The callback does not run for the default 15, so the constructor reads LabelFontSize to
        /// give the label that size.
        /// </summary>
        public static readonly BindableProperty LabelFontSizeProperty = BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(FrameButton), 15d,
            propertyChanged: (b, o, n) => ((FrameButton)b)._label.FontSize = (double)n);

        public event EventHandler OnClick;

        private readonly Image _image;
        private readonly Label _label;

        public FrameButton()
        {
            HasShadow = false;
            BackgroundColor = Color.White;
            // The image is fixed at 30 by 30, with 10 units of margin left and right and 5 above
            // and below.
            _image = new Image { WidthRequest = 30, HeightRequest = 30, Margin = new Thickness(10, 5), VerticalOptions = LayoutOptions.Center };
            // FillAndExpand lets the label take all the width left after the image.
            _label = new Label { FontSize = LabelFontSize, TextColor = Color.FromHex("#1E1E1E"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { _image, _label } };
            var tap = new TapGestureRecognizer();
            // The tap's own event args are passed on unchanged.
            tap.Tapped += (s, e) => OnClick?.Invoke(this, e);
            GestureRecognizers.Add(tap);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public double LabelFontSize
        {
            get => (double)GetValue(LabelFontSizeProperty);
            set => SetValue(LabelFontSizeProperty, value);
        }
    }
}
