// Stand-in of the phone itself: it loads its data (device.json beside it: contacts, the gallery, the
// fingerprint sensor, installed apps, the locale that sets the process's culture), runs the main looper,
// launches activities, prints what the screen shows (list rows made from their templates as a renderer
// makes them) and hands the phone's dialogs to whoever drives it (a person at stdin, or a test through
// Answer). The user's hands are the commands of Run: type, tap, hold, toggle, pick, date, tab, swipe,
// refresh, open (a link), the keys and the finger. One phone per process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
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
        private readonly ConditionalWeakTable<Element, Dictionary<object, Element>> _cells = new ConditionalWeakTable<Element, Dictionary<object, Element>>();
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
        public Page TopPage => ShownPages().LastOrDefault();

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
            var culture = new CultureInfo(root.GetProperty("locale").GetString());
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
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

        /// <summary>Types the text into the field and completes it, as the keyboard's done key does.</summary>
        public Task Type(InputView field, string text) => RunAsync(() => Fill(field, text));

        /// <summary>Taps the view: a button, a switch or check box, else its tap gestures.</summary>
        public Task Tap(View view) => RunAsync(() => TapOf(view)?.Invoke());

        /// <summary>Taps the item's row in the list, as a user does.</summary>
        public Task TapItem(ListView list, object item) => RunAsync(() => TapRow(list, item));

        // The user's commands.

        private const string Commands = "Ввод: номер кнопки — ответ на диалог; type ПОЛЕ = ТЕКСТ, tap ТЕКСТ, hold СТРОКА -> ПУНКТ, toggle ТЕКСТ, "
            + "pick ТЕКСТ = ПУНКТ, date ТЕКСТ = дд.мм.гггг, tab ВКЛАДКА, swipe ТЕКСТ, refresh, open URL, back, sleep, resume, finger, finger-other, screen, quit";

        /// <summary>Takes the user's commands, one a line, until quit or the end of the input; each waits for what it acts on to show.</summary>
        public async Task Run(TextReader input)
        {
            Print(Commands);
            string line;
            while ((line = input.ReadLine()?.Trim()) != null && line != "quit")
            {
                var said = await Do(line);
                if (said != null)
                    Print(said);
            }
        }

        /// <summary>Does one command; returns what the phone says back, if anything.</summary>
        private async Task<string> Do(string line)
        {
            var command = line.Split(' ')[0];
            var parts = line.Substring(command.Length).Split(new[] { "->", "=" }, 2, StringSplitOptions.None);
            var what = parts[0].Trim();
            var value = parts.Length > 1 ? parts[1].Trim() : null;
            switch (command)
            {
                case "type":
                    return await Act(what, things => After(things, what, t => t.View is InputView), t =>
                        ((InputView)t.View).IsReadOnly ? "Поле только для чтения: " + what : Done(() => Fill((InputView)t.View, value)));
                case "tap":
                    return await Act(what, things => Match(things.Where(t => t.Tap != null), t => t.Text, what), t => Done(t.Tap));
                case "hold":
                    return await Act(what, things => Match(things.Where(t => Row(t)?.ContextActions.Count > 0), t => t.Text, what), t =>
                    {
                        var item = Match(Row(t).ContextActions, m => m.Text, value);
                        return item == null ? "Нет такого пункта: " + value : Done(((IMenuItemController)item).Activate);
                    });
                case "toggle":
                    return await Act(what, things => After(things, what, t => t.View is CheckBox || Toggled(t.View) != null), t => Done(t.Tap));
                case "pick":
                    return await Act(what, things => After(things, what, t => t.View is Picker), t =>
                    {
                        var picker = (Picker)t.View;
                        var item = Match(picker.Items, i => i, value);
                        return item == null ? "Нет такого пункта: " + value : Done(() => picker.SelectedIndex = picker.Items.IndexOf(item));
                    });
                case "date":
                    return await Act(what, things => After(things, what, t => t.View is Xamarin.Forms.DatePicker), t =>
                        DateTime.TryParseExact(value, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                            ? Done(() => ((Xamarin.Forms.DatePicker)t.View).Date = date) : "Не дата: " + value);
                case "tab":
                    return await Act(what, things => Match(things.Where(t => t.View is Page), t => t.Text, what), t => Done(t.Tap));
                case "swipe":
                    return await Act(what, things => Match(things.Where(t => (CarouselItem(t)?.Parent as CarouselView)?.IsSwipeEnabled == true), t => t.Text, what), t =>
                        Done(() => ((CarouselView)CarouselItem(t).Parent).CurrentItem = CarouselItem(t).BindingContext));
                case "refresh":
                    return await Act("список с обновлением", things => things.FirstOrDefault(t => t.View is ListView { IsPullToRefreshEnabled: true, RefreshAllowed: true }),
                        t => Done(((IListViewController)t.View).SendRefreshing));
                case "back":
                    await Back();
                    return null;
                case "sleep":
                    await Sleep();
                    return null;
                case "resume":
                    await Resume();
                    return null;
                case "finger":
                case "finger-other":
                    return TouchFingerprint(command == "finger") ? null : "Сканер отпечатков ничего не ждёт";
                case "open":
                    try
                    {
                        await Open(line.Substring(command.Length).Trim());
                        return null;
                    }
                    catch (Exception ex) when (ex is ActivityNotFoundException || ex is UriFormatException)
                    {
                        return "Не открыть: " + ex.Message;
                    }
                case "screen":
                    return await RunAsync(() => _lastScreen = DescribeScreen());
                case var _ when int.TryParse(line, out var number):
                    PhoneDialog dialog;
                    try
                    {
                        dialog = await WaitForDialog();
                    }
                    catch (TimeoutException)
                    {
                        return "Нет диалога";
                    }
                    if (number < 1 || number > dialog.Buttons.Count)
                        return "Нет такой кнопки";
                    dialog.Choose(dialog.Buttons[number - 1]);
                    return null;
                default:
                    return "Не понял: " + line;
            }
        }

        /// <summary>Waits, as a user looks, for the thing to show; then prints the screen if it changed and acts on the thing.</summary>
        private async Task<string> Act(string what, Func<List<Shown>, Shown> find, Func<Shown, string> act)
        {
            Shown found = null;
            try
            {
                await WaitUntil(() => (found = find(Screen())) != null);
            }
            catch (TimeoutException)
            {
                return "Нет на экране: " + what;
            }
            return await RunAsync(() =>
            {
                Show();
                return act(found);
            });
        }

        private static void Fill(InputView field, string text)
        {
            field.Text = text;
            (field as Entry)?.SendCompleted();
            (field as Editor)?.SendCompleted();
        }

        private static string Done(Action action)
        {
            action();
            return null;
        }

        /// <summary>The first whose text is the wanted one, else the first whose text contains it.</summary>
        private static T Match<T>(IEnumerable<T> things, Func<T, string> text, string wanted) where T : class
        {
            var named = things.Where(t => !string.IsNullOrEmpty(text(t))).ToList();
            return named.FirstOrDefault(t => text(t) == wanted) ?? named.FirstOrDefault(t => text(t).Contains(wanted));
        }

        /// <summary>The thing of the kind named so (its placeholder or title), else the first of the kind after that text.</summary>
        private static Shown After(List<Shown> things, string text, Func<Shown, bool> kind)
        {
            var named = Match(things.Where(kind), t => t.Text, text);
            if (named != null)
                return named;
            var label = things.IndexOf(Match(things, t => t.Text, text));
            return label < 0 ? null : things.Skip(label + 1).FirstOrDefault(kind);
        }

        private static Cell Row(Shown thing) => (Cell)Ancestor(thing.View, e => e is Cell);

        private static Element CarouselItem(Shown thing) => Ancestor(thing.View, e => e.Parent is CarouselView);

        private static Element Ancestor(object view, Func<Element, bool> match)
        {
            for (var element = view as Element; element != null; element = element.Parent)
            {
                if (match(element))
                    return element;
            }
            return null;
        }

        // The screen.

        /// <summary>One thing the screen shows: its line (null: not printed), the text it is found by, and what a tap on it does.</summary>
        private sealed class Shown
        {
            public object View;
            public string Text;
            public string Line;
            public Action Tap;
        }

        /// <summary>What the screen shows (call on the main looper): the page or activity on top, its texts, fields and buttons; what can be tapped is in brackets or marked ›.</summary>
        public string DescribeScreen()
        {
            var top = Phone.TopActivity;
            if (top == null || !Phone.InForeground)
                return "(рабочий стол)";
            var title = top is FormsAppCompatActivity ? $"{TopPage?.GetType().Name} «{TopPage?.Title}»" : top.GetType().Name;
            return $"=== {title} ===\n" + string.Concat(Screen().Where(t => t.Line != null).Select(t => $"  {t.Line}\n")).TrimEnd();
        }

        /// <summary>The things on the screen in the order they show: the toolbar, the page on top, the tabs; or a native activity's views.</summary>
        private List<Shown> Screen()
        {
            var things = new List<Shown>();
            var top = Phone.TopActivity;
            if (top == null || !Phone.InForeground)
                return things;
            if (!(top is FormsAppCompatActivity))
            {
                foreach (var view in Phone.ContentOf(top).OfType<TextView>())
                {
                    var text = view.Text ?? view.Background?.Name;
                    things.Add(new Shown { View = view, Text = text, Line = view is Android.Widget.Button ? $"[{text}]" : text, Tap = () => view.PerformClick() });
                }
                return things;
            }
            var pages = ShownPages().ToList();
            foreach (var item in pages.SelectMany(p => p.ToolbarItems))
                things.Add(new Shown { View = item, Text = item.Text, Line = $"[{item.Text}]", Tap = ((IMenuItemController)item).Activate });
            if (pages.Count > 0)
                Walk(pages.Last(), null, things);
            foreach (var tabs in pages.OfType<TabbedPage>())
            {
                foreach (var tab in tabs.Children)
                    things.Add(new Shown { View = tab, Text = tab.Title, Line = $"вкладка [{tab.Title}]{(tab == tabs.CurrentPage ? " (открыта)" : "")}", Tap = () => tabs.CurrentPage = tab });
            }
            return things;
        }

        /// <summary>The main page (or the top modal page) down through its current pages.</summary>
        private static IEnumerable<Page> ShownPages()
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            for (var page = main?.Navigation.ModalStack.LastOrDefault() ?? main; page != null;)
            {
                yield return page;
                page = page switch
                {
                    NavigationPage navigation => navigation.CurrentPage,
                    TabbedPage tabbed => tabbed.CurrentPage,
                    FlyoutPage flyout => flyout.Detail,
                    _ => null,
                };
            }
        }

        /// <summary>Adds the element's line and its children's; a tap on what has no tap of its own goes to the nearest parent's (a row's, a frame's).</summary>
        private void Walk(Element element, Action parentTap, List<Shown> into)
        {
            if (element == null || element is VisualElement { IsVisible: false })
                return;
            var tap = TapOf(element) ?? parentTap;
            var mark = tap != null ? "› " : "";
            var text = element switch
            {
                Label label => label.FormattedText?.ToString() ?? label.Text,
                Xamarin.Forms.Button button => button.Text,
                ImageButton button => Picture(button, button.Source),
                Image image => Picture(image, image.Source),
                Entry entry => entry.Placeholder,
                Editor editor => editor.Placeholder,
                Picker picker => picker.Title,
                TextCell cell => cell.Text,
                WebView web => web.Source is HtmlWebViewSource html
                    ? Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html.Html ?? "", "<[^>]*>", " ")), @"\s+", " ").Trim()
                    : (web.Source as UrlWebViewSource)?.Url,
                _ => null,
            };
            var line = element switch
            {
                Xamarin.Forms.Button _ => $"[{text}]",
                ImageButton _ => $"[{text}]",
                Entry entry => $"[{entry.Placeholder}: {(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)}]",
                Editor editor => $"[{editor.Placeholder}: {editor.Text}]",
                CheckBox box => box.IsChecked ? "[✓]" : "[ ]",
                _ when Toggled(element) is BindableProperty toggled => element.GetValue(toggled) is true ? "[вкл]" : "[выкл]",
                Picker picker => $"[{picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : null)}]",
                Xamarin.Forms.DatePicker date => $"[{date.Date:dd.MM.yyyy}]",
                WebView _ => text,
                _ => string.IsNullOrWhiteSpace(text) ? null : mark + text,
            };
            if (line != null)
            {
                into.Add(new Shown { View = element, Text = text, Line = line, Tap = tap });
                foreach (var span in (element as Label)?.FormattedText?.Spans.Where(s => s.GestureRecognizers.Count > 0) ?? Enumerable.Empty<Span>())
                    into.Add(new Shown { View = span, Text = span.Text, Line = "› " + span.Text, Tap = () => span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped((View)element)) });
                return;
            }
            if (element is ListView list)
            {
                into.Add(new Shown { View = list });
                Walk(list.HeaderElement, tap, into);
                foreach (var group in list.IsGroupingEnabled ? Items(list.ItemsSource) : new[] { list.ItemsSource })
                {
                    if (list.IsGroupingEnabled)
                        Walk(Cell(list, list.GroupHeaderTemplate, group), tap, into);
                    foreach (var item in Items((IEnumerable)group))
                        Walk(Cell(list, list.ItemTemplate, item), () => TapRow(list, item), into);
                }
                Walk(list.FooterElement, tap, into);
                return;
            }
            if (element is ItemsView items)
            {
                foreach (var item in Items(items.ItemsSource))
                {
                    var first = into.Count;
                    Walk(Cell(items, items.ItemTemplate, item), items is SelectableItemsView { SelectionMode: SelectionMode.Single } selectable ? () => selectable.SelectedItem = item : tap, into);
                    // The carousel's current item is marked »; the others are beside it.
                    for (var i = first; items is CarouselView carousel && Equals(carousel.CurrentItem, item) && i < into.Count; i++)
                        into[i].Line = into[i].Line == null ? null : "» " + into[i].Line;
                }
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.Where(c => !(c is Page)))
                Walk(child, tap, into);
        }

        /// <summary>What a tap on the element itself does: a button's click, a switch or check box turned, its tap gestures; null when nothing.</summary>
        private static Action TapOf(Element element)
        {
            var view = element as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            return element switch
            {
                IButtonController button => button.SendClicked,
                Switch toggle => () => toggle.IsToggled = !toggle.IsToggled,
                CheckBox box => () => box.IsChecked = !box.IsChecked,
                _ when taps?.Count > 0 => () => taps.ForEach(t => t.SendTapped(view)),
                _ => null,
            };
        }

        /// <summary>An image by its file name, and its turn when it is turned (an arrow the other way).</summary>
        private static string Picture(VisualElement view, ImageSource source)
        {
            var name = source switch
            {
                FileImageSource file => file.File,
                UriImageSource uri => Path.GetFileName(uri.Uri?.LocalPath),
                _ => null,
            };
            return name == null || view.Rotation == 0 ? name : $"{name} ↻{view.Rotation}°";
        }

        /// <summary>IsToggled of a switch, or of the app's own switch controls.</summary>
        private static BindableProperty Toggled(object view) =>
            view?.GetType().GetField("IsToggledProperty", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        private static IEnumerable<object> Items(IEnumerable source) => source?.Cast<object>() ?? Enumerable.Empty<object>();

        /// <summary>The item's cell (a list's Cell, else a View), made once from the template as the renderer makes it.</summary>
        private Element Cell(Element owner, DataTemplate template, object item)
        {
            var cells = _cells.GetOrCreateValue(owner);
            if (!cells.TryGetValue(item, out var cell))
            {
                cell = (Element)Xamarin.Forms.Internals.DataTemplateExtensions.SelectDataTemplate(template, item, owner)?.CreateContent()
                    ?? (owner is ListView ? new TextCell { Text = item?.ToString() } : (Element)new Label { Text = item?.ToString() });
                cell.BindingContext = item;
                cell.Parent = owner;
                cells[item] = cell;
            }
            return cell;
        }

        private void TapRow(ListView list, object item)
        {
            var groups = list.IsGroupingEnabled ? Items(list.ItemsSource).Cast<IEnumerable>().ToList() : new List<IEnumerable> { list.ItemsSource };
            for (var g = 0; g < groups.Count; g++)
            {
                var index = Items(groups[g]).ToList().IndexOf(item);
                if (index < 0)
                    continue;
                var cell = (Cell)Cell(list, list.ItemTemplate, item);
                if (list.IsGroupingEnabled)
                    list.NotifyRowTapped(g, index, cell);
                else
                    list.NotifyRowTapped(index, cell);
                return;
            }
            throw new InvalidOperationException("Нет такой строки в списке");
        }

        private void Show()
        {
            var screen = DescribeScreen();
            if (screen != _lastScreen)
                Print(_lastScreen = screen);
        }

        private void OnScreenChanged()
        {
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
