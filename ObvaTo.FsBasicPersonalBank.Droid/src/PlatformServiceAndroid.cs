/*
 * This is the Android side of IPlatformService, reached through the Xamarin.Forms dependency
 * service. Its methods forward to feature services for barcode scanning, phone contacts and
 * biometric authentication. Init must be called with the main activity before any other member. It
 * stores the activity, hands it to the biometric and contact-phone services, and creates the
 * contacts service. Both fields are static, so every instance shares them and a later Init
 * replaces them.
 */
using Android.App;
using Android.Content;
using ObvaTo.VelneLin.Services;
using ObvaTo.FsBasicPersonalBank.Droid.BarCode;
using ObvaTo.FsBasicPersonalBank.Droid.BiometricId;
using ObvaTo.FsBasicPersonalBank.Droid.ContactPhone;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(ObvaTo.FsBasicPersonalBank.Droid.PlatformServiceAndroid))]

namespace ObvaTo.FsBasicPersonalBank.Droid
{
    /// <summary>
    /// Реализация функционала для Android
    /// </summary>
    public class PlatformServiceAndroid : IPlatformService
    {
        /// <summary>
        /// Used by scanning and by the installer lookup, and null until Init runs.
        /// </summary>
        private static Activity _mainActivity;

        public static void Init(Activity mainActivity)
        {
            _mainActivity = mainActivity;
            BiometricIdService.Init(mainActivity);
            ContactPhoneService.Init(mainActivity);
            // Each Init creates a new instance, so state held by the previous contacts service is
            // no longer used.
            contactsService = new ContactsService();
        }

        #region Barcode

        /// <summary>
        /// Запуск сканирования
        /// </summary>
        public async Task<BarCodeResult> ScanAsync()
        {
            // The stored activity is passed to the scanner, so scanning before Init passes null.
            return await BarCodeService.ScanAsync(_mainActivity);
        }

        #endregion

        #region Phone Contacts

        /// <summary>
        /// Список телефонных контактов из адресной книги
        /// </summary>
        public List<ContactPhoneData> GetContactPhones()
        {
            return ContactPhoneService.GetContactPhones();
        }

        /// <summary>
        /// GetPhoneContacts and ClearCachePhoneContacts call through this field, so both throw a
        /// NullReferenceException if Init has not run.
        /// </summary>
        static private ContactsService contactsService;
        public Task<IReadOnlyCollection<PhoneContact>> GetPhoneContacts(bool needLoadThumbanailImages = false)
        {
            return contactsService.GetPhoneContacts(needLoadThumbanailImages);
        }
        public void ClearCachePhoneContacts()
        {
            contactsService.ClearCachePhoneContacts();
        }

        #endregion

        #region Biometric

        /// <summary>
        /// Получить статус биометрии
        /// </summary>
        public BiometricIdStatus BiometricGetStatus()
        {
            return BiometricIdService.GetStatus();
        }

        /// <summary>
        /// Получить типы биометрии
        /// </summary>
        public BiometricTypes BiometricGetTypes()
        {
            // По умолчанию пока отдаю только отпечаток пальца, которые поддерживают все устройства
            return BiometricTypes.TouchId;
        }

        /// <summary>
        /// Запуск аутентификации
        /// </summary>
        public void BiometricStartAuthenticate(Action onSucces, Action onFailed)
        {
            BiometricIdService.StartAuthenticate(onSucces, onFailed);
        }

        /// <summary>
        /// Отмена аутентификации
        /// </summary>
        public void BiometricCancelAuthenticate()
        {
            BiometricIdService.CancelAuthenticate();
        }

        public string GetAppInstaller()
        {
            // Looks up which package installed this app, using the app's own package name. The
            // result may be null when no installer is recorded.
            return _mainActivity.PackageManager.GetInstallerPackageName(_mainActivity.ApplicationContext.PackageName);
        }

        #endregion
    }
}
