/*
 * Static facade that resolves the platform-specific IPlatformService from Xamarin.Forms
 * DependencyService on every call. It forwards barcode scanning, contact reading, biometric checks
 * and installer lookup to that service. The biometric and installer members tolerate an unresolved
 * service by returning None or an empty string, or by doing nothing. The scan and contact members
 * call the resolved instance directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using ObvaTo.VelneLin.Db;

namespace ObvaTo.VelneLin.Services
{
    public static class PlatformService
    {
        public static Task<BarCodeResult> ScanAsync()
        {
            // Unlike the biometric members, this call has no null-conditional, so it needs a
            // registered implementation.
            return DependencyService.Get<IPlatformService>().ScanAsync();
        }

        public static List<ContactPhoneData> GetContactPhones()
        {
            return DependencyService.Get<IPlatformService>().GetContactPhones();
        }

        public static Task<IReadOnlyCollection<PhoneContact>> GetPhoneContacts(bool needLoadThumbanailImages = false)
        {
            // The thumbnail flag is forwarded unchanged and defaults to false.
            return DependencyService.Get<IPlatformService>().GetPhoneContacts(needLoadThumbanailImages);
        }

        public static void ClearCachePhoneContacts()
        {
            DependencyService.Get<IPlatformService>().ClearCachePhoneContacts();
        }

        public static BiometricIdStatus BiometricGetStatus()
        {
            // If Get yields null, the ?. short-circuits and ?? returns BiometricIdStatus.None. The
            // same pattern gives BiometricTypes.None below.
            return DependencyService.Get<IPlatformService>()?.BiometricGetStatus() ?? BiometricIdStatus.None;
        }

        public static BiometricTypes BiometricGetTypes()
        {
            return DependencyService.Get<IPlatformService>()?.BiometricGetTypes() ?? BiometricTypes.None;
        }

        public static void BiometricStartAuthenticate(System.Action onSucces, System.Action onFailed)
        {
            // Both callbacks are passed through; with no service resolved, neither is ever
            // invoked.
            DependencyService.Get<IPlatformService>()?.BiometricStartAuthenticate(onSucces, onFailed);
        }

        public static void BiometricCancelAuthenticate()
        {
            DependencyService.Get<IPlatformService>()?.BiometricCancelAuthenticate();
        }

        public static string GetAppInstaller()
        {
            // An unresolved service, or a null result from it, becomes an empty string, so callers
            // never receive null.
            return DependencyService.Get<IPlatformService>()?.GetAppInstaller() ?? string.Empty;
        }
    }
}
