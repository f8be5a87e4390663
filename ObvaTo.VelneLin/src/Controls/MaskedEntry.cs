using System;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Controls;

/// <summary>
/// Entry that reformats its text to Mask: '9' takes a digit, 'a' a letter, '*' a letter or digit,
/// '?' is dropped, and any other character is a literal that gets inserted.
/// </summary>
public class MaskedEntry : Entry
{
    public static readonly BindableProperty MaskProperty = BindableProperty.Create(nameof (Mask), typeof (string), typeof (MaskedEntry), string.Empty, propertyChanged: MaskedEntry.MaskChanged);
    public static readonly BindableProperty ExternalPlaceholderProperty = BindableProperty.Create(nameof (ExternalPlaceholder), typeof (string), typeof (MaskedEntry), propertyChanged: (bindable, oldValue, newValue) => ((MaskedEntry) bindable).ExternalPlaceholderChanged((string) newValue));
    /// <summary>
    /// Cursor target for the next TextChanged, where -1 means none. It is set before Text is
    /// assigned, so the event from that assignment only places the cursor instead of formatting
    /// again.
    /// </summary>
    private int needPos = -1;

    public string Mask
    {
        get => this.GetValue(MaskedEntry.MaskProperty).ToString();
        set => this.SetValue(MaskedEntry.MaskProperty, value);
    }

    public string ExternalPlaceholder
    {
        get => (string) this.GetValue(MaskedEntry.ExternalPlaceholderProperty);
        set => this.SetValue(MaskedEntry.ExternalPlaceholderProperty, value);
    }

    private void ExternalPlaceholderChanged(string newValue)
    {
        this.Placeholder = newValue;
    }

    public MaskedEntry()
    {
        this.TextChanged += this.OnEntryTextChanged;
    }

    private static void MaskChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (!(bindable is MaskedEntry maskedEntry))
            return;
        if (oldValue != newValue)
            maskedEntry.SetMask();
    }

    private void SetMask()
    {
        if (string.IsNullOrEmpty(this.Mask))
        {
            this.Keyboard = Keyboard.Default;
            if (string.IsNullOrEmpty(this.ExternalPlaceholder))
                this.Placeholder = string.Empty;
        }
        else
        {
            string mask = Mask.Replace("?", "");
            bool flag = true;
            bool CanApplyMask = false;
            for (int index = 0; index < mask.Length; ++index)
            {
                char ch = mask[index];
                CanApplyMask |= ch == '9' || ch == '*' || ch == 'a';
                // flag stays true only for digit-only masks. These get a numeric keyboard, or a
                // telephone one when the mask starts with '+'.
                flag = flag && ch != '*' && ch != 'a';
            }
            // A mask with no slot characters is cleared, which re-enters MaskChanged and takes the
            // empty-mask branch.
            if (!CanApplyMask)
                this.Mask = string.Empty;
            else
            {
                this.Keyboard = !flag ? Keyboard.Default : (mask[0] == '+' ? Keyboard.Telephone : Keyboard.Numeric);
                if (string.IsNullOrEmpty(this.ExternalPlaceholder))
                    this.Placeholder = mask;
                if (string.IsNullOrEmpty(Text))
                    return;
                string text = Text;
                // Clearing first makes the reassignment a real change, so TextChanged fires and
                // the existing text is reformatted under the new mask.
                this.Text = string.Empty;
                this.Text = text;
            }
        }
    }

    private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
    {
        Entry entry = sender as Entry;
        string text = this.Mask.Replace("?", "");
        if (string.IsNullOrEmpty(text))
        {
            // Without a mask only MaxLength is enforced, and zero or less means no limit.
            if (string.IsNullOrWhiteSpace(args.NewTextValue) || args.NewTextValue.Length <= this.MaxLength || this.MaxLength <= 0)
                return;
            entry.Text = args.NewTextValue.Substring(0, this.MaxLength);
        }
        else
        {
            if (this.needPos >= 0)
            {
                if (entry.IsFocused)
                    entry.CursorPosition = this.needPos;
                this.needPos = -1;
            }
            else
            {
                string oldTextValue = string.IsNullOrEmpty(args.OldTextValue) ? string.Empty : args.OldTextValue;
                int cursorPosition1 = entry.CursorPosition;
                string str1 = string.IsNullOrEmpty(args.NewTextValue) ? string.Empty : args.NewTextValue;
                bool flag1 = str1.Length > oldTextValue.Length;
                bool flag2 = Math.Abs(str1.Length - oldTextValue.Length) > 1;
                int val1 = entry.CursorPosition;
                if (string.IsNullOrWhiteSpace(str1))
                    return;
                int index1;
                // On a mismatch, a slot drops the typed character and a literal is inserted, and
                // index steps back to recheck the same position. Mask "+7 (999)" with "+7912"
                // gives "+7 (912".
                for (index1 = 0; index1 < text.Length && index1 < str1.Length; ++index1)
                {
                    char ch1 = text[index1];
                    char c = str1[index1];
                    if (ch1 == c || ch1 == '9' && char.IsDigit(c) || ch1 == 'a' && char.IsLetter(c) || ch1 == '*' && char.IsLetterOrDigit(c))
                        continue;
                    if (ch1 == '9' || ch1 == 'a' || ch1 == '*')
                    {
                        str1 = str1.Remove(index1, 1);
                        --index1;
                        if (!flag1 && index1 < val1 - 2)
                            --val1;
                    }
                    else
                    {
                        str1 = str1.Insert(index1, ch1.ToString());
                        --index1;
                        if (index1 < val1 - (flag1 ? 0 : 1))
                            ++val1;
                    }
                }
                if (index1 >= text.Length)
                    str1 = str1.Substring(0, text.Length);
                if (!(entry.Text != str1))
                    return;
                // A jump of more than one character puts the cursor at the end. If formatting
                // undid the edit, the cursor moves one step; otherwise val1 is clamped to 0..mask
                // length.
                if (flag2)
                    this.needPos = str1.Length;
                else if (oldTextValue == str1)
                    this.needPos = flag1 ? cursorPosition1 + 1 : cursorPosition1 - 1;
                else
                    this.needPos = val1 > text.Length ? text.Length : (val1 < 0 ? 0 : (flag1 ? val1 + 1 : val1 - 1));
                entry.Text = str1;
            }
        }
    }

    /// <summary>
    /// Same formatting without cursor handling, and an empty mask returns text unchanged. "12345"
    /// with "99-99" gives "12-34".
    /// </summary>
    public static string ApplyMask(string text, string mask)
    {
        if (string.IsNullOrEmpty(mask))
            return text;
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        string maskForText = text;
        for (int index = 0; index < mask.Length && index < maskForText.Length; ++index)
        {
            char ch1 = mask[index];
            char ch2 = maskForText[index];
            if (ch1 == ch2 || ch1 == '9' && char.IsDigit(ch2) || ch1 == 'a' && char.IsLetter(ch2) || ch1 == '*' && char.IsLetterOrDigit(ch2))
                continue;
            if (ch1 == '9' || ch1 == 'a' || ch1 == '*')
                maskForText = maskForText.Remove(index, 1);
            else
                maskForText = maskForText.Insert(index, ch1.ToString());
            --index;
        }
        if (maskForText.Length >= mask.Length)
            maskForText = maskForText.Substring(0, mask.Length);
        return maskForText;
    }
}
