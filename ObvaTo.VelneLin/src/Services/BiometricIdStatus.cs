/*
 * Biometric availability status; the numbers are explicit and value 2 is not defined.
 */
namespace ObvaTo.VelneLin.Services;

public enum BiometricIdStatus
{
    None = 0,
    NoDeviceSecuirity = 1,
    NoPermission = 3,
    Active = 4,
}
