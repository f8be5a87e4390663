// Stand-in only, no Android API: the phone's system side that the stand-in Android classes share. It keeps
// what the phone is (its data, set by stubs/AndroidDevice from device.json), starts and finishes activities
// on the main looper, asks its user (permission requests, the gallery picker, the app's alerts) and keeps
// what happened (intents handed to other apps, toasts, a crash).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    /// <summary>A contact in the phone's address book.</summary>
    public sealed class Contact
    {
        /// <summary>
        /// Holds the phone as static state: its settings, contacts, gallery, installed apps and
        /// granted permissions, and logs of opened intents, toasts, dialogs and a crash.
        /// StartActivity posts launches to the main looper. Launch, Finish, MoveToBack and
        /// BringToFront move the activity stack through pause, stop, restart, start and resume, and
        /// InForeground tracks whether the top activity is resumed. Ask turns a question into a
        /// PhoneDialog whose Answer completes when Choose is called, and Choose also removes the
        /// dialog from Dialogs. Content queries, file opens and layout inflation read the contacts,
        /// the gallery paths and the app's Resource classes.
        /// </summary>
        public string Name { get; set; }

        public List<string> Phones { get; set; } = new List<string>();

        /// <summary>Path of the contact's photo, or null.</summary>
        public string Photo { get; set; }

        public DateTime Updated { get; set; }
    }

    /// <summary>Another app installed on the phone and the URI schemes it opens.</summary>
    public sealed class InstalledApp
    {
        public string Package { get; set; }

        public List<string> Schemes { get; set; } = new List<string>();
    }

    /// <summary>Something the phone shows and waits for its user to answer by one of the buttons.</summary>
    public sealed class PhoneDialog
    {
        private readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PhoneDialog(string kind, string title, string message, IEnumerable<string> buttons)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
        }

        /// <summary>"alert", "actionsheet", "permission" or "picker".</summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public Task<string> Answer => _answer.Task;

        public bool IsAnswered => _answer.Task.IsCompleted;

        /// <summary>Presses a button; null dismisses the dialog without one.</summary>
        public void Choose(string button)
        {
            if (button != null && !Buttons.Contains(button))
                throw new ArgumentException($"No button «{button}» in: {string.Join(", ", Buttons)}");
            lock (Phone.Dialogs)
                Phone.Dialogs.Remove(this);
            _answer.TrySetResult(button);
        }

        public override string ToString() =>
            $"[{Kind}] {Title}{(Title != null && Message != null ? ": " : "")}{Message} [{string.Join("] [", Buttons)}]";
    }

    public static class Phone
    {
        internal static readonly object Sync = new object();

        private static readonly string[] s_runtimePermissions =
        {
            Manifest.Permission.Camera, Manifest.Permission.ReadContacts, Manifest.Permission.PostNotifications,
            "android.permission.WRITE_CONTACTS", "android.permission.READ_EXTERNAL_STORAGE", "android.permission.ACCESS_FINE_LOCATION",
        };

        private static readonly List<Activity> s_activities = new List<Activity>();
        private static readonly Dictionary<int, (Assembly Assembly, string Kind, string Name)> s_resources = new Dictionary<int, (Assembly, string, string)>();
        private static FingerprintListener s_fingerprint;

        // What the phone is.
        public static int SdkInt { get; set; } = 33;
        public static string Model { get; set; } = "Pixel 5";
        public static string Manufacturer { get; set; } = "Google";
        public static string PackageName { get; set; } = "obvato.norsatec.droid";
        public static string AppVersion { get; set; } = "1.0";
        public static string Installer { get; set; } = "com.android.vending";
        public static string AppDataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "androiddevice", "files");
        public static string CacheDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "androiddevice", "cache");
        public static double ScreenWidth { get; set; } = 1080;
        public static double ScreenHeight { get; set; } = 2340;
        public static double ScreenDensity { get; set; } = 2.75;
        public static bool FingerprintHardware { get; set; } = true;
        public static bool FingerprintEnrolled { get; set; } = true;
        public static bool ScreenLockSecure { get; set; } = true;
        public static List<Contact> Contacts { get; } = new List<Contact>();
        public static List<string> Gallery { get; } = new List<string>();
        public static List<InstalledApp> Apps { get; } = new List<InstalledApp>();
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        // What happened on it.
        public static List<Intent> OpenedIntents { get; } = new List<Intent>();
        public static List<string> Toasts { get; } = new List<string>();
        public static List<PhoneDialog> Dialogs { get; } = new List<PhoneDialog>();
        public static string ClipboardText { get; set; }
        /// <summary>What the app handed to the share sheet: a file's path, or a text.</summary>
        public static List<string> Shared { get; } = new List<string>();
        public static bool TorchOn { get; set; }
        public static Exception CrashError { get; private set; }

        /// <summary>A dialog was shown; whoever drives the phone answers it with PhoneDialog.Choose.</summary>
        public static event Action<PhoneDialog> DialogShown;

        /// <summary>What is on the screen changed (an activity or a page came up or went away).</summary>
        public static event Action ScreenChanged;

        /// <summary>A passing message: a toast, an intent handed to another app, a crash.</summary>
        public static event Action<string> Notice;

        public static Context AppContext { get; } = new Application();
        public static ContentResolver ContentResolver { get; } = new ContentResolver();
        public static PackageManager PackageManager { get; } = new PackageManager();

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Sync)
                    return s_activities.ToList();
            }
        }

        public static Activity TopActivity
        {
            get
            {
                lock (Sync)
                    return s_activities.LastOrDefault();
            }
        }

        /// <summary>The views an activity's layout gave it.</summary>
        public static IReadOnlyList<View> ContentOf(Activity activity) => activity.Views.ToList();

        /// <summary>Whether the app is in the foreground (its top activity resumed).</summary>
        public static bool InForeground { get; private set; }

        public static bool FingerprintListening => s_fingerprint != null;

        public static void OnScreenChanged() => ScreenChanged?.Invoke();

        public static void Tell(string notice) => Notice?.Invoke(notice);

        /// <summary>Shows a dialog and waits for its answer (the pressed button, or null).</summary>
        public static Task<string> Ask(string kind, string title, string message, params string[] buttons)
        {
            var dialog = new PhoneDialog(kind, title, message, buttons);
            lock (Dialogs)
                Dialogs.Add(dialog);
            DialogShown?.Invoke(dialog);
            return dialog.Answer;
        }

        // Activities.

        /// <summary>Starts an activity of this app, hands a picker intent to the gallery, or another intent to the app that handles it.</summary>
        public static void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent.Component != null)
            {
                Looper.MainLooper.Post(() => Launch(intent, from as Activity, requestCode));
                return;
            }
            var target = intent.Action == Intent.ActionChooser ? intent.Target : intent;
            if (target.Action == Intent.ActionGetContent && target.Type != null && target.Type.StartsWith("image/"))
            {
                var activity = from as Activity;
                Looper.MainLooper.Post(async () =>
                {
                    MoveToBack();
                    var picture = await AskPictureAsync(intent.Title);
                    BringToFront(() => activity?.PerformActivityResult(requestCode, picture == null ? Result.Canceled : Result.Ok,
                        picture == null ? null : new Intent { Data = picture }));
                });
                return;
            }
            if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryHome))
            {
                Looper.MainLooper.Post(MoveToBack);
                Tell("Открыт рабочий стол");
                return;
            }
            // Another app is found only by its package or by the data's URI scheme, and the action
            // and MIME type are not matched, where Android's intent resolution also checks them.
            var app = intent.Package != null ? FindApp(intent.Package) : Apps.FirstOrDefault(a => a.Schemes.Contains(intent.Data?.Scheme));
            if (app == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            lock (OpenedIntents)
                OpenedIntents.Add(intent);
            Tell($"Открыто в {app.Package}: {intent}");
        }

        public static InstalledApp FindApp(string packageName) => Apps.FirstOrDefault(a => a.Package == packageName);

        /// <summary>
        /// Creates the activity and runs it up to resumed, over the one on top; a single-top activity that is
        /// on top gets the intent instead, brought to the front if need be (main looper only).
        /// </summary>
        public static Activity Launch(Intent intent, Activity caller = null, int requestCode = -1, Bundle bundle = null)
        {
            var top = TopActivity;
            if (top?.GetType() == intent.Component && intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
            {
                if (InForeground)
                    top.PerformPause();
                else
                {
                    top.PerformRestart();
                    top.PerformStart();
                }
                InForeground = true;
                top.PerformNewIntent(intent);
                top.PerformResume();
                OnScreenChanged();
                return top;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            var previous = TopActivity;
            if (InForeground)
                previous?.PerformPause();
            lock (Sync)
                s_activities.Add(activity);
            activity.PerformCreate(bundle);
            activity.PerformStart();
            InForeground = true;
            activity.PerformResume();
            previous?.PerformStop();
            OnScreenChanged();
            return activity;
        }

        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Looper.MainLooper.Post(() =>
            {
                bool wasTop;
                lock (Sync)
                {
                    if (!s_activities.Contains(activity))
                        return;
                    wasTop = s_activities.Last() == activity;
                    s_activities.Remove(activity);
                }
                if (wasTop && InForeground)
                {
                    activity.PerformPause();
                    var next = TopActivity;
                    InForeground = next != null;
                    if (next != null)
                    {
                        next.PerformRestart();
                        next.PerformStart();
                        // Only Canceled with no data goes back to the caller here, whatever the
                        // finishing activity set, where Android delivers the code and data passed
                        // to setResult.
                        if (activity.Caller == next && activity.RequestCode >= 0)
                            next.PerformActivityResult(activity.RequestCode, Result.Canceled, null);
                        next.PerformResume();
                    }
                }
                activity.PerformStop();
                activity.PerformDestroy();
                OnScreenChanged();
            });
        }

        /// <summary>The app goes to the background: its top activity is paused and stopped (main looper only).</summary>
        public static void MoveToBack()
        {
            var top = TopActivity;
            if (top == null || !InForeground)
                return;
            InForeground = false;
            top.PerformPause();
            top.PerformStop();
            OnScreenChanged();
        }

        /// <summary>The app comes back to the foreground (main looper only); a result for it is delivered before it resumes.</summary>
        public static void BringToFront(Action deliverResult = null)
        {
            var top = TopActivity;
            if (top == null || InForeground)
                return;
            InForeground = true;
            top.PerformRestart();
            top.PerformStart();
            deliverResult?.Invoke();
            top.PerformResume();
            OnScreenChanged();
        }

        /// <summary>The back key (main looper only).</summary>
        public static void PressBack()
        {
            var top = TopActivity;
            if (top == null)
                return;
            top.OnKeyDown(Keycode.Back, new KeyEvent(Keycode.Back));
            top.OnKeyUp(Keycode.Back, new KeyEvent(Keycode.Back));
        }

        /// <summary>The gallery: the app is covered while its user picks a picture; null when none is picked.</summary>
        public static async Task<Android.Net.Uri> PickPictureAsync(string title)
        {
            MoveToBack();
            var picture = await AskPictureAsync(title);
            BringToFront();
            return picture;
        }

        private static async Task<Android.Net.Uri> AskPictureAsync(string title)
        {
            var names = Gallery.Select(Path.GetFileName).ToList();
            var answer = await Ask("picker", title ?? "Галерея", null, names.Concat(new[] { "Отмена" }).ToArray());
            var index = names.IndexOf(answer);
            return index < 0 ? null : Android.Net.Uri.Parse($"{Android.Provider.MediaStore.Images.Media.ExternalContentUri}/{index + 1}");
        }

        internal static void ShowToast(string text)
        {
            lock (Toasts)
                Toasts.Add(text);
            Tell("Тост: " + text);
        }

        internal static void Crash(Exception ex)
        {
            if (Android.Runtime.AndroidEnvironment.Raise(ex))
                return;
            CrashError = ex;
            Tell("Приложение остановлено: " + ex);
        }

        // Permissions.

        public static Permission CheckPermission(string permission)
        {
            // A permission outside the runtime list counts as granted here, even when the manifest
            // does not declare it, where Android denies undeclared permissions.
            lock (Sync)
                return !s_runtimePermissions.Contains(permission) || GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>Asks the user for each permission not yet granted, then tells the activity the results.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Looper.MainLooper.Post(async () =>
            {
                var asked = permissions.Where(p => CheckPermission(p) != Permission.Granted).Distinct().ToList();
                if (asked.Count > 0)
                    activity.PerformPause();
                foreach (var permission in asked)
                {
                    var what = permission switch
                    {
                        Manifest.Permission.ReadContacts => "доступ к контактам",
                        Manifest.Permission.Camera => "снимать фото и видео",
                        Manifest.Permission.PostNotifications => "отправлять уведомления",
                        _ => permission,
                    };
                    if (await Ask("permission", null, $"Разрешить приложению {what}?", "Разрешить", "Запретить") == "Разрешить")
                    {
                        lock (Sync)
                            GrantedPermissions.Add(permission);
                    }
                }
                if (asked.Count > 0)
                    activity.PerformResume();
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(CheckPermission).ToArray());
            });
        }

        // System services.

        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.FingerprintService when SdkInt >= 23 && FingerprintHardware => new Android.Hardware.Fingerprints.FingerprintManager(),
            Context.KeyguardService => new KeyguardManager(),
            _ => null,
        };

        /// <summary>The fingerprint sensor waits for a touch; a new authentication cancels the one before.</summary>
        internal static FingerprintListener ListenFingerprint(Action<bool> touched, Action canceled)
        {
            var listener = new FingerprintListener { Touched = touched, Canceled = canceled };
            var previous = s_fingerprint;
            s_fingerprint = listener;
            previous?.Cancel();
            return listener;
        }

        /// <summary>A finger touches the sensor; false when nothing was waiting for it.</summary>
        public static bool TouchFingerprint(bool enrolledFinger)
        {
            var listener = s_fingerprint;
            if (listener == null)
                return false;
            var matched = enrolledFinger && FingerprintEnrolled;
            if (matched)
                s_fingerprint = null;
            Looper.MainLooper.Post(() => listener.Touched(matched));
            return true;
        }

        internal sealed class FingerprintListener
        {
            public Action<bool> Touched;
            public Action Canceled;

            public void Cancel()
            {
                if (s_fingerprint == this)
                    s_fingerprint = null;
                Looper.MainLooper.Post(Canceled);
            }
        }

        // Content providers.

        internal static ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs)
        {
            var text = uri.ToString();
            List<Dictionary<string, string>> rows;
            if (text.StartsWith("content://com.android.contacts/"))
            {
                if (CheckPermission(Manifest.Permission.ReadContacts) != Permission.Granted)
                    throw new Java.Lang.SecurityException("Permission Denial: reading com.android.providers.contacts requires android.permission.READ_CONTACTS");
                var contacts = Contacts.Select((c, i) => (Id: (i + 1).ToString(), Contact: c)).ToList();
                if (uri.Equals(Android.Provider.ContactsContract.Contacts.ContentUri))
                {
                    rows = contacts.Select(c => new Dictionary<string, string>
                    {
                        ["_id"] = c.Id,
                        ["display_name"] = c.Contact.Name,
                        ["photo_uri"] = c.Contact.Photo == null ? null : $"{uri}/{c.Id}/photo",
                        ["contact_last_updated_timestamp"] = new DateTimeOffset(c.Contact.Updated).ToUnixTimeMilliseconds().ToString(),
                        ["has_phone_number"] = c.Contact.Phones.Count > 0 ? "1" : "0",
                    }).ToList();
                }
                else if (uri.Equals(Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri))
                {
                    rows = contacts.SelectMany(c => c.Contact.Phones.Select(p => new Dictionary<string, string>
                    {
                        ["contact_id"] = c.Id,
                        ["display_name"] = c.Contact.Name,
                        ["data1"] = p,
                    })).ToList();
                }
                else
                    return null;
            }
            else
                return null;

            // A selection is "column = ?" terms joined by AND, each taking the next argument.
            var terms = selection == null ? new string[0] : Regex.Split(selection, @"\s+AND\s+", RegexOptions.IgnoreCase);
            // Only "column = ?" terms joined by AND are understood here. A term of any other form
            // yields an empty column name and throws "no such column", where Android hands the
            // whole selection to SQLite.
            for (var i = 0; i < terms.Length; i++)
            {
                var column = Regex.Match(terms[i], @"^\s*(\w+)\s*=\s*\?\s*$").Groups[1].Value;
                var value = selectionArgs[i];
                rows = rows.Where(r => r.TryGetValue(column, out var v) ? v == value : throw new Java.Lang.Exception("no such column: " + column)).ToList();
            }
            projection ??= rows.FirstOrDefault()?.Keys.ToArray() ?? new string[0];
            return new RowCursor(rows.Select(r => projection.Select(c => r.TryGetValue(c, out var v) ? v : throw new Java.Lang.Exception("Invalid column " + c)).ToArray()).ToList());
        }

        internal static Stream OpenContent(Android.Net.Uri uri)
        {
            var text = uri.ToString();
            string path = null;
            var gallery = Regex.Match(text, @"^content://media/external/images/media/(\d+)$");
            var photo = Regex.Match(text, @"^content://com\.android\.contacts/contacts/(\d+)/photo$");
            if (gallery.Success && int.Parse(gallery.Groups[1].Value) <= Gallery.Count)
                path = Gallery[int.Parse(gallery.Groups[1].Value) - 1];
            else if (photo.Success && int.Parse(photo.Groups[1].Value) <= Contacts.Count)
                path = Contacts[int.Parse(photo.Groups[1].Value) - 1].Photo;
            else if (text.StartsWith("file://"))
                path = text.Substring("file://".Length);
            if (path == null || !File.Exists(path))
                throw new Java.IO.FileNotFoundException(text);
            return File.OpenRead(path);
        }

        // Resources: the ids are the app's generated Resource classes, the layouts its resource files.

        private static (Assembly Assembly, string Kind, string Name) FindResource(int id)
        {
            lock (s_resources)
            {
                if (!s_resources.ContainsKey(id))
                {
                    var classes = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                        .SelectMany(a => a.GetTypes().Where(t => t.Name == "Resource" && t.DeclaringType == null))
                        .SelectMany(t => t.GetNestedTypes());
                    foreach (var kind in classes)
                    {
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                            s_resources[(int)field.GetValue(null)] = (kind.Assembly, kind.Name, field.Name);
                    }
                }
                return s_resources.TryGetValue(id, out var found) ? found : throw new Java.Lang.Exception($"Resource ID #0x{id:x} not found");
            }
        }

        private static int FindResourceId(Assembly assembly, string kind, string name) =>
            (int)assembly.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null)
                .GetNestedTypes().First(t => t.Name == kind).GetField(name).GetValue(null);

        internal static Drawable LoadDrawable(int id) => new Drawable { Name = FindResource(id).Name };

        /// <summary>Builds the views of a layout resource (an embedded Resources/layout/NAME.xml of the app).</summary>
        internal static void Inflate(Activity activity, int layoutId)
        {
            var (assembly, _, name) = FindResource(layoutId);
            var resource = assembly.GetManifestResourceNames().First(n => n.Replace('\\', '/').EndsWith("layout/" + name + ".xml"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            XDocument layout;
            using (var stream = assembly.GetManifestResourceStream(resource))
                layout = XDocument.Load(stream);
            activity.Views.Clear();
            foreach (var element in layout.Root.DescendantsAndSelf())
            {
                // Only id, text and background are read from each element, and any tag other than
                // the four listed becomes a plain ViewGroup. Nested elements end up in one flat
                // list in document order, where Android builds a view tree and applies every
                // attribute.
                View view = element.Name.LocalName switch
                {
                    "Button" => new Button(activity),
                    "TextView" => new TextView(activity),
                    "EditText" => new EditText(activity),
                    "androidx.camera.view.PreviewView" => new AndroidX.Camera.View.PreviewView(activity),
                    _ => new ViewGroup(activity),
                };
                var id = (string)element.Attribute(android + "id");
                if (id != null)
                    view.Id = FindResourceId(assembly, "Id", id.Substring(id.IndexOf('/') + 1));
                if (view is TextView textView)
                    textView.Text = (string)element.Attribute(android + "text");
                var background = (string)element.Attribute(android + "background");
                if (background != null && background.StartsWith("@drawable/"))
                    view.Background = new Drawable { Name = background.Substring("@drawable/".Length) };
                activity.Views.Add(view);
            }
        }
    }
}
