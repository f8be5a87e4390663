/*
 * Draws an on/off switch from a thumb element and a track image, and keeps both in step with a
 * two-way IsToggled value while IsDisabled dims them and blocks input. Taps flip the value, swipes
 * move it only toward the swiped side, and each such user change raises Toggled after the property
 * handler has already moved the thumb.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalbelixSwitch : StackLayout
    {

        /// <summary>
        /// Two-way mode lets a tap or swipe push the new state back to a bound source; changes
        /// arriving from a binding animate the switch but raise no Toggled.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(object), typeof(GalbelixSwitch), false, propertyChanged: IsToggledChanged, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty IsDisabledProperty = BindableProperty.Create("IsDisabled", typeof(object), typeof(GalbelixSwitch), false, propertyChanged: IsDisabledChanged, defaultBindingMode: BindingMode.TwoWay);

        public event EventHandler Toggled;

        public GalbelixSwitch()
        {
            InitializeComponent();

        }

        public bool IsToggled { get { return (bool)GetValue(IsToggledProperty); } set { SetValue(IsToggledProperty, value); } }
        public bool IsDisabled { get { return (bool)GetValue(IsDisabledProperty); } set { SetValue(IsDisabledProperty, value); } }

        private static void IsToggledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GalbelixSwitch _switch = bindable as GalbelixSwitch;
            if (_switch == null)
            {
                return;
            }
            // The conversion gives null for anything that is not a bool, so null or a non-bool
            // value takes the off branch.
            bool? isToggled = newValue as bool?;
            
            if (isToggled != null && isToggled == true)
            {
                // The animation is not awaited, so the track image swaps as the 250 ms slide
                // starts; the off branch returns the thumb to x 0.
                _switch.SwitchTumb.TranslateTo(18.0, 0.0, 250);
                _switch.SwitchLine.Source = "switch_back_on.png";
            }
            else
            {

                _switch.SwitchTumb.TranslateTo(0.0, 0.0, 250);
                _switch.SwitchLine.Source = "switch_back_off.png";
            }
        }

        private static void IsDisabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GalbelixSwitch _switch = bindable as GalbelixSwitch;
            if (_switch == null)
            {
                return;
            }

            bool? isDisabled = newValue as bool?;
            // Any value other than true, null included, restores input and full opacity.
            if (isDisabled != null && isDisabled == true)
            {
                _switch.IsEnabled = false;
                _switch.SwitchTumb.Opacity = 0.5;
                _switch.SwitchLine.Opacity = 0.5;
            }
            else
            {
                _switch.IsEnabled = true;
                _switch.SwitchTumb.Opacity = 1;
                _switch.SwitchLine.Opacity = 1;
            }
        }

        /// <summary>
        /// Setting IsToggled runs IsToggledChanged before Toggled fires, so subscribers already
        /// read the new state.
        /// </summary>
        private void Switch_Clicked(object sender, EventArgs e)
        {

            IsToggled = !IsToggled;

            if (Toggled != null)
            {
                Toggled(this, e);
            }

        }


        private void Switch_Shift(object sender, SwipedEventArgs e)
        {
            // A swipe toward the side already shown, or up or down, changes nothing and raises no
            // event.
            switch (e.Direction)
            {
                case SwipeDirection.Right:
                    if (IsToggled == false)
                    {
                        IsToggled = !IsToggled;
                        if (Toggled != null)
                        {
                            Toggled(this, e);
                        }
                    }

                    break;
                case SwipeDirection.Left:
                    if (IsToggled == true)
                    {
                        IsToggled = !IsToggled;
                        if (Toggled != null)
                        {
                            Toggled(this, e);
                        }
                    }

                    break;
            }
        }
    }
}
