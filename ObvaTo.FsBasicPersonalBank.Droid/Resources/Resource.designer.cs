#pragma warning disable 1591
// The ids are those that aapt gives these resources: aapt package -m -J gen -S Resources
// -M <manifest> -I /usr/share/android-framework-res/framework-res.apk (Debian's aapt, android-framework-res).

namespace ObvaTo.FsBasicPersonalBank.Droid
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable
        {
            public const int flash = 0x7f020000;
            public const int noflash = 0x7f020001;
        }

        public partial class Layout
        {
            public const int activity_bar = 0x7f030000;
        }

        public partial class Id
        {
            public const int cameraPreview = 0x7f040000;
            public const int flash = 0x7f040001;
            public const int selectImage = 0x7f040002;
        }
    }
}
#pragma warning restore 1591
