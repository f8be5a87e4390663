/*
 * Reads every phone number from the device contacts and returns number and name pairs with
 * duplicate numbers removed. Init must run first to supply the activity used for the permission
 * check and the content query.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.App;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.FsBasicPersonalBank.Droid.ContactPhone
{
    /// <summary>
    /// Реализация работы с телефонной книжкой устройства для android
    /// </summary>
    public static class ContactPhoneService
    {
        private static Activity _mainActivity;

        /// <summary>
        /// Инициализировать сервис (получить активити)
        /// </summary>
        /// <param name="mainActivity">Активити</param>
        public static void Init(Activity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        /// <summary>
        /// Получить телефоны из телефонной книжки
        /// </summary>
        /// <returns></returns>
        public static List<ContactPhoneData> GetContactPhones()
        {
            var result = new List<ContactPhoneData>();

            // Any exception is swallowed, including one from calling this before Init, and the
            // entries gathered so far are returned.
            try
            {
                // Without the contacts permission, a request with code 1 is sent and an empty list
                // is returned at once; the caller has to call again once permission is granted.
                if (_mainActivity.CheckPermission(Android.Manifest.Permission.ReadContacts, Process.MyPid(), Process.MyUid()) != Android.Content.PM.Permission.Granted)
                {
                    var requiredPermissions = new[] { Android.Manifest.Permission.ReadContacts };
                    _mainActivity.RequestPermissions(requiredPermissions, 1);
                    return result;
                }

                var contactsUri = ContactsContract.CommonDataKinds.Phone.ContentUri;
                string[] projection = {
                ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Number,
                ContactsContract.CommonDataKinds.Phone.InterfaceConsts.DisplayName};

                var cursor = _mainActivity.ContentResolver.Query(contactsUri, projection, null, null, null);
                var phoneCash = new Dictionary<string, string>();
                // Strips every character except digits and plus signs.
                var regex = new Regex("[^0-9+]");

                if (cursor.MoveToFirst())
                {
                    do
                    {
                        var phone = regex.Replace(cursor.GetString(0), string.Empty);

                        // Example: "8 (912) 345-67-89" becomes "89123456789", eleven characters
                        // starting with 8, and is rewritten to "+79123456789".
                        if (phone.Length == 11 && phone[0] == '8')
                        {
                            // привести к формату +7ХХХХХХХХХХ
                            phone = "+7" + phone.Substring(1);
                        }

                        // Duplicates are compared after normalising, so "8 912…" and "+7 912…"
                        // collapse into one entry that keeps the first name seen.
                        if (!phoneCash.ContainsKey(phone))
                        {
                            result.Add(new ContactPhoneData
                            {
                                Number = phone,
                                Name = cursor.GetString(1)
                            });

                            phoneCash.Add(phone, null);
                        }
                    }
                    while (cursor.MoveToNext());
                }

                cursor.Close();
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
