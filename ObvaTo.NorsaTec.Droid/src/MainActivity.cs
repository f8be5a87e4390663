/*
 * Starts the Android app through the single launcher activity, which initialises Essentials,
 * Xamarin.Forms, the OxyPlot renderer and the platform services, then creates the shared App and
 * loads it. It also routes runtime permission results to Essentials. Finally, it gives App a
 * callback that sends the user to the home screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using Xamarin.Forms.Platform.Android;
using Newtonsoft.Json;
using System.Diagnostics;
using ObvaTo.FsBasicPersonalBank.Droid;
using Android.Views.InputMethods;
using Plugin.Media;


namespace ObvaTo.NorsaTec.Droid
{
	/// <summary>
	/// SingleTop hands a link intent to the running instance when it is already on top instead of
	/// stacking a new one. The declared configuration changes keep a rotation or resize from
	/// recreating the activity.
	/// </summary>
	[Activity(Label = "Банк-онлайн"
		, Icon = "@mipmap/icon"
		, Theme = "@style/MainTheme.Splash"
		, MainLauncher = true
		, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize
		, ScreenOrientation = ScreenOrientation.Portrait
		, LaunchMode = Android.Content.PM.LaunchMode.SingleTop
        , ResizeableActivity = false
		)]
	// SBP links that App.OnAppLinkRequestReceived handles: payment and subscription QR links, and the
	// bank's own scheme (Me2Me pull confirmation, SBPay token intent).
	[IntentFilter( new[] { Intent.ActionView }
		, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }
		, DataScheme = "https", DataHost = "qr.nspk.ru" )]
	[IntentFilter( new[] { Intent.ActionView }
		, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }
		, DataScheme = "https", DataHost = "sub.nspk.ru" )]
	[IntentFilter( new[] { Intent.ActionView }
		, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }
		, DataScheme = App.SbpCustomUrlScheme )]


    public class MainActivity : FormsAppCompatActivity
	{
		App currentApp;

		protected override void OnCreate( Bundle bundle )
		{
			App.ApiVersion_Android = 1;

            // The layout resources and the theme are set before base.OnCreate, which switches from
            // the splash theme to MainTheme before any view is inflated.
            TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

            SetTheme( Resource.Style.MainTheme );


            base.OnCreate( bundle );

            // Initialisation and App creation run only while currentApp is still null on this
            // activity instance.
            if ( currentApp == null )
			{
                AndroidEnvironment.UnhandledExceptionRaiser += ( s, args ) => { System.Console.WriteLine( args.Exception ); };

				Xamarin.Essentials.Platform.Init( this, bundle );
				// Forms flags have to be set before Forms.Init for them to take effect.
				Xamarin.Forms.Forms.SetFlags( "IndicatorView_Experimental" );
				Xamarin.Forms.Forms.Init( this, bundle );

                OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();

				ObvaTo.FsBasicPersonalBank.Droid.PlatformServiceAndroid.Init( this );

                currentApp = new App();
            }


            // The callback sits outside the null check, so every OnCreate points it at this
            // activity.
            currentApp.OnBackLoginPressed = new App.OnBackLoginPressedEvent( OnBackLoginPressed );

            LoadApplication( currentApp );
        }

        public override void OnRequestPermissionsResult( int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults )
		{
			Xamarin.Essentials.Platform.OnRequestPermissionsResult( requestCode, permissions, grantResults );
			base.OnRequestPermissionsResult( requestCode, permissions, grantResults );
		}

        private void OnBackLoginPressed()
        {
            // A main intent with the home category moves the app to the background without
            // finishing this activity.
            var intent = new Intent( Intent.ActionMain );
            intent.AddCategory( Intent.CategoryHome );
            intent.SetFlags( ActivityFlags.NewTask );
            StartActivity( intent );
        }
    }
}
