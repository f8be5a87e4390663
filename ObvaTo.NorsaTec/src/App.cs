/*
 * Part of the Xamarin.Forms application class, holding process-wide static values and two delegate
 * types: one parameterless void, one returning bool.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using ObvaTo.NorsaTec.Helpers;
using System.Net.Http;
using Xamarin.Essentials;

namespace ObvaTo.NorsaTec
{
    public partial class App : Application
    {
        public static int ApiVersion_iOS = 0;
        public static int ApiVersion_Android = 1;

        /// <summary>
        /// Stays null until assigned; being static, one value is shared app-wide.
        /// </summary>
        public static Uri AppLinkUri = null;

        public delegate void OnBackLoginPressedEvent();

        public delegate bool OnIsPushEnabledEvent();
    }
}
