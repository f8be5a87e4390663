// Stand-in for the Android build of Xamarin.Essentials: the members the app calls, working on the device
// (Android.StandIn.Phone). Launcher and PhoneDialer hand their intents to the phone, which keeps them; Share
// hands it the file or the text, which it keeps in Shared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Permission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static readonly Dictionary<int, TaskCompletionSource<Permission[]>> s_requests = new Dictionary<int, TaskCompletionSource<Permission[]>>();
        private static Activity s_activity;
        private static int s_requestCode = 20;

        internal static Activity CurrentActivity => Phone.TopActivity ?? s_activity;

        /// <summary>
        /// Here Init only remembers the activity, and CurrentActivity asks the phone for its top
        /// activity before falling back to it; Xamarin.Essentials' Init also registers activity
        /// lifecycle callbacks so that it can follow the current activity itself.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => s_activity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            TaskCompletionSource<Permission[]> request;
            lock (s_requests)
            {
                if (!s_requests.Remove(requestCode, out request))
                    return;
            }
            request.TrySetResult(grantResults);
        }

        internal static Task<Permission[]> RequestPermissionsAsync(string[] permissions)
        {
            var activity = CurrentActivity ?? throw new NullReferenceException("You must call Xamarin.Essentials.Platform.Init(Activity, Bundle).");
            var request = new TaskCompletionSource<Permission[]>();
            int code;
            lock (s_requests)
            {
                code = ++s_requestCode;
                s_requests[code] = request;
            }
            AndroidX.Core.App.ActivityCompat.RequestPermissions(activity, permissions, code);
            return request.Task;
        }
    }

    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4,
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            /// <summary>
            /// Here the status comes only from the phone's grant records. Xamarin.Essentials first
            /// checks that each required permission is declared in AndroidManifest.xml and throws a
            /// PermissionException when one is not; this code makes no such check.
            /// </summary>
            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(RequiredPermissions.All(p => Phone.CheckPermission(p.androidPermission) == Permission.Granted)
                    ? PermissionStatus.Granted : PermissionStatus.Denied);

            public override async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                    return PermissionStatus.Granted;
                var results = await Platform.RequestPermissionsAsync(RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission).ToArray());
                return results.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }

        public class ContactsRead : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { (Android.Manifest.Permission.ReadContacts, true) };
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>The device is always on the internet, so the connection never changes.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Phone.ScreenWidth, Phone.ScreenHeight, Phone.ScreenDensity);
    }

    public static class DeviceInfo
    {
        public static string Model => Phone.Model;

        public static string Manufacturer => Phone.Manufacturer;
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Phone.AppVersion;
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Directory.CreateDirectory(Phone.CacheDirectory).FullName;

        public static string AppDataDirectory => Directory.CreateDirectory(Phone.AppDataDirectory).FullName;
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath)
            : base(fullPath)
        {
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
    }

    /// <summary>The share sheet: the phone keeps what is shared.</summary>
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request) => Hand(request.Title, request.File.FullPath);

        public static Task RequestAsync(ShareTextRequest request) => Hand(request.Title, request.Text);

        private static Task Hand(string title, string shared)
        {
            lock (Phone.Shared)
                Phone.Shared.Add(shared);
            Phone.Tell($"Отправить «{title}»: {shared}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Phone.ClipboardText = text;
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Phone.StartActivity(Phone.AppContext, View(uri.AbsoluteUri), -1);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri)
        {
            try
            {
                Phone.StartActivity(Phone.AppContext, View(uri), -1);
                return Task.FromResult(true);
            }
            catch (ActivityNotFoundException)
            {
                return Task.FromResult(false);
            }
        }

        private static Intent View(string uri) =>
            new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).SetFlags(ActivityFlags.NewTask);
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            try
            {
                Phone.StartActivity(Phone.AppContext, new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number)).SetFlags(ActivityFlags.NewTask), -1);
            }
            catch (ActivityNotFoundException)
            {
                throw new FeatureNotSupportedException();
            }
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    /// <summary>Kept in shared_prefs.txt in the app's folder, one "key value" a line.</summary>
    public static class Preferences
    {
        private static string FilePath => Path.Combine(Phone.AppDataDirectory, "shared_prefs.txt");

        public static DateTime Get(string key, DateTime defaultValue) =>
            Read().TryGetValue(key, out var value) ? DateTime.FromBinary(long.Parse(value)) : defaultValue;

        public static void Set(string key, DateTime value)
        {
            lock (typeof(Preferences))
            {
                var all = Read();
                all[key] = value.ToBinary().ToString();
                Directory.CreateDirectory(Phone.AppDataDirectory);
                File.WriteAllLines(FilePath, all.Select(p => p.Key + " " + p.Value));
            }
        }

        private static Dictionary<string, string> Read()
        {
            lock (typeof(Preferences))
            {
                return !File.Exists(FilePath) ? new Dictionary<string, string>()
                    : File.ReadAllLines(FilePath).Select(l => l.Split(' ', 2)).ToDictionary(p => p[0], p => p[1]);
            }
        }
    }
}
