// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: it makes Xamarin.Forms run headless on the device.
// Device.PlatformServices works on the main looper, DependencyService gets the system resources and the
// store of Application.Properties (a file in the app's folder), and the pages' alerts and action sheets go to
// the phone's user (Android.StandIn.Phone.Ask).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;
using Xamarin.Forms.Internals;
using Looper = global::Android.OS.Looper;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        private static readonly object s_messages = new object();
        private static readonly HashSet<Assembly> s_registered = new HashSet<Assembly>();
        private static readonly MethodInfo s_register = typeof(DependencyService).GetMethods()
            .First(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 2 && m.GetParameters().Length == 0);

        public static bool IsInitialized { get; private set; }

        public static global::Android.Content.Context Context { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            // The app's assemblies are all in its package; load them so their registrations are found.
            Load(activity.GetType().Assembly, new HashSet<string>());
            if (IsInitialized)
            {
                RegisterLoaded();
                return;
            }
            IsInitialized = true;

            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            s_registered.UnionWith(AppDomain.CurrentDomain.GetAssemblies());

            MessagingCenter.Subscribe<Page, AlertArguments>(s_messages, "Xamarin.SendAlert", async (page, args) =>
            {
                var answer = await Phone.Ask("alert", args.Title, args.Message, args.Accept, args.Cancel);
                args.SetResult(answer != null && answer == args.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_messages, "Xamarin.ShowActionSheet", async (page, args) =>
            {
                var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel }).ToArray();
                args.SetResult(await Phone.Ask("actionsheet", args.Title, null, buttons));
            });
        }

        /// <summary>Registers the renderers and dependencies of assemblies loaded since the first Init.</summary>
        private static void RegisterLoaded()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && s_registered.Add(a)))
            {
                Registrar.RegisterRenderers(assembly.GetCustomAttributes<ExportRendererAttribute>().ToArray());
                foreach (var dependency in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                {
                    var implementor = (Type)dependency.ConstructorArguments[0].Value;
                    foreach (var service in implementor.GetInterfaces().Append(implementor))
                        s_register.MakeGenericMethod(service, implementor).Invoke(null, null);
                }
            }
        }

        private static void Load(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies().Where(n => !n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && seen.Add(n.Name)))
            {
                try
                {
                    Load(Assembly.Load(name), seen);
                }
                catch (FileNotFoundException)
                {
                }
            }
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            /// <summary>
            /// This is always Light here. Xamarin.Forms on Android reads the night-mode bits of the
            /// current configuration and can also report Dark or Unspecified.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => new global::Android.OS.Handler(Looper.MainLooper).Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public Color GetNamedColor(string name) => Color.Default;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14,
            };

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken);
                    return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppFolderStorage();

            public void OpenUriAction(Uri uri) =>
                Phone.StartActivity(Phone.AppContext, new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())), -1);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                void Tick()
                {
                    if (callback())
                        new global::Android.OS.Handler(Looper.MainLooper).PostDelayed(Tick, (long)interval.TotalMilliseconds);
                }
                new global::Android.OS.Handler(Looper.MainLooper).PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }

            public void QuitApplication() => Phone.TopActivity?.Finish();

            /// <summary>A text measured as lines of average-width letters, anything else as a 48 dp square.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var text = view switch { Label l => l.Text, Button b => b.Text, Entry e => e.Text ?? e.Placeholder, _ => null };
                var fontSize = view is IFontElement font && font.FontSize > 0 ? font.FontSize : 14;
                if (text == null)
                    return new SizeRequest(new Size(Math.Min(48, widthConstraint), Math.Min(48, heightConstraint)));
                // Xamarin.Forms measures the native control through its renderer; here each letter
                // is taken as 0.55 of the font size. A 10-letter label at size 14 is 77 wide;
                // under a width limit of 50 it wraps to 2 lines and asks for 50 by 36.4.
                var width = text.Length * fontSize * 0.55;
                var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
                return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * fontSize * 1.3));
            }
        }

        /// <summary>Animations: the signals go out on the main looper every 16 ms while any animation runs.</summary>
        private sealed class LooperTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => new global::Android.OS.Handler(Looper.MainLooper).Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(Phone.ScreenWidth, Phone.ScreenHeight);

            public override Size ScaledScreenSize => new Size(Phone.ScreenWidth / Phone.ScreenDensity, Phone.ScreenHeight / Phone.ScreenDensity);

            public override double ScalingFactor => Phone.ScreenDensity;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// This hands back an empty dictionary, so lookups of the Device.Styles keys (title,
            /// body, caption and the like) find nothing here. Xamarin.Forms on Android fills those
            /// keys with styles built from the platform's text appearances.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties, kept in PropertyStore.forms in the app's folder.</summary>
        private sealed class Deserializer : IDeserializer
        {
            private static string StorePath => Path.Combine(Phone.AppDataDirectory, "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(StorePath))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(StorePath))
                    return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(Phone.AppDataDirectory);
                using (var stream = File.Create(StorePath))
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        private sealed class AppFolderStorage : IIsolatedStorageFile
        {
            private static string Full(string path) => Path.Combine(Phone.AppDataDirectory, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
