// Stand-in of the phone itself: it loads its data (device.json beside it: contacts, the gallery, the
// fingerprint sensor, installed apps), runs the main looper, launches activities, prints what the screen
// shows and hands the phone's dialogs to whoever drives it (a person at stdin, or a test through Answer).
// One phone per process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    public sealed class Handset
    {
        private static readonly object s_lock = new object();
        private static Handset s_current;
        private readonly List<PhoneDialog> _shownDialogs = new List<PhoneDialog>();
        private string _lastScreen;
        private Exception _answerError;
        private System.Reflection.Assembly _app;

        private Handset()
        {
        }

        /// <summary>Where the screen is printed.</summary>
        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>Answers each dialog with one of its buttons (null dismisses it); when unset, dialogs stay open for Choose.</summary>
        public Func<PhoneDialog, string> Answer { get; set; }

        public Activity TopActivity => Phone.TopActivity;

        /// <summary>The page on top: the top modal page, else the main page, down through its current pages.</summary>
        public Page TopPage
        {
            get
            {
                var main = Xamarin.Forms.Application.Current?.MainPage;
                var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
                while (page != null)
                {
                    var next = page switch
                    {
                        NavigationPage navigation => navigation.CurrentPage,
                        TabbedPage tabbed => tabbed.CurrentPage,
                        FlyoutPage flyout => flyout.Detail,
                        _ => null,
                    };
                    if (next == null)
                        break;
                    page = next;
                }
                return page;
            }
        }

        /// <summary>The dialogs shown so far, answered or not.</summary>
        public IReadOnlyList<PhoneDialog> ShownDialogs
        {
            get
            {
                lock (_shownDialogs)
                    return _shownDialogs.ToList();
            }
        }

        public IReadOnlyList<string> OpenedUrls => Opened(Intent.ActionView).Select(i => i.Data.ToString()).ToList();

        public IReadOnlyList<string> DialedNumbers => Opened(Intent.ActionDial).Select(i => i.Data.ToString().Substring("tel:".Length)).ToList();

        public IReadOnlyList<string> Toasts
        {
            get
            {
                lock (Phone.Toasts)
                    return Phone.Toasts.ToList();
            }
        }

        /// <summary>Turns the phone on: the data file, the app's folder (appdata beside the device unless given) and the main looper.</summary>
        public static Handset Start(string appFolder = null)
        {
            lock (s_lock)
            {
                if (s_current != null)
                    return s_current;
                var handset = new Handset();
                Load(Path.Combine(AppContext.BaseDirectory, "device.json"));
                appFolder ??= Path.Combine(AppContext.BaseDirectory, "appdata");
                Phone.AppDataDirectory = Directory.CreateDirectory(Path.Combine(appFolder, "files")).FullName;
                Phone.CacheDirectory = Directory.CreateDirectory(Path.Combine(appFolder, "cache")).FullName;
                // .NET's LocalApplicationData and ApplicationData are the app's files folder, as on Android.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Phone.AppDataDirectory);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Phone.AppDataDirectory);

                using (var ready = new ManualResetEventSlim())
                {
                    var main = new Thread(() =>
                    {
                        Looper.PrepareMainLooper();
                        ready.Set();
                        Looper.Loop();
                    })
                    { IsBackground = true, Name = "main" };
                    main.Start();
                    ready.Wait();
                }
                Phone.DialogShown += handset.OnDialogShown;
                Phone.ScreenChanged += handset.OnScreenChanged;
                Phone.Notice += handset.Print;
                return s_current = handset;
            }
        }

        private static void Load(string path)
        {
            var root = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
            var folder = Path.GetDirectoryName(path);
            Phone.Model = root.GetProperty("model").GetString();
            Phone.Manufacturer = root.GetProperty("manufacturer").GetString();
            Phone.SdkInt = root.GetProperty("sdk").GetInt32();
            var screen = root.GetProperty("screen");
            Phone.ScreenWidth = screen.GetProperty("width").GetDouble();
            Phone.ScreenHeight = screen.GetProperty("height").GetDouble();
            Phone.ScreenDensity = screen.GetProperty("density").GetDouble();
            var app = root.GetProperty("app");
            Phone.PackageName = app.GetProperty("package").GetString();
            Phone.AppVersion = app.GetProperty("version").GetString();
            Phone.Installer = app.GetProperty("installer").GetString();
            var fingerprint = root.GetProperty("fingerprint");
            Phone.FingerprintHardware = fingerprint.GetProperty("hardware").GetBoolean();
            Phone.FingerprintEnrolled = fingerprint.GetProperty("enrolled").GetBoolean();
            Phone.ScreenLockSecure = root.GetProperty("screenLockSecure").GetBoolean();
            Phone.GrantedPermissions.UnionWith(root.GetProperty("granted").EnumerateArray().Select(p => p.GetString()));
            Phone.Apps.AddRange(root.GetProperty("apps").EnumerateArray().Select(a => new InstalledApp
            {
                Package = a.GetProperty("package").GetString(),
                Schemes = a.GetProperty("schemes").EnumerateArray().Select(s => s.GetString()).ToList(),
            }));
            Phone.Contacts.AddRange(root.GetProperty("contacts").EnumerateArray().Select(c => new Contact
            {
                Name = c.GetProperty("name").GetString(),
                Phones = c.GetProperty("phones").EnumerateArray().Select(p => p.GetString()).ToList(),
                Photo = c.TryGetProperty("photo", out var photo) ? Path.Combine(folder, photo.GetString()) : null,
                Updated = c.GetProperty("updated").GetDateTime(),
            }));
            Phone.Gallery.AddRange(root.GetProperty("gallery").EnumerateArray().Select(p => Path.Combine(folder, p.GetString())));
        }

        // Driving the phone.

        public Task<TActivity> Launch<TActivity>(Bundle bundle = null) where TActivity : Activity
        {
            _app = typeof(TActivity).Assembly;
            return RunAsync(() => (TActivity)Phone.Launch(new Intent(Phone.AppContext, typeof(TActivity)), bundle: bundle));
        }

        public Task<Activity> Launch(Type activityType)
        {
            _app = activityType.Assembly;
            return RunAsync(() => Phone.Launch(new Intent(Phone.AppContext, activityType)));
        }

        /// <summary>
        /// A link opened on the phone (from a browser or a message): the app's activity whose intent filter
        /// takes it is started or brought with it, else the app that opens its scheme gets it.
        /// </summary>
        public Task Open(string url) => RunAsync(() =>
        {
            var link = new Uri(url);
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)).AddCategory(Intent.CategoryDefault).AddCategory(Intent.CategoryBrowsable);
            var activity = _app?.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
                    && intent.Categories.All(c => f.Categories?.Contains(c) == true)
                    && string.Equals(f.DataScheme, link.Scheme, StringComparison.OrdinalIgnoreCase)
                    && (f.DataHost == null || string.Equals(f.DataHost, link.Host, StringComparison.OrdinalIgnoreCase))));
            if (activity == null)
                Phone.StartActivity(Phone.AppContext, intent, -1);
            else
                Phone.Launch(new Intent(Phone.AppContext, activity) { Action = intent.Action, Data = intent.Data });
        });

        /// <summary>Runs the action on the main looper and waits for it.</summary>
        public Task RunAsync(Action action) => RunAsync(() =>
        {
            action();
            return (object)null;
        });

        public Task<T> RunAsync<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task;
        }

        public Task RunAsync(Func<Task> func) => RunAsync(async () =>
        {
            await func();
            return (object)null;
        });

        /// <summary>Starts the work on the main looper (so its continuations come back there) and waits for its result.</summary>
        public Task<T> RunAsync<T>(Func<Task<T>> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try
                {
                    result.SetResult(await func());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task;
        }

        /// <summary>Waits until the condition (checked on the main looper) holds; fails when the app crashed or the time is out.</summary>
        public async Task WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
            while (true)
            {
                if (Phone.CrashError != null)
                    throw new InvalidOperationException("Приложение остановлено", Phone.CrashError);
                if (_answerError != null)
                    throw new InvalidOperationException("Ответ на диалог не удался", _answerError);
                if (await RunAsync(condition))
                    return;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Не дождались. На экране:\n" + await RunAsync(DescribeScreen));
                await Task.Delay(20);
            }
        }

        /// <summary>Waits for an open dialog (the first that matches) and returns it, to be answered with Choose.</summary>
        public async Task<PhoneDialog> WaitForDialog(Func<PhoneDialog, bool> match = null, TimeSpan? timeout = null)
        {
            PhoneDialog found = null;
            await WaitUntil(() =>
            {
                lock (Phone.Dialogs)
                    found = Phone.Dialogs.FirstOrDefault(d => !d.IsAnswered && (match == null || match(d)));
                return found != null;
            }, timeout);
            return found;
        }

        public Task Sleep() => RunAsync(Phone.MoveToBack);

        public Task Resume() => RunAsync(() => Phone.BringToFront());

        public Task Back() => RunAsync(Phone.PressBack);

        /// <summary>Taps the view with this id in the top activity.</summary>
        public Task<bool> Click(int viewId) => RunAsync(() => Phone.TopActivity.FindViewById(viewId).PerformClick());

        /// <summary>A finger touches the sensor; false when nothing was waiting for it.</summary>
        public bool TouchFingerprint(bool enrolledFinger = true) => Phone.TouchFingerprint(enrolledFinger);

        // The screen.

        /// <summary>What the screen shows (call on the main looper): the page or activity on top and its texts and buttons.</summary>
        public string DescribeScreen()
        {
            var top = Phone.TopActivity;
            if (top == null || !Phone.InForeground)
                return "(рабочий стол)";
            var text = new StringBuilder();
            if (top is FormsAppCompatActivity)
            {
                var page = TopPage;
                text.AppendLine($"=== {page?.GetType().Name} «{page?.Title}» ===");
                if (page != null)
                    Describe(page, text);
            }
            else
            {
                text.AppendLine($"=== {top.GetType().Name} ===");
                foreach (var view in Phone.ContentOf(top).OfType<TextView>())
                    text.AppendLine(view is Android.Widget.Button ? $"  [{view.Text}]" : "  " + view.Text);
            }
            return text.ToString().TrimEnd();
        }

        private static void Describe(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var line = element switch
            {
                Label label => label.FormattedText?.ToString() ?? label.Text,
                Xamarin.Forms.Button button => $"[{button.Text}]",
                Entry entry => $"[{entry.Placeholder}: {(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)}]",
                Editor editor => $"[{editor.Placeholder}: {editor.Text}]",
                Switch toggle => $"[{(toggle.IsToggled ? "вкл" : "выкл")}]",
                Picker picker => $"[{picker.Title}: {picker.SelectedItem}]",
                Xamarin.Forms.DatePicker date => $"[{date.Date:dd.MM.yyyy}]",
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(line))
                text.AppendLine("  " + line);
            foreach (var child in ((IElementController)element).LogicalChildren.Where(c => !(c is Page)))
                Describe(child, text);
        }

        private void OnScreenChanged()
        {
            void Show()
            {
                var screen = DescribeScreen();
                if (screen != _lastScreen)
                    Print(_lastScreen = screen);
            }
            if (Looper.MainLooper.IsCurrentThread)
                Show();
            else
                new Handler(Looper.MainLooper).Post(Show);
        }

        private void OnDialogShown(PhoneDialog dialog)
        {
            lock (_shownDialogs)
                _shownDialogs.Add(dialog);
            Print($"┌ {dialog.Kind}: {dialog.Title}{(dialog.Title != null && dialog.Message != null ? " — " : "")}{dialog.Message}\n└ "
                + string.Join("  ", dialog.Buttons.Select((b, i) => $"{i + 1}) {b}")));
            var answer = Answer;
            if (answer == null)
                return;
            Task.Run(() =>
            {
                try
                {
                    dialog.Choose(answer(dialog));
                }
                catch (Exception ex)
                {
                    _answerError = ex;
                }
            });
        }

        private void Print(string text)
        {
            lock (s_lock)
                Output.WriteLine(text);
        }

        private static IEnumerable<Intent> Opened(string action)
        {
            lock (Phone.OpenedIntents)
                return Phone.OpenedIntents.Where(i => i.Action == action).ToList();
        }
    }
}
