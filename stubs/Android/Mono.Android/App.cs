// Stand-in for Mono.Android's Android.App, Android.Content (+ .PM, .Res) and the Android / Android.Manifest
// constants: contexts, activities and intents as the app's Android code uses them. The system side (starting
// activities, permissions, packages, content) is Android.StandIn.Phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string UseBiometric = "android.permission.USE_BIOMETRIC";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
        }
    }

    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateFocused = 16842908;
            public const int StateEnabled = 16842910;
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string FingerprintService = "fingerprint";
        public const string KeyguardService = "keyguard";

        private Resources _resources;

        public Context ApplicationContext => Android.App.Application.Context;

        public ContentResolver ContentResolver => Phone.ContentResolver;

        public PackageManager PackageManager => Phone.PackageManager;

        public string PackageName => Phone.PackageName;

        public Resources Resources => _resources ??= new Resources();

        public Resources.Theme Theme { get; } = new Resources.Theme();

        /// <summary>
        /// The pid and uid arguments are ignored here, so the answer is the same for any process;
        /// Android checks the permission for the given process and user.
        /// </summary>
        public Permission CheckPermission(string permission, int pid, int uid) => Phone.CheckPermission(permission);

        public Permission CheckSelfPermission(string permission) => Phone.CheckPermission(permission);

        public Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);

        /// <summary>
        /// This stub's body is empty, so the theme is never applied; in Android, SetTheme sets the
        /// context's base theme.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
        }

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryHome = "android.intent.category.HOME";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The packageContext argument is ignored and only the type is kept; Android builds the
        /// component from the context's package together with the class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public string Package { get; set; }

        public ActivityFlags Flags { get; set; }

        public List<string> Categories { get; } = new List<string>();

        /// <summary>The activity class an explicit intent names.</summary>
        public Type Component { get; private set; }

        /// <summary>The intent a chooser offers.</summary>
        public Intent Target { get; private set; }

        /// <summary>The title of a chooser.</summary>
        public string Title { get; private set; }

        /// <summary>
        /// The target and title are kept in this stub's own properties; Android places them in the
        /// chooser intent's extras.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser) { Target = target, Title = title };

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        /// <summary>
        /// The text is a plain action, data and type line, unlike Android's bracketed form of the
        /// intent.
        /// </summary>
        public override string ToString() => $"{Action} {Data}{(Type == null ? "" : " " + Type)}".Trim();
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// The sortOrder argument is ignored, so rows are not sorted as Android would sort them.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Phone.Query(uri, projection, selection, selectionArgs);

        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => Phone.OpenContent(uri);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public string GetInstallerPackageName(string packageName) =>
            packageName == Phone.PackageName ? Phone.Installer : null;

        public Intent GetLaunchIntentForPackage(string packageName) =>
            Phone.FindApp(packageName) == null ? null : new Intent(Intent.ActionMain) { Package = packageName };

        /// <summary>
        /// The flags argument is ignored, and for other installed apps VersionName stays null,
        /// whereas Android fills in the version name of any package it finds.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == Phone.PackageName)
                return new PackageInfo { PackageName = packageName, VersionName = Phone.AppVersion };
            if (Phone.FindApp(packageName) == null)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }

        public int[] Colors { get; }
    }

    public class Resources : Java.Lang.Object
    {
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Phone.LoadDrawable(id);

        /// <summary>
        /// The theme argument is ignored; Android resolves themed attributes of the drawable
        /// against it.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => Phone.LoadDrawable(id);

        public class Theme : Java.Lang.Object
        {
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool Exported { get; set; }

        public bool ResizeableActivity { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    /// <summary>The links and actions an activity takes (the manifest's intent-filter).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }
    }

    public class Application : ContextWrapper
    {
        /// <summary>The context of the app's process.</summary>
        public static Context Context => Phone.AppContext;
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public bool IsKeyguardSecure => Phone.ScreenLockSecure;
    }

    public class Activity : ContextWrapper
    {
        internal readonly List<View> Views = new List<View>();
        internal Activity Caller;
        internal int RequestCode = -1;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; internal set; }

        public virtual void SetContentView(int layoutResID) => Phone.Inflate(this, layoutResID);

        public View FindViewById(int id) => Views.Find(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual void Finish() => Phone.Finish(this);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, intent, requestCode);

        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back)
                return false;
            OnBackPressed();
            return true;
        }

        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);

        internal void PerformStart() => OnStart();

        internal void PerformRestart() => OnRestart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
