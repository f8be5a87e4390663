/*
 * Lets shared code on Android launch another installed app, check whether a package is installed,
 * and open an app's store listing. It is registered with the Xamarin.Forms dependency service, so
 * callers reach it through IApplicationsService. The launch and install checks go through the
 * application context rather than an activity.
 */
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using ObvaTo.VelneLin.Services;
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Application = Android.App.Application;
using Uri = Android.Net.Uri;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ObvaTo.FsBasicPersonalBank.Droid.ApplicationsServiceAndroid))]

namespace ObvaTo.FsBasicPersonalBank.Droid
{
    public class ApplicationsServiceAndroid : IApplicationsService
    {
        public bool LaunchApp(string packageName)
        {
            var Working = false;
            try
            {
                // A null intent means the package is absent or has no launchable activity, so
                // false is returned without starting anything.
                var intent = Application.Context.PackageManager.GetLaunchIntentForPackage(packageName);
                if (intent != null)
                {
                    // NewTask is needed because the activity is started from the application
                    // context, not from an activity.
                    intent.SetFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);
                    Working = true;
                }
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                Working = false; // Did nothing!
            }
            return Working;
        }

        public bool CheckAppInstalled(string packageName)
        {
            PackageManager pm = Application.Context.PackageManager;
            try
            {
                pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        public async Task OpenAppPageInMarket(string appId)
        {
            var appMarketUrl = $"market://details?id={appId}";
            // The market: scheme is tried first. If nothing handles it, the same id is opened as a
            // store web page.
            if (!await Launcher.TryOpenAsync(appMarketUrl))
            {
                // if Google Play isn't installed then 
                var appUrl = $"https://play.google.com/store/apps/details?id={appId}";
                await Launcher.TryOpenAsync(appUrl);
                return;
            }
        }
    }
}
