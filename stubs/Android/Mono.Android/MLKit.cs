// Stand-in for ML Kit's barcode scanning (Xamarin.Google.MLKit.*) and the Play services Task it answers with
// (Android.Gms.Tasks, Android.Gms.Extensions): the decoding is handed to ZXing.Net.
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Xamarin.Google.MLKit.Vision.Barcode.Common;
using Xamarin.Google.MLKit.Vision.Common;
using ZXing;

namespace Android.Gms.Tasks
{
    /// <summary>
    /// Hands barcode detection to ZXing.Net. Process starts a pool task that turns the bitmap's
    /// ARGB pixels into 8-bit luminance and decodes every code of the wanted formats. Each ZXing
    /// format is mapped back to its ML Kit constant, or to FormatUnknown, and AsAsync awaits that
    /// task. Options default to all formats.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal System.Threading.Tasks.Task<Java.Lang.Object> Work { get; set; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static async System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object =>
            (TResult)await task.Work.ConfigureAwait(false);
    }
}

namespace Xamarin.Google.MLKit.Vision.Common
{
    public class InputImage : Java.Lang.Object
    {
        private InputImage(Android.Graphics.Bitmap bitmap, int rotationDegrees)
        {
            Bitmap = bitmap;
            RotationDegrees = rotationDegrees;
        }

        internal Android.Graphics.Bitmap Bitmap { get; }

        public int RotationDegrees { get; }

        public static InputImage FromBitmap(Android.Graphics.Bitmap bitmap, int rotationDegrees) => new InputImage(bitmap, rotationDegrees);
    }
}

namespace Xamarin.Google.MLKit.Vision.Barcode.Common
{
    public class Barcode : Java.Lang.Object
    {
        public const int FormatUnknown = -1;
        public const int FormatAllFormats = 0;
        public const int FormatCode128 = 1;
        public const int FormatCode39 = 2;
        public const int FormatEan13 = 32;
        public const int FormatQrCode = 256;

        internal Barcode(int format, string rawValue)
        {
            Format = format;
            RawValue = rawValue;
        }

        public int Format { get; }

        public string RawValue { get; }

        public string DisplayValue => RawValue;
    }
}

namespace Xamarin.Google.MLKit.Vision.BarCode
{
    using Barcode = Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode;

    public class BarcodeScannerOptions : Java.Lang.Object
    {
        internal int[] Formats { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private int[] _formats = { Barcode.FormatAllFormats };

            public Builder SetBarcodeFormats(int format, params int[] moreFormats)
            {
                _formats = new[] { format }.Concat(moreFormats).ToArray();
                return this;
            }

            public BarcodeScannerOptions Build() => new BarcodeScannerOptions { Formats = _formats };
        }
    }

    public interface IBarcodeScanner
    {
        Android.Gms.Tasks.Task Process(InputImage image);
    }

    public static class BarcodeScanning
    {
        private static readonly Dictionary<int, BarcodeFormat> s_formats = new Dictionary<int, BarcodeFormat>
        {
            [Barcode.FormatCode128] = BarcodeFormat.CODE_128,
            [Barcode.FormatCode39] = BarcodeFormat.CODE_39,
            [Barcode.FormatEan13] = BarcodeFormat.EAN_13,
            [Barcode.FormatQrCode] = BarcodeFormat.QR_CODE,
        };

        public static IBarcodeScanner GetClient(BarcodeScannerOptions options) => new Scanner(options.Formats);

        private sealed class Scanner : Java.Lang.Object, IBarcodeScanner
        {
            private readonly int[] _formats;

            public Scanner(int[] formats)
            {
                _formats = formats;
            }

            public Android.Gms.Tasks.Task Process(InputImage image) =>
                new Android.Gms.Tasks.Task { Work = System.Threading.Tasks.Task.Run(() => (Java.Lang.Object)Detect(image.Bitmap)) };

            /// <summary>Finds the codes of the wanted formats in the picture; an empty list when there are none.</summary>
            private JavaList Detect(Android.Graphics.Bitmap bitmap)
            {
                // The rotation given to InputImage is not applied here, where ML Kit turns the
                // image by it before detecting.
                var luminance = new byte[bitmap.Width * bitmap.Height];
                for (var i = 0; i < luminance.Length; i++)
                {
                    var p = bitmap.Pixels[i];
                    luminance[i] = (byte)((((p >> 16) & 0xFF) * 299 + ((p >> 8) & 0xFF) * 587 + (p & 0xFF) * 114) / 1000);
                }
                var reader = new BarcodeReaderGeneric();
                reader.Options.TryHarder = true;
                if (!_formats.Contains(Barcode.FormatAllFormats))
                    reader.Options.PossibleFormats = _formats.Where(s_formats.ContainsKey).Select(f => s_formats[f]).ToList();
                var results = reader.DecodeMultiple(new RGBLuminanceSource(luminance, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8))
                    ?? new Result[0];
                return new JavaList(results.Select(r => (object)new Barcode(
                    s_formats.Where(f => f.Value == r.BarcodeFormat).Select(f => f.Key).DefaultIfEmpty(Barcode.FormatUnknown).First(), r.Text)));
            }
        }
    }
}
