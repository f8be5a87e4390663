/*
 * Runs UI actions, such as opening a link or an awaited delegate, so that their exceptions are
 * caught instead of propagated. Unexpected errors are logged, and alerts appear only while
 * BankClientService.Session reports authentication.
 */
using System;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Exceptions;
using Xamarin.Essentials;

namespace ObvaTo.VelneLin.Services
{
    public static class FsBasicHelper
    {
        public static async Task<bool> TryOpenUrl(string url, string errorText = null)
        {
            // A null or blank URL returns false at once, without calling Launcher and without any
            // alert.
            if (string.IsNullOrWhiteSpace(url))
                return false;

            try
            {
                await Launcher.OpenAsync(url);
                return true;
            }
            catch
            {
                if (BankClientService.Session.HasAuth)
                {
                    // errorText is a format string whose {0} receives the URL; a null errorText
                    // falls back to the built-in message.
                    var text = string.Format(errorText ?? "Не удалось перейти по ссылке {0}", url);
                    await DialogService.DisplayAlert(null, text, "OK");
                }

                return false;
            }
        }

        public static async Task SafeExecute(Func<Task> function)
        {
            try
            {
                await function();
            }
            catch (ServerException serverException)
            {
                if (BankClientService.Session.HasAuth)
                {
                    // The message comes from the innermost exception, which for a ServerException
                    // built from a message alone is the exception itself.
                    var ex = serverException.GetBaseException();
                    var text = ex.Message;
                    DialogService.DisplayAlert(null, text, "OK");
                }
            }
            catch (Exception exception)
            {
                // Any other exception is logged with its full ToString text and a local timestamp,
                // while the user only sees the generic OtherErrorText.
                BankClientService.ToLogAsync(true, DateTime.Now, "Application error", null, exception.ToString());

                if (BankClientService.Session.HasAuth)
                {
                    DialogService.DisplayAlert(null, BankClientService.OtherErrorText, "OK");
                }
            }
        }
    }
}
