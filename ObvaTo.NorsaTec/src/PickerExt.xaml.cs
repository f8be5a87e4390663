/*
 * A Grid-based picker control whose bindable properties drive an inner text entry and image.
 * Setting SelectedValue to an ELKeyValueViewModel shows its Value and, when IsImage is true, its
 * Image. IsImage toggles the image's visibility and reloads it from the current selection, so the
 * two properties can be set in either order. The click handler opens a PickerExtSelectPage for
 * this control only when the control is enabled and Source holds items.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerExt : Grid
    {
        public PickerExt()
        {
            InitializeComponent();
        }

        #region Bindable Property

        public static readonly BindableProperty CaptionProperty = BindableProperty.Create("Caption", typeof(object), typeof(PickerExt), default(object));

        public object Caption { get { return GetValue(CaptionProperty); } set { SetValue(CaptionProperty, value); } }

        /// <summary>
        /// Defaults to two-way binding, so a value assigned on the control is written back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create("SelectedValue", typeof(object), typeof(PickerExt), default(object), defaultBindingMode: BindingMode.TwoWay, propertyChanged: SelectedValueChanged);

        private static void SelectedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PickerExt control))
                return;

            // Any value that is not an ELKeyValueViewModel, null included, clears the text.
            control.EntryValue.Text = (newValue is ELKeyValueViewModel model) ? model.Value : string.Empty;
            // IsImage is typed as object, so only a boxed true shows the image; a string "True"
            // does not.
            control.EntryImage.Source = ((newValue is ELKeyValueViewModel m) && control.IsImage is bool b && b) ? m.Image : string.Empty;
        }

        public object SelectedValue { get { return GetValue(SelectedValueProperty); } set { SetValue(SelectedValueProperty, value); } }

        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(object), typeof(PickerExt), default(object));

        public object Source { get { return GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }

        public static readonly BindableProperty IsFindProperty = BindableProperty.Create("IsFind", typeof(object), typeof(PickerExt), default(object));

        public object IsFind { get { return GetValue(IsFindProperty); } set { SetValue(IsFindProperty, value); } }

        public static readonly BindableProperty IsImageProperty = BindableProperty.Create("IsImage", typeof(object), typeof(PickerExt), default(object), propertyChanged: IsImageChanged);

        private static void IsImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PickerExt control))
                return;

            // Null or any non-bool value hides the image.
            control.EntryImage.IsVisible = ((newValue is bool b) && b);
            // Reading SelectedValue here keeps the image in step when IsImage changes after a
            // selection was made.
            control.EntryImage.Source = (control.EntryImage.IsVisible && (control.SelectedValue is ELKeyValueViewModel m)) ? m.Image : string.Empty;
        }

        public object IsImage { get { return GetValue(IsImageProperty); } set { SetValue(IsImageProperty, value); } }

        public static readonly BindableProperty LogoProperty = BindableProperty.Create("Logo", typeof(object), typeof(PickerExt), default(object));

        public object Logo { get { return GetValue(LogoProperty); } set { SetValue(LogoProperty, value); } }
        #endregion

        /// <summary>
        /// Наступа событие выбора элемента
        /// </summary>
        private async void Select_Clicked(object sender, EventArgs e)
        {
            if (!IsEnabled)
                return;

            // Any other collection type counts as no data, so the page is never opened for it.
            ObservableCollection<ELKeyValueViewModel> db = Source is ObservableCollection<ELKeyValueViewModel> list ? list : null;
            if (db == null || db.Count == 0)
                return;

            // The page is given this control rather than a copy of the list.
            await Navigation.PushAsync(new PickerExtSelectPage(this), animated: false);
        }
    }
}
