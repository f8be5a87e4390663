using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Extensions;
using Android.Runtime;
using AndroidX.Camera.Core;
using ObvaTo.VelneLin.Services;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Barcode.Common;
using Xamarin.Google.MLKit.Vision.Common;

namespace ObvaTo.FsBasicPersonalBank.Droid.BarCode
{
    /// <summary>
    /// Анализатор кадров камеры: ищет на кадре QR-код и передаёт прочитанный текст
    /// </summary>
    class QrCodeAnalyzer : Java.Lang.Object, ImageAnalysis.IAnalyzer
    {
        /// <summary>
        /// Обработчик прочитанного кода
        /// </summary>
        private readonly Action<BarCodeResult> _onResult;

        /// <summary>
        /// Обработчик ошибки распознавания
        /// </summary>
        private readonly Action<Exception> _onError;

        public QrCodeAnalyzer(Action<BarCodeResult> onResult, Action<Exception> onError)
        {
            _onResult = onResult;
            _onError = onError;
        }

        /// <summary>
        /// Разобрать кадр камеры; кадр без кода пропускается
        /// </summary>
        public async void Analyze(IImageProxy image)
        {
            try
            {
                var result = await ExtractText(InputImage.FromBitmap(image.ToBitmap(), image.ImageInfo.RotationDegrees));
                if (result != null)
                    _onResult(result);
            }
            catch (Exception ex)
            {
                _onError(ex);
            }
            finally
            {
                image.Close();
            }
        }

        /// <summary>
        /// Прочитать QR-код с изображения
        /// </summary>
        /// <returns>Текст первого найденного кода или null, если кода нет</returns>
        public static async Task<BarCodeResult> ExtractText(InputImage image)
        {
            var scanner = BarcodeScanning.GetClient(new BarcodeScannerOptions.Builder()
                .SetBarcodeFormats(Barcode.FormatQrCode)
                .Build());
            var barcodes = await scanner.Process(image).AsAsync<JavaList>();
            var text = barcodes.Cast<Barcode>().Select(b => b.RawValue).FirstOrDefault(v => !string.IsNullOrEmpty(v));
            return text == null ? null : new BarCodeResult { Text = text };
        }
    }
}
