/*
 * How a declaration property is shown: editable, read-only or hidden.
 */
namespace ObvaTo.VelneLin.Data;

public enum DeclarationPropertiesViews
{
    Editable,
    Readonly,
    Hidden,
}
