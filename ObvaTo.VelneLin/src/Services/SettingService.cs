/*
 * Static settings store spread over three places: the Xamarin.Forms Application.Properties
 * dictionary captured by Init, a database settings table reached through DbStorage, and
 * Xamarin.Essentials Preferences for one date. Of the members that touch the captured application,
 * only DeviceID, PushToken and ShowPush check it for null, so Init must run before the others are
 * used. Values written to Application.Properties are persisted by SaveSettings through
 * SavePropertiesAsync. DeviceID and PushToken write to both the database and the properties.
 * ShowHiddenContracts and SetSetting write only to the database and block until that write
 * completes.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObvaTo.VelneLin.Db;

namespace ObvaTo.VelneLin.Services
{
    public static class SettingService
    {
        /// <summary>
        /// Captured by Init and null until then; calling Init again replaces it.
        /// </summary>
        static Application _application;

        public static void Init(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// The id is resolved in order: first the database setting, then Application.Properties
        /// (copied back into the database when found), and finally a new GUID written to both
        /// stores. For example, a fresh install with both stores empty returns a new 36-character
        /// hyphenated GUID string.
        /// </summary>
        public static string DeviceID
        {
            get
            {
                var deviceId = DbStorage.Database.GetSetting("DeviceID");

                if (!string.IsNullOrWhiteSpace(deviceId))
                    return deviceId;

                if (_application != null)
                {
                    if (_application.Properties.TryGetValue("DeviceID", out object deviceIdProperty))
                        deviceId = (string)deviceIdProperty;

                    if (!string.IsNullOrWhiteSpace(deviceId))
                    {
                        // This write is not awaited, so the getter returns the id without waiting
                        // for the database to store it.
                        DbStorage.Database.SetSettingAsync("DeviceID", deviceId);

                        return deviceId;
                    }
                }

                deviceId = Guid.NewGuid().ToString();

                DbStorage.Database.SetSettingAsync("DeviceID", deviceId);

                if (_application != null)
                {
                    // The code updates an existing key or adds a missing one, so the key exists
                    // afterward and Add never meets a duplicate key.
                    if (_application.Properties.ContainsKey("DeviceID"))
                        _application.Properties["DeviceID"] = deviceId;
                    else
                        _application.Properties.Add("DeviceID", deviceId);
                }

                return deviceId;
            }
        }

        public static string PushToken
        {
            get
            {
                // The getter reads only the database, never the Application.Properties copy the
                // setter also writes; a missing or blank token comes back as an empty string.
                var pushToken = DbStorage.Database.GetSetting("PushToken");
                if (!string.IsNullOrWhiteSpace(pushToken))
                    return pushToken;

                return string.Empty;
            }
            set
            {
                // The database write is not awaited, and the value is mirrored into
                // Application.Properties only after Init has run.
                DbStorage.Database.SetSettingAsync("PushToken", value);

                if (_application != null)
                {
                    if (_application.Properties.ContainsKey("PushToken"))
                        _application.Properties["PushToken"] = value;
                    else
                        _application.Properties.Add("PushToken", value);
                }
            }
        }

        public static string AcceptFilesVersion
        {
            get
            {
                // A missing key reads as an empty string; a present value is cast to string, so it
                // must have been stored as one.
                return _application.Properties.TryGetValue("AcceptFilesVersion", out var result) ? (string)result : string.Empty;
            }
            set
            {
                if (_application.Properties.TryGetValue("AcceptFilesVersion", out var result)) _application.Properties["AcceptFilesVersion"] = value;
                else _application.Properties.Add("AcceptFilesVersion", value);
            }
        }

        public static bool NotOfferSettings
        {
            get
            {
                // The bool flags that follow share this pattern: a missing key reads as false, and
                // the setter overwrites or adds the key, so repeated sets are harmless.
                return _application.Properties.TryGetValue("NotOfferSettings", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("NotOfferSettings", out var result)) _application.Properties["NotOfferSettings"] = value;
                else _application.Properties.Add("NotOfferSettings", value);
            }
        }

        public static bool NotOfferSetPin
        {
            get
            {
                return _application.Properties.TryGetValue("NotOfferSetPin", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("NotOfferSetPin", out var result)) _application.Properties["NotOfferSetPin"] = value;
                else _application.Properties.Add("NotOfferSetPin", value);
            }
        }

        public static DateTime LastSetPinOfferDateTime
        {
            // Kept in Preferences rather than Application.Properties, so it works before Init and
            // does not depend on SaveSettings; a missing value reads as DateTime.MinValue.
            get { return Preferences.Get("LastSetPinOfferDateTime", DateTime.MinValue); }
            set { Preferences.Set("LastSetPinOfferDateTime", value); }
        }

        public static DateTime NotOfferSetPush
        {
            // This setting holds a DateTime, not a flag; a missing key reads as DateTime.MinValue,
            // and a stored value is cast back to DateTime.
            get { return _application.Properties.TryGetValue("NotOfferSetPush", out var result) ? (DateTime)result : DateTime.MinValue; }
            set
            {
                if (_application.Properties.TryGetValue("NotOfferSetPush", out var result)) _application.Properties["NotOfferSetPush"] = value;
                else _application.Properties.Add("NotOfferSetPush", value);
            }
        }

        public static bool NotUseAccept
        {
            get
            {
                return _application.Properties.TryGetValue("NotUseAccept", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("NotUseAccept", out var result)) _application.Properties["NotUseAccept"] = value;
                else _application.Properties.Add("NotUseAccept", value);
            }
        }

        public static bool IsPushEnabled
        {
            get
            {
                return _application.Properties.TryGetValue("IsPushEnabled", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("IsPushEnabled", out var result)) _application.Properties["IsPushEnabled"] = value;
                else _application.Properties.Add("IsPushEnabled", value);
            }
        }

        public static bool UseBiometricId
        {
            get
            {
                return _application.Properties.TryGetValue("UseBiometricId", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("UseBiometricId", out var result)) _application.Properties["UseBiometricId"] = value;
                else _application.Properties.Add("UseBiometricId", value);
            }
        }

        public static bool UsePin
        {
            get
            {
                return _application.Properties.TryGetValue("UsePin", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("UsePin", out var result)) _application.Properties["UsePin"] = value;
                else _application.Properties.Add("UsePin", value);
            }
        }

        public static bool UseAlias
        {
            get
            {
                return _application.Properties.TryGetValue("UseAlias", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("UseAlias", out var result)) _application.Properties["UseAlias"] = value;
                else _application.Properties.Add("UseAlias", value);
            }
        }

        public static bool ShowClosedContracts
        {
            get
            {
                return _application.Properties.TryGetValue("ShowClosedContracts", out var result) ? (bool)result : false;
            }
            set
            {
                if (_application.Properties.TryGetValue("ShowClosedContracts", out var result)) _application.Properties["ShowClosedContracts"] = value;
                else _application.Properties.Add("ShowClosedContracts", value);
            }
        }

        /// <summary>
        /// The value is stored in the database as the text from bool.ToString, "True" or "False",
        /// and Convert.ToBoolean parses it back; a blank or missing value reads as false.
        /// </summary>
        public static bool ShowHiddenContracts
        {
            get
            {
                string propertyName = "ShowHiddenContracts";
                var value = DbStorage.Database.GetSetting(propertyName);

                return !string.IsNullOrWhiteSpace(value) && Convert.ToBoolean(value);
            }
            set
            {
                string propertyName = "ShowHiddenContracts";

                // Blocks the caller until the database write has finished.
                Task.Run(() => DbStorage.Database.SetSettingAsync(propertyName, value.ToString())).Wait();
            }
        }

        public static bool IsAllChargesVisible
        {
            get
            {
                // The && short-circuits, so a missing key gives false before the cast is
                // attempted.
                return _application.Properties.TryGetValue("IsAllChargesVisible", out var result) && (bool)result;
            }
            set
            {
                if (_application.Properties.TryGetValue("IsAllChargesVisible", out var result))
                    _application.Properties["IsAllChargesVisible"] = value;
                else
                    _application.Properties.Add("IsAllChargesVisible", value);
            }
        }

        public static string LastLogin
        {
            get
            {
                return _application.Properties.TryGetValue("LastLogin", out var result) ? (string)result : string.Empty;
            }
            set
            {
                // Null or blank values are ignored, so this setter can replace the stored login
                // but never clear it; LastAlias and LastFIO behave the same way.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                if (_application.Properties.TryGetValue("LastLogin", out var result))
                    _application.Properties["LastLogin"] = value;
                else
                    _application.Properties.Add("LastLogin", value);
            }
        }

        public static string LastAlias
        {
            get
            {
                return _application.Properties.TryGetValue("LastAlias", out var result) ? (string)result : string.Empty;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                if (_application.Properties.TryGetValue("LastAlias", out var result))
                    _application.Properties["LastAlias"] = value;
                else
                    _application.Properties.Add("LastAlias", value);
            }
        }

        public static bool SavedVip
        {
            get
            {
                return _application.Properties.TryGetValue("SavedVip", out var result) && (bool)result;
            }
            set
            {
                if (_application.Properties.TryGetValue("SavedVip", out var result))
                    _application.Properties["SavedVip"] = value;
                else
                    _application.Properties.Add("SavedVip", value);
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited; it returns to the caller once
        /// SavePropertiesAsync yields, so the save may still be in progress.
        /// </summary>
        public static async void SaveSettings()
        {
            await _application.SavePropertiesAsync();
        }

        public static string LastFIO
        {
            get
            {
                return _application.Properties.TryGetValue("LastFIO", out var result) ? (string)result : string.Empty;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                if (_application.Properties.TryGetValue("LastFIO", out var result))
                    _application.Properties["LastFIO"] = value;
                else
                    _application.Properties.Add("LastFIO", value);
            }
        }

        public static bool FirstTurnOn
        {
            get
            {
                // The default is inverted here: a missing key reads as true, so the app reports a
                // first start until something stores false.
                return !_application.Properties.TryGetValue("FirstTurnOn", out var result) || (bool)result;
            }
            set
            {
                if (_application.Properties.TryGetValue("FirstTurnOn", out var result))
                    _application.Properties["FirstTurnOn"] = value;
                else
                    _application.Properties.Add("FirstTurnOn", value);
            }
        }

        /// <summary>
        /// title and message are only tested for blankness. The alert itself lists the stored
        /// pushes returned by GetAllPushAsync(5), each as a dd.MM.yyyy HH:mm time, the message and
        /// a blank line. Nothing is shown when Init has not run, when MainPage is not a
        /// NavigationPage, or when the list is empty.
        /// </summary>
        public static async void ShowPush(string title, string message)
        {
            if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(message)) return;

            if (_application == null) return;

            var mp = _application.MainPage as NavigationPage;

            if (mp == null) return;

            var pushList = await DbStorage.Database.GetAllPushAsync(5);

            if (pushList.Count == 0) return;

            var strBuilder = new StringBuilder();

            foreach (var push in pushList)
            {
                strBuilder.AppendLine(push.Time.ToString("dd.MM.yyyy HH:mm"));
                strBuilder.AppendLine(push.Message);
                strBuilder.AppendLine();
            }

            await mp.DisplayAlert("Последние оповещения", strBuilder.ToString(), "Ok");
        }

        /// <summary>
        /// Blocks until the database write has finished, so a GetSetting right after sees the value.
        /// </summary>
        public static void SetSetting(string propertyName, string value) => Task.Run(() => DbStorage.Database.SetSettingAsync(propertyName, value)).Wait();

        /// <summary>
        /// Reads straight from the same database table that SetSetting, DeviceID, PushToken and
        /// ShowHiddenContracts write to.
        /// </summary>
        public static string GetSetting(string propertyName) => DbStorage.Database.GetSetting(propertyName);

        /// <summary>
        /// A mutable static field that is never persisted, so it is true again on every process
        /// start until code changes it.
        /// </summary>
        public static bool BiometricOnLogin = true;
    }
}
