/*
 * Asks the user for the runtime notification permission on Android versions that require it. It
 * uses a custom Xamarin.Essentials permission type that declares only that one manifest
 * permission.
 */
using ObvaTo.VelneLin.Services;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ObvaTo.FsBasicPersonalBank.Droid.PostNotificationPermissionService))]

namespace ObvaTo.FsBasicPersonalBank.Droid
{
    internal class PostNotificationsPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var result = new System.Collections.Generic.List<(string androidPermission, bool isRuntime)>();
                // Marking it as runtime makes Essentials check and request it at run time rather
                // than treat it as granted by the manifest.
                result.Add((Android.Manifest.Permission.PostNotifications, true));
                return result.ToArray();
            }
        }
    }

    public class PostNotificationPermissionService : IPostNotificationPermissionService
    {
        public async Task<bool> CheckAndRequestPermissions()
        {
            // API 33 is the first level where posting notifications needs a runtime grant. An
            // already granted status returns early, so no dialog is shown.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 33)
            {
                var status = await Permissions.CheckStatusAsync<PostNotificationsPermission>();
                if (status == PermissionStatus.Granted)
                    return true;

                var resRqs = await Permissions.RequestAsync<PostNotificationsPermission>();
                return resRqs == PermissionStatus.Granted;
            }

            // На более низких версиях Android НЕ нужно явное разрешение уведомлений
            return true;
        }
    }
}
