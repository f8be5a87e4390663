/*
 * Two-button tab switch whose only state is the bindable IsSecond flag. A tap writes IsSecond, the
 * property's change callback repaints both buttons through UpdateTabs and SetTab, and the TwoWay
 * default mode pushes the choice back to a bound source property. The two text properties just
 * pass their values to the button captions.
 */
using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Переключатель из двух вкладок: IsSecond истинно, когда выбрана вторая
    /// </summary>
    public class TwoSwitch : ContentView
    {
        /// <summary>
        /// The callback copies each new caption into its button; like any BindableProperty change
        /// callback it does not run when the same value is set again.
        /// </summary>
        public static readonly BindableProperty FirstTextProperty = BindableProperty.Create(nameof(FirstText), typeof(string), typeof(TwoSwitch), default(string),
            propertyChanged: (b, o, n) => ((TwoSwitch)b)._first.Text = (string)n);

        public static readonly BindableProperty SecondTextProperty = BindableProperty.Create(nameof(SecondText), typeof(string), typeof(TwoSwitch), default(string),
            propertyChanged: (b, o, n) => ((TwoSwitch)b)._second.Text = (string)n);

        /// <summary>
        /// TwoWay is the default here, so a binding with no explicit mode still writes taps back to
        /// its source. The callback runs only on a real change, so tapping the already selected tab
        /// repaints nothing.
        /// </summary>
        public static readonly BindableProperty IsSecondProperty = BindableProperty.Create(nameof(IsSecond), typeof(bool), typeof(TwoSwitch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TwoSwitch)b).UpdateTabs());

        private readonly Button _first;
        private readonly Button _second;

        public TwoSwitch()
        {
            _first = new Button { CornerRadius = 16, TextTransform = TextTransform.None, HorizontalOptions = LayoutOptions.FillAndExpand };
            _second = new Button { CornerRadius = 16, TextTransform = TextTransform.None, HorizontalOptions = LayoutOptions.FillAndExpand };
            // Each button writes a fixed value instead of toggling, so repeated taps on the same
            // tab keep it selected.
            _first.Clicked += (s, e) => IsSecond = false;
            _second.Clicked += (s, e) => IsSecond = true;
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(16, 10),
                Children = { _first, _second }
            };
            // The default false never fires the change callback, so the first colours are applied
            // here; without this call both tabs keep the plain button look until the first change.
            UpdateTabs();
        }

        public string FirstText
        {
            get => (string)GetValue(FirstTextProperty);
            set => SetValue(FirstTextProperty, value);
        }

        public string SecondText
        {
            get => (string)GetValue(SecondTextProperty);
            set => SetValue(SecondTextProperty, value);
        }

        public bool IsSecond
        {
            get => (bool)GetValue(IsSecondProperty);
            set => SetValue(IsSecondProperty, value);
        }

        private void UpdateTabs()
        {
            SetTab(_first, !IsSecond);
            SetTab(_second, IsSecond);
        }

        private static void SetTab(Button tab, bool isSelected)
        {
            tab.BackgroundColor = isSelected ? Color.FromHex("#2F6FD6") : Color.Transparent;
            tab.TextColor = isSelected ? Color.White : Color.FromHex("#6E6E6E");
        }
    }
}
