using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.OS;
using AndroidDevice;
using ObvaTo.FsBasicPersonalBank.Droid;
using Xamarin.Forms.Platform.Android;

namespace NorsaTec.Tests.Droid
{
    /// <summary>
    /// The phone stand-in with an activity that sets up the Android platform services (ObvaTo.FsBasicPersonalBank.Droid) the way
    /// the app's MainActivity does; started once per test run.
    /// </summary>
    internal static class DroidHost
    {
        private static Task<Handset> s_started;

        public static Task<Handset> StartAsync()
        {
            // The lock makes the first caller create the task, and every later or concurrent
            // caller gets that same task.
            lock (typeof(DroidHost))
                return s_started ??= Start();
        }

        private static async Task<Handset> Start()
        {
            // A new GUID in the folder name keeps each run's device data apart from earlier runs.
            var handset = Handset.Start(Path.Combine(Path.GetTempPath(), "norsatec-device-" + Guid.NewGuid().ToString("N")));
            await handset.Launch<HostActivity>();
            return handset;
        }

        private class HostActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Initialisation runs after base.OnCreate and in this order;
                // PlatformServiceAndroid receives this activity.
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
                PlatformServiceAndroid.Init(this);
            }

            public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
            {
                // Permission results are forwarded to Xamarin.Essentials so that its pending
                // permission requests complete when the dialog is answered.
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
