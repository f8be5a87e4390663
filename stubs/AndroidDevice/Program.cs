// Stand-in of Android starting the app: the device launches the app's main activity (the one marked
// MainLauncher in NorsaTec.Droid.dll beside it, or in the assembly named on the command line), prints the
// screen and takes the user's answers and keys at stdin.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Android.App;
using Android.StandIn;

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
            Console.WriteLine("Ввод: номер кнопки — ответ на диалог; back, sleep, resume, finger, finger-other, open URL, screen, quit");
            string line;
            while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
            {
                if (int.TryParse(line, out var number))
                {
                    PhoneDialog dialog;
                    lock (Phone.Dialogs)
                        dialog = Phone.Dialogs.FirstOrDefault();
                    if (dialog != null && number >= 1 && number <= dialog.Buttons.Count)
                        dialog.Choose(dialog.Buttons[number - 1]);
                    else
                        Console.WriteLine("Нет такой кнопки");
                    continue;
                }
                if (line.StartsWith("open "))
                {
                    try
                    {
                        handset.Open(line.Substring("open ".Length).Trim()).Wait();
                    }
                    catch (AggregateException ex)
                    {
                        Console.WriteLine("Не открыть: " + ex.InnerException.Message);
                    }
                    continue;
                }
                switch (line)
                {
                    case "back":
                        handset.Back().Wait();
                        break;
                    case "sleep":
                        handset.Sleep().Wait();
                        break;
                    case "resume":
                        handset.Resume().Wait();
                        break;
                    case "finger":
                    case "finger-other":
                        if (!handset.TouchFingerprint(line == "finger"))
                            Console.WriteLine("Сканер отпечатков ничего не ждёт");
                        break;
                    case "screen":
                        Console.WriteLine(handset.RunAsync(handset.DescribeScreen).Result);
                        break;
                    default:
                        Console.WriteLine("Не понял: " + line);
                        break;
                }
            }
            return 0;
        }
    }
}
