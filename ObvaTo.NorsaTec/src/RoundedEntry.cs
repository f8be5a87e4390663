/*
 * RoundedEntryFrame puts an Entry chosen by a subclass into a rounded, light-bordered Frame over a
 * two-column Grid. Text flows both ways: a Text that is set is copied into the entry only when it
 * differs. Each change in the entry copies the entry's current text back to Text and re-raises the
 * event as OnTextChanged. RoundedEntry supplies a MaskedEntry, forwards its own properties to it
 * and can show an optional view from ItemDataTemplate in column 1. RoundedDecimalEntry supplies a
 * DecimalEntry and adds nothing else.
 */
using ObvaTo.VelneLin.Controls;
using System;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Поле ввода в скруглённой рамке. Text и ReadOnly передаются во внутреннее поле Input,
    /// введённое в нём (уже с маской или точностью) возвращается в Text
    /// </summary>
    public class RoundedEntryFrame : ContentView
    {
        /// <summary>
        /// TwoWay, so text typed in the inner entry and copied into Text reaches a bound model.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RoundedEntryFrame), default(string), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RoundedEntryFrame)b).TextChanged((string)n));

        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(RoundedEntryFrame), false,
            propertyChanged: (b, o, n) => ((RoundedEntryFrame)b).Input.IsReadOnly = (bool)n);

        /// <summary>
        /// Thickness(8, 0) means 8 left and right and 0 top and bottom. The constructor reads it
        /// because the callback skips the default.
        /// </summary>
        public static readonly BindableProperty InnerPaddingProperty = BindableProperty.Create(nameof(InnerPadding), typeof(Thickness), typeof(RoundedEntryFrame), new Thickness(8, 0),
            propertyChanged: (b, o, n) => ((RoundedEntryFrame)b).Frame.Padding = (Thickness)n);

        public event EventHandler OnCompleted;
        public event EventHandler<TextChangedEventArgs> OnTextChanged;

        /// <summary>
        /// Protected so subclasses can reach the inner entry and add views to the grid.
        /// </summary>
        protected readonly Entry Input;
        protected readonly Frame Frame;
        protected readonly Grid Grid;

        /// <summary>
        /// Only subclasses construct this class, and each chooses the Entry type.
        /// </summary>
        protected RoundedEntryFrame(Entry input)
        {
            Input = input;
            Input.BackgroundColor = Color.Transparent;
            // Completed is re-raised with this frame, not the inner entry, as sender.
            Input.Completed += (s, e) => OnCompleted?.Invoke(this, e);
            // Маска или точность могут переписать текст внутри этого же события, поэтому в Text
            // уходит текущий текст поля, а не значение из аргументов.
            Input.TextChanged += (s, e) =>
            {
                Text = Input.Text;
                OnTextChanged?.Invoke(this, e);
            };
            Grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Column 1 is sized to its content and stays empty until RoundedEntry adds a template
            // view.
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Input sits in column 0, row 0, and takes the remaining width.
            Grid.Children.Add(Input, 0, 0);
            Frame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                Padding = InnerPadding,
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                Content = Grid
            };
            Content = Frame;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public Thickness InnerPadding
        {
            get => (Thickness)GetValue(InnerPaddingProperty);
            set => SetValue(InnerPaddingProperty, value);
        }

        private void TextChanged(string text)
        {
            // When the text came from the entry itself the values match, so the entry is not
            // written again and its TextChanged does not fire a second time.
            if (Input.Text != text)
                Input.Text = text;
        }
    }

    /// <summary>
    /// Поле ввода текста с маской (MaskedEntry) и кнопкой справа из ItemDataTemplate
    /// </summary>
    public class RoundedEntry : RoundedEntryFrame
    {
        /// <summary>
        /// A null mask is passed on as an empty string.
        /// </summary>
        public static readonly BindableProperty MaskProperty = BindableProperty.Create(nameof(Mask), typeof(string), typeof(RoundedEntry), string.Empty,
            propertyChanged: (b, o, n) => ((RoundedEntry)b).EntryElement.Mask = (string)n ?? string.Empty);

        /// <summary>
        /// These callbacks do not run for default values, so the inner entry keeps its own settings
        /// until a property is actually set.
        /// </summary>
        public static readonly BindableProperty EntryMaxLengthProperty = BindableProperty.Create(nameof(EntryMaxLength), typeof(int), typeof(RoundedEntry), int.MaxValue,
            propertyChanged: (b, o, n) => ((RoundedEntry)b).EntryElement.MaxLength = (int)n);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(RoundedEntry), default(string),
            propertyChanged: (b, o, n) => ((RoundedEntry)b).EntryElement.ExternalPlaceholder = (string)n);

        public static readonly BindableProperty IsPasswordEntryProperty = BindableProperty.Create(nameof(IsPasswordEntry), typeof(bool), typeof(RoundedEntry), false,
            propertyChanged: (b, o, n) => ((RoundedEntry)b).EntryElement.IsPassword = (bool)n);

        public static readonly BindableProperty EntryKeyboardProperty = BindableProperty.Create(nameof(EntryKeyboard), typeof(Keyboard), typeof(RoundedEntry), Keyboard.Default,
            propertyChanged: (b, o, n) => ((RoundedEntry)b).EntryElement.Keyboard = (Keyboard)n);

        public static readonly BindableProperty SpellCheckProperty = BindableProperty.Create(nameof(SpellCheck), typeof(bool), typeof(RoundedEntry), true,
            propertyChanged: (b, o, n) => ((RoundedEntry)b).EntryElement.IsSpellCheckEnabled = (bool)n);

        public static readonly BindableProperty ItemDataTemplateProperty = BindableProperty.Create(nameof(ItemDataTemplate), typeof(DataTemplate), typeof(RoundedEntry), default(DataTemplate),
            propertyChanged: (b, o, n) => ((RoundedEntry)b).SetItem((DataTemplate)n));

        /// <summary>
        /// Hands the base a new MaskedEntry, which becomes Input.
        /// </summary>
        public RoundedEntry() : base(new MaskedEntry())
        {
        }

        /// <summary>
        /// The cast cannot fail, since the only constructor passes a MaskedEntry and Input is
        /// readonly.
        /// </summary>
        public MaskedEntry EntryElement => (MaskedEntry)Input;

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public int EntryMaxLength
        {
            get => (int)GetValue(EntryMaxLengthProperty);
            set => SetValue(EntryMaxLengthProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsPasswordEntry
        {
            get => (bool)GetValue(IsPasswordEntryProperty);
            set => SetValue(IsPasswordEntryProperty, value);
        }

        public Keyboard EntryKeyboard
        {
            get => (Keyboard)GetValue(EntryKeyboardProperty);
            set => SetValue(EntryKeyboardProperty, value);
        }

        public bool SpellCheck
        {
            get => (bool)GetValue(SpellCheckProperty);
            set => SetValue(SpellCheckProperty, value);
        }

        public DataTemplate ItemDataTemplate
        {
            get => (DataTemplate)GetValue(ItemDataTemplateProperty);
            set => SetValue(ItemDataTemplateProperty, value);
        }

        private void SetItem(DataTemplate template)
        {
            // Index 0 holds Input, so index 1 is the view from the previous template; removing it
            // keeps at most one view in column 1.
            if (Grid.Children.Count > 1)
                Grid.Children.RemoveAt(1);
            // A null template, or content that is not a View, leaves column 1 empty.
            if (template?.CreateContent() is View item)
                Grid.Children.Add(item, 1, 0);
        }
    }

    /// <summary>
    /// Поле ввода суммы или числа (DecimalEntry) в скруглённой рамке
    /// </summary>
    public class RoundedDecimalEntry : RoundedEntryFrame
    {
        public RoundedDecimalEntry() : base(new DecimalEntry())
        {
        }

        /// <summary>
        /// The same cast as in RoundedEntry; the constructor passes only a DecimalEntry.
        /// </summary>
        public DecimalEntry EntryElement => (DecimalEntry)Input;
    }
}
