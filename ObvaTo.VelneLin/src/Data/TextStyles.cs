/*
 * Combinable text style flags; no member is named for the value zero.
 */
using System;

namespace ObvaTo.VelneLin.Data;

[Flags]
public enum TextStyles
{
    Bold = 1,
    Italic = 2,
    Underline = 4,
}
