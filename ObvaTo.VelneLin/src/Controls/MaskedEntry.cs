/*
 * Makes an Entry reformat what the user types to fit Mask, where '9' takes a digit, 'a' a letter,
 * '*' a letter or digit, any other character is a literal, and '?' is stripped out. Setting Mask
 * runs MaskChanged and then SetMask, which picks the keyboard and placeholder and re-sets Text so
 * existing text is reformatted. Every TextChanged runs OnEntryTextChanged, which rewrites Text.
 * That write raises TextChanged again, so needPos carries the wanted cursor position into that
 * second pass. ApplyMask runs the same matching loop as a static helper, without any cursor
 * handling.
 */
using System;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Controls;

public class MaskedEntry : Entry
{
    /// <summary>
    /// Defaults to an empty string, which means no mask; every change goes through MaskChanged.
    /// </summary>
    public static readonly BindableProperty MaskProperty = BindableProperty.Create(nameof (Mask), typeof (string), typeof (MaskedEntry), string.Empty, propertyChanged: MaskedEntry.MaskChanged);
    /// <summary>
    /// Copied straight into Placeholder; while it is non-empty, SetMask leaves Placeholder alone.
    /// </summary>
    public static readonly BindableProperty ExternalPlaceholderProperty = BindableProperty.Create(nameof (ExternalPlaceholder), typeof (string), typeof (MaskedEntry), propertyChanged: (bindable, oldValue, newValue) => ((MaskedEntry) bindable).ExternalPlaceholderChanged((string) newValue));
    /// <summary>
    /// -1 means no pending cursor move. A value of 0 or more marks the next TextChanged as the one
    /// raised by this control's own rewrite, so that pass only places the cursor.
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
            // '?' is dropped before analysis, so it never counts as a literal or a placeholder.
            string mask = Mask.Replace("?", "");
            bool flag = true;
            bool CanApplyMask = false;
            for (int index = 0; index < mask.Length; ++index)
            {
                char ch = mask[index];
                // CanApplyMask becomes true if any '9', '*' or 'a' appears; flag stays true only
                // while no '*' or 'a' is seen, meaning the mask takes digits only.
                CanApplyMask |= ch == '9' || ch == '*' || ch == 'a';
                flag = flag && ch != '*' && ch != 'a';
            }
            // A mask with no placeholder characters is reset to empty, which re-enters MaskChanged
            // and takes the empty branch above.
            if (!CanApplyMask)
                this.Mask = string.Empty;
            else
            {
                // Digits-only masks get the telephone keyboard if they start with '+', as in "+9
                // 999", and the numeric keyboard otherwise; masks that take letters keep the
                // default keyboard.
                this.Keyboard = !flag ? Keyboard.Default : (mask[0] == '+' ? Keyboard.Telephone : Keyboard.Numeric);
                if (string.IsNullOrEmpty(this.ExternalPlaceholder))
                    this.Placeholder = mask;
                if (string.IsNullOrEmpty(Text))
                    return;
                string text = Text;
                // Clearing and then restoring Text raises TextChanged, so text typed under the old
                // mask is reformatted to the new one.
                this.Text = string.Empty;
                this.Text = text;
            }
        }
    }

    private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
    {
        Entry entry = sender as Entry;
        string mask = this.Mask.Replace("?", "");
        if (string.IsNullOrEmpty(mask))
        {
            // Without a mask, the only rule is to cut text to MaxLength, and only when MaxLength
            // is positive.
            if (string.IsNullOrWhiteSpace(args.NewTextValue) || args.NewTextValue.Length <= this.MaxLength || this.MaxLength <= 0)
                return;
            entry.Text = args.NewTextValue.Substring(0, this.MaxLength);
        }
        else
        {
            if (this.needPos >= 0)
            {
                // The cursor is moved only while the entry has focus; needPos is cleared either
                // way, so the next edit is formatted normally.
                if (entry.IsFocused)
                    entry.CursorPosition = this.needPos;
                this.needPos = -1;
            }
            else
            {
                string oldTextValue = string.IsNullOrEmpty(args.OldTextValue) ? string.Empty : args.OldTextValue;
                int oldCursorPosition = entry.CursorPosition;
                string newText = string.IsNullOrEmpty(args.NewTextValue) ? string.Empty : args.NewTextValue;
                bool isLonger = newText.Length > oldTextValue.Length;
                // A length change of more than one, such as a paste or a deleted selection, is
                // treated as a jump.
                bool isJump = Math.Abs(newText.Length - oldTextValue.Length) > 1;
                int cursor = entry.CursorPosition;
                if (string.IsNullOrWhiteSpace(newText))
                    return;
                int index;
                // Walks the mask and the text together. A mismatch under a placeholder removes the
                // character; a mismatch under a literal inserts that literal; then index-- checks
                // the same position again. Example: mask "99-99" with text "123" gives '-' against
                // '3' at index 2, so '-' is inserted, giving "12-3".
                for (index = 0; index < mask.Length && index < newText.Length; ++index)
                {
                    char maskChar = mask[index];
                    char c = newText[index];
                    if (maskChar == c || maskChar == '9' && char.IsDigit(c) || maskChar == 'a' && char.IsLetter(c) || maskChar == '*' && char.IsLetterOrDigit(c))
                        continue;
                    if (maskChar == '9' || maskChar == 'a' || maskChar == '*')
                    {
                        newText = newText.Remove(index, 1);
                        --index;
                        // On a deletion, a character removed well before the cursor pulls the
                        // cursor one step left.
                        if (!isLonger && index < cursor - 2)
                            --cursor;
                    }
                    else
                    {
                        newText = newText.Insert(index, maskChar.ToString());
                        --index;
                        // An inserted literal before the cursor pushes it right, so the cursor
                        // stays after the character just typed.
                        if (index < cursor - (isLonger ? 0 : 1))
                            ++cursor;
                    }
                }
                // The loop stopped at the end of the mask, so any extra input is cut off.
                if (index >= mask.Length)
                    newText = newText.Substring(0, mask.Length);
                // Returning when nothing changed stops the rewrite from raising TextChanged again
                // without end.
                if (!(entry.Text != newText))
                    return;
                // A jump of more than one character puts the cursor at the end. If formatting
                // undid the edit, the cursor moves one step; otherwise cursor is clamped to 0..mask
                // length.
                if (isJump)
                    this.needPos = newText.Length;
                else if (oldTextValue == newText)
                    this.needPos = isLonger ? oldCursorPosition + 1 : oldCursorPosition - 1;
                else
                    this.needPos = cursor > mask.Length ? mask.Length : (cursor < 0 ? 0 : (isLonger ? cursor + 1 : cursor - 1));
                // needPos is set before this write, so the TextChanged it raises takes the
                // cursor-placing branch.
                entry.Text = newText;
            }
        }
    }

    /// <summary>
    /// An empty mask returns the text unchanged. Example: "1234" with "99-99" gains '-' at index 2,
    /// giving "12-34", which already has the mask's length.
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
        // Cuts the result to the mask's length, dropping input beyond the last mask position.
        if (maskForText.Length >= mask.Length)
            maskForText = maskForText.Substring(0, mask.Length);
        return maskForText;
    }
}
