/*
 * CysalinPicker adds two stored flags to Picker. RoundedPicker puts one in a rounded frame and
 * maps its Entry-prefixed properties onto it. The list, display path, title and read-only state go
 * one way, while the selected item goes both ways, with only real selections written back.
 * RoundedPickerExt puts a PickerExt in the same kind of frame and mirrors only ReadOnly.
 */
using System.Collections;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Выпадающий список со стрелкой; IsRightAlign и IsWhite задают выравнивание текста и цвет
    /// стрелки (их рисует рендерер платформы)
    /// </summary>
    public class CysalinPicker : Picker
    {
        /// <summary>
        /// Only stored here; nothing in this file reads IsRightAlign or IsWhite.
        /// </summary>
        public static readonly BindableProperty IsRightAlignProperty = BindableProperty.Create(nameof(IsRightAlign), typeof(bool), typeof(CysalinPicker), false);

        public static readonly BindableProperty IsWhiteProperty = BindableProperty.Create(nameof(IsWhite), typeof(bool), typeof(CysalinPicker), false);

        public bool IsRightAlign
        {
            get => (bool)GetValue(IsRightAlignProperty);
            set => SetValue(IsRightAlignProperty, value);
        }

        public bool IsWhite
        {
            get => (bool)GetValue(IsWhiteProperty);
            set => SetValue(IsWhiteProperty, value);
        }
    }

    /// <summary>
    /// Выпадающий список (CysalinPicker) в скруглённой рамке
    /// </summary>
    public class RoundedPicker : ContentView
    {
        /// <summary>
        /// Replacing the list also reapplies the current selection to the picker.
        /// </summary>
        public static readonly BindableProperty EntryItemsSourceProperty = BindableProperty.Create(nameof(EntryItemsSource), typeof(IList), typeof(RoundedPicker), default(IList),
            propertyChanged: (b, o, n) => ((RoundedPicker)b).ItemsSourceChanged((IList)n));

        /// <summary>
        /// TwoWay: setting it selects the item in the picker, and the picker's own selections come
        /// back through SelectedIndexChanged.
        /// </summary>
        public static readonly BindableProperty EntrySelectedItemProperty = BindableProperty.Create(nameof(EntrySelectedItem), typeof(object), typeof(RoundedPicker), default(object), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RoundedPicker)b).PickerElement.SelectedItem = n);

        /// <summary>
        /// A null or empty path clears ItemDisplayBinding, so items show through ToString; a path
        /// such as "Name" shows each item's Name.
        /// </summary>
        public static readonly BindableProperty EntryItemDisplayMemberProperty = BindableProperty.Create(nameof(EntryItemDisplayMember), typeof(string), typeof(RoundedPicker), default(string),
            propertyChanged: (b, o, n) => ((RoundedPicker)b).PickerElement.ItemDisplayBinding = string.IsNullOrEmpty((string)n) ? null : new Binding((string)n));

        public static readonly BindableProperty EntryTitleProperty = BindableProperty.Create(nameof(EntryTitle), typeof(string), typeof(RoundedPicker), default(string),
            propertyChanged: (b, o, n) => ((RoundedPicker)b).PickerElement.Title = (string)n);

        /// <summary>
        /// The value is inverted, so ReadOnly true disables the picker.
        /// </summary>
        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(RoundedPicker), false,
            propertyChanged: (b, o, n) => ((RoundedPicker)b).PickerElement.IsEnabled = !(bool)n);

        public RoundedPicker()
        {
            // Transparent so the frame's white background shows through.
            PickerElement = new CysalinPicker { BackgroundColor = Color.Transparent };
            // Пустой выбор (смена списка) в модель не уходит, только выбранный элемент
            PickerElement.SelectedIndexChanged += (s, e) =>
            {
                if (PickerElement.SelectedIndex >= 0)
                    EntrySelectedItem = PickerElement.SelectedItem;
            };
            // The frame settings match RoundedEntryFrame's: radius 10, light grey border and 8
            // units of padding at the sides.
            Content = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                Padding = new Thickness(8, 0),
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                Content = PickerElement
            };
        }

        /// <summary>
        /// Get-only, so there is one picker for the control's whole life, reachable for settings
        /// that are not mirrored here.
        /// </summary>
        public CysalinPicker PickerElement { get; }

        public IList EntryItemsSource
        {
            get => (IList)GetValue(EntryItemsSourceProperty);
            set => SetValue(EntryItemsSourceProperty, value);
        }

        public object EntrySelectedItem
        {
            get => GetValue(EntrySelectedItemProperty);
            set => SetValue(EntrySelectedItemProperty, value);
        }

        public string EntryItemDisplayMember
        {
            get => (string)GetValue(EntryItemDisplayMemberProperty);
            set => SetValue(EntryItemDisplayMemberProperty, value);
        }

        public string EntryTitle
        {
            get => (string)GetValue(EntryTitleProperty);
            set => SetValue(EntryTitleProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        private void ItemsSourceChanged(IList items)
        {
            // The list is set before the selection, because the picker can match a selected item
            // only within its current list.
            PickerElement.ItemsSource = items;
            PickerElement.SelectedItem = EntrySelectedItem;
        }
    }

    /// <summary>
    /// Выбор значения на отдельной странице (PickerExt) в скруглённой рамке
    /// </summary>
    public class RoundedPickerExt : ContentView
    {
        /// <summary>
        /// The same inversion as in RoundedPicker: true disables the PickerExt.
        /// </summary>
        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(RoundedPickerExt), false,
            propertyChanged: (b, o, n) => ((RoundedPickerExt)b).PickerElement.IsEnabled = !(bool)n);

        public RoundedPickerExt()
        {
            PickerElement = new PickerExt();
            // The frame matches RoundedPicker's, so the two controls look alike.
            Content = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                Padding = new Thickness(8, 0),
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                Content = PickerElement
            };
        }

        /// <summary>
        /// Get-only, so callers configure the PickerExt directly; only ReadOnly is mirrored.
        /// </summary>
        public PickerExt PickerElement { get; }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }
    }
}
