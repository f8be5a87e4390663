/*
 * Value kinds a declaration property can hold, from scalars to files and actions.
 */
namespace ObvaTo.VelneLin.Data;

public enum DeclarationPropertiesTypes
{
    String,
    Int,
    Decimal,
    Boolean,
    DateTime,
    UserAccount,
    Action,
    Button,
    ContactPhoneType,
    ExtMessage,
    ObjectsList,
    File,
}
