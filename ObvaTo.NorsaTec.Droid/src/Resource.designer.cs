#pragma warning disable 1591
// The ids are those that aapt gives the resources in ../Resources: aapt package -m -J gen -S Resources
// -M Properties/AndroidManifest.xml -I /usr/share/android-framework-res/framework-res.apk (Debian's aapt,
// android-framework-res), layout file names lowercased as the Android build does.

namespace ObvaTo.NorsaTec.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

        public partial class Drawable
        {
            public const int arrow_down = 0x7f020000;
            public const int arrow_down_white = 0x7f020001;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Style {
            public const int MainTheme = 0x7f040000;
            public const int MainTheme_Splash = 0x7f040001;

            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
	}
}
#pragma warning restore 1591
