/*
 * Gathers platform-specific features behind one interface: barcode scanning, contact lookup with a
 * clearable cache, biometrics and an installer query. BiometricStartAuthenticate reports its
 * outcome only through the two callbacks, with no return value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvaTo.VelneLin.Services;

public interface IPlatformService
{
    Task<BarCodeResult> ScanAsync();

    List<ContactPhoneData> GetContactPhones();

    Task<IReadOnlyCollection<PhoneContact>> GetPhoneContacts(bool needLoadThumbanailImages = false);

    /// <summary>
    /// Clears the cache of contacts read through GetPhoneContacts.
    /// </summary>
    void ClearCachePhoneContacts();

    BiometricIdStatus BiometricGetStatus();

    BiometricTypes BiometricGetTypes();

    void BiometricStartAuthenticate(Action onSucces, Action onFailed);

    void BiometricCancelAuthenticate();

    string GetAppInstaller();
}
