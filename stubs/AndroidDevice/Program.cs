// Stand-in of Android starting the app: the device launches the app's main activity (the one marked
// MainLauncher in NorsaTec.Droid.dll beside it, or in the assembly named on the command line), prints the
// screen and takes the user's commands at stdin (Handset.Run).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Android.App;

namespace AndroidDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var appPath = Path.GetFullPath(args.FirstOrDefault() ?? Path.Combine(AppContext.BaseDirectory, "NorsaTec.Droid.dll"));
            if (!File.Exists(appPath))
            {
                Console.Error.WriteLine($"Приложение не установлено: нет {appPath}");
                return 2;
            }
            // The app's assemblies are found beside it, as in its package.
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                var path = Path.Combine(Path.GetDirectoryName(appPath), name.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };
            var launcher = AssemblyLoadContext.Default.LoadFromAssemblyPath(appPath).GetTypes()
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                Console.Error.WriteLine($"В {appPath} нет активности с MainLauncher = true");
                return 2;
            }

            var handset = Handset.Start();
            handset.Launch(launcher).Wait();
            handset.Run(Console.In).Wait();
            return 0;
        }
    }
}
