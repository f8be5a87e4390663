/*
 * Lets the user scan a QR code, either live from the back camera or from a gallery image, and
 * hands the decoded BarCodeResult back to a caller that awaits it. BarCodeService.ScanAsync checks
 * the camera permission, then starts BarActivity from a thread-pool task. That task installs the
 * activity's static completion and cancel handlers and blocks on a ManualResetEvent. BarActivity
 * binds a preview and an image-analysis use case to its own lifecycle, and QrCodeAnalyzer reports
 * through CheckResult or ShowException. A result, an error and the Back key each invoke one of the
 * static handlers and call Finish, which releases the waiting task; a cancellation yields null.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using ObvaTo.VelneLin.Services;
using Java.Util.Concurrent;
using System;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Camera.Lifecycle;
using Google.Common.Util.Concurrent;
using AndroidX.Core.Content;
using AndroidX.Lifecycle;
using AndroidX.Camera.Core;
using Java.Lang;
using Android.Util;
using AndroidX.Camera.View;
using Preview = AndroidX.Camera.Core.Preview;
using Result = Android.App.Result;
using Android.Provider;
using Android.Graphics;
using Android.Widget;
using AndroidX.Core.Graphics;
using Android.Content.Res;
using Xamarin.Essentials;
using Xamarin.Google.MLKit.Vision.Common;

namespace ObvaTo.FsBasicPersonalBank.Droid.BarCode
{

    /// <summary>
    /// Активити для работы с QR-кодами
    /// </summary>
    [Activity(Label = "BarActivity", Theme = "@style/MainTheme", Exported = false)]
    class BarActivity : AppCompatActivity
    {

        /// <summary>
        /// Кнопка выбора изображения из галереи
        /// </summary>
        Button selectImage;

        /// <summary>
        /// исполнитель для работы камеры
        /// </summary>
        private IExecutorService cameraExecutor;

        /// <summary>
        /// Вид для вывода изображения с камеры
        /// </summary>
        private PreviewView previewView;

        /// <summary>
        /// Кнопка включения вспышки
        /// </summary>
        Button flash;

        /// <summary>
        /// превью, инициализируется камерой
        /// </summary>
        Preview preview;

        /// <summary>
        /// Идентификатор иконки кнопки вспышки
        /// </summary>
        int flashDrawable;

        /// <summary>
        /// Request code passed to StartActivityForResult for the image chooser; OnActivityResult
        /// acts only on results that carry this code.
        /// </summary>
        public static readonly int PICK_IMAGE = 1;

        /// <summary>
        /// Assigned by BarCodeService.StartBar for each scan; being static, it is shared by all
        /// instances and replaced by the next StartBar call.
        /// </summary>
        public static Action<BarCodeResult> ScanCompletedHandler;

        /// <summary>
        /// Обработчик отмены сканирования
        /// </summary>
        public static Action CanceledHandler;

        /// <summary>
        /// Backing field for FlashStatus; it starts false.
        /// </summary>
        private bool _flashStatus;

        /// <summary>
        ///Создание активити
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Задаем разметку
            SetContentView(Resource.Layout.activity_bar);

            selectImage = FindViewById<Button>(Resource.Id.selectImage);
            // Opens a system chooser for any image type; the picked image comes back through
            // OnActivityResult with request code PICK_IMAGE.
            selectImage.Click += (object sender, EventArgs e) =>
            {
                Intent intent = new Intent();
                intent.SetAction(Intent.ActionGetContent);
                intent.SetType("image/*");
                StartActivityForResult(Intent.CreateChooser(intent, "Select Image"), PICK_IMAGE);
            };

            // Камера
            previewView = FindViewById<PreviewView>(Resource.Id.cameraPreview);

            // StartCamera only registers a listener that runs on the main executor, so the binding
            // happens after OnCreate returns, by which time cameraExecutor below has been
            // assigned.
            StartCamera();

            // Фонарь
            flash = FindViewById<Button>(Resource.Id.flash);
            // Each tap toggles the torch through the FlashStatus setter, which also swaps the
            // button background.
            flash.Click += (object sender, EventArgs e) =>
            {
                FlashStatus = !FlashStatus;
            };

            // The setter acts only when the value changes and the field already starts false, so
            // this line leaves the torch and the icon untouched.
            FlashStatus = false;

            // Запускаем поток для работы камеры
            cameraExecutor = Executors.NewSingleThreadExecutor();

        }

        /// <summary>
        /// Статус вспышки
        /// </summary>
        public bool FlashStatus
        {
            get { return _flashStatus; }
            set
            {
                // Assigning the value it already holds does nothing, so the torch call and the
                // icon swap run only on a real change.
                if (value != _flashStatus)
                {
                    // The field is updated before the torch call, so it keeps the new value even
                    // if the call below throws.
                    _flashStatus = value;
                    try
                    {
                        // preview is assigned only inside the StartCamera listener; any exception
                        // here, including one raised before the camera is bound, is shown as a
                        // long toast.
                        var flashTwo = preview.Camera.CameraControl.EnableTorch(value);
                        // With the torch on, the button shows the noflash drawable; with it off,
                        // it shows the flash drawable.
                        if (value)
                        {
                            flashDrawable = Resource.Drawable.noflash;
                        }
                        else
                        {
                            flashDrawable = Resource.Drawable.flash;
                        }
                        flash.Background = AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, flashDrawable, null);
                    }
                    catch (System.Exception ex)
                    {
                        Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                    }
                }
            }
        }

        /// <summary>
        /// Задать конфигурацию камеры
        /// </summary>
        private void StartCamera()
        {
            // The camera provider arrives asynchronously; the listener below runs on the main
            // thread once the future has completed, so Get() inside it returns at once.
            var cameraProviderFuture = ProcessCameraProvider.GetInstance(this);

            cameraProviderFuture.AddListener(new Java.Lang.Runnable(() =>
            {
                var cameraProvider = (ProcessCameraProvider)cameraProviderFuture.Get();

                // Requested size of the frames fed to the analyzer; the preview targets the
                // display size instead.
                var targetResolution = new Size(2000, 2000);

                var windowsSize = DeviceDisplay.MainDisplayInfo;

                // Display width and height from DeviceDisplay are truncated to int to form the
                // preview's target resolution.
                var viewSize = new Size((int)windowsSize.Width, (int)windowsSize.Height);

                preview = new Preview.Builder()
                   .SetTargetResolution(viewSize)
                 .Build();

                preview.SetSurfaceProvider(previewView.SurfaceProvider);

                // Создаем и запускаем обработчик изображения
                var imageAnalyser = new ImageAnalysis.Builder()
                                   .SetTargetResolution(targetResolution)
                                   .Build();

                // Frames are analysed on the single-thread cameraExecutor, off the main thread;
                // QrCodeAnalyzer passes a decoded code to CheckResult and an error to
                // ShowException.
                imageAnalyser.SetAnalyzer(cameraExecutor, new QrCodeAnalyzer(CheckResult, ShowException));


                var cameraSelector = CameraSelector.DefaultBackCamera;

                try
                {
                    // Use cases already bound to the provider are released first; the new preview
                    // and analysis pair is tied to this activity's lifecycle.
                    cameraProvider.UnbindAll();

                    cameraProvider.BindToLifecycle(this, cameraSelector, preview, imageAnalyser);
                }
                catch (Java.Lang.Exception ex)
                {
                    // A binding failure only shows a short toast and leaves the activity open; no
                    // handler is invoked.
                    Toast.MakeText(this, "Use case binding failed: " + ex.Message, ToastLength.Short).Show();
                }
            }), ContextCompat.GetMainExecutor(this));
        }

        /// <summary>
        /// Проверить полученные данные
        /// </summary>
        /// <param name="qr">Идентификатор устройства с QR-карты</param>
        private void CheckResult(BarCodeResult qr)
        {
            // The torch is switched off before the activity closes.
            FlashStatus = false;

            //Если вернулся Null, значит отменили операцию считывания или qr код не поддерживается
            ScanCompletedHandler?.Invoke(qr);

            // Finish runs after the handler has stored the result and released the waiting task in
            // BarCodeService.
            Finish();
        }

        /// <summary>
        /// Отобразить ошибку в работе анализатора qr-кодов
        /// </summary>
        /// <param name="ex">Исключение с описанием</param>
        private void ShowException(System.Exception ex)
        {
            // Moved onto the UI thread because this method is reachable from the analyzer, whose
            // frames run on cameraExecutor, while toasts and Finish need the main thread.
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();

                // An error counts as a cancellation: the waiting StartBar task is released with a
                // null result.
                CanceledHandler?.Invoke();
                Finish();
            });
        }

        /// <summary>
        /// Обработка результатов работы Intent
        /// </summary>
        protected async override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == PICK_IMAGE)
            {
                // A null intent invokes no handler and leaves the camera scanner running.
                if (data == null) return;
                Android.Net.Uri uri = data.Data;
                BarCodeResult result;
                try
                {
                    // The picked image is loaded as a bitmap and analysed with rotation 0; a
                    // failure to load or decode goes to ShowException, which cancels the scan.
                    result = await QrCodeAnalyzer.ExtractText(InputImage.FromBitmap(MediaStore.Images.Media.GetBitmap(ContentResolver, uri), 0));
                }
                catch (System.Exception ex)
                {
                    ShowException(ex);
                    return;
                }
                // A null result means no code was recognised; it is reported as an error and also
                // ends the scan as cancelled.
                if (result == null)
                    ShowException(new System.Exception("Ошибка сканирования.\nНе удалось распознать QR-код."));
                else
                    CheckResult(result);
            }
        }

        /// <summary>
        /// Обработка клавиш
        /// </summary>
        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                // Нажат аппаратный контроллер
                case Keycode.Back:
                    // Back switches the torch off, releases the waiting task with a null result
                    // and closes the activity, then still falls through to the base call below.
                    FlashStatus = false;
                    CanceledHandler?.Invoke();
                    Finish();
                    break;
                case Keycode.Menu:
                    // The Menu key is consumed and does nothing.
                    return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
    }

    /// <summary>
    /// Реализация сервиса работы со сканером QR-кодов аппарата для android
    /// </summary>
    public static class BarCodeService
    {
        /// <summary>
        /// Request code for the runtime camera permission prompt.
        /// </summary>
        const int RequestCameraPermissionID = 1001;

        /// <summary>
        /// Stored by ScanAsync and read by StartBar; StartBar returns null while it is unset.
        /// </summary>
        private static Activity _mainActivity;

        /// <summary>
        /// Получение результата сканирования QR-кода
        /// </summary>
        /// <param name="mainActivity">Экземпляр главной активности</param>
        public static async Task<BarCodeResult> ScanAsync(Activity mainActivity)
        {
            // StartBar reads the activity from this static field, so a direct StartBar call uses
            // whatever activity ScanAsync stored last.
            _mainActivity = mainActivity;

            Task<BarCodeResult> StartTask = StartBar();
            // A null task comes only from a missing activity; ScanAsync then returns null without
            // starting the scanner.
            if (StartTask == null)
                return null;

            var result =  await StartTask;
            return result;
        }

    
        /// <summary>
        /// Запусть активити для работы QR-кодом и потока для ожидания события
        /// </summary>
        public static Task<BarCodeResult> StartBar()
        {
            if (_mainActivity == null)
            {
                return null;
            }

            // Without camera permission the user is prompted and the call throws at once, so no
            // scan starts and the caller has to retry after the permission is granted.
            if (_mainActivity.CheckPermission(Android.Manifest.Permission.Camera, Android.OS.Process.MyPid(), Android.OS.Process.MyUid()) != Permission.Granted)
            {
                // Важное разрешение не получено. Разрешение необходимо запросить у пользователя.
                ActivityCompat.RequestPermissions(_mainActivity, new[] { Android.Manifest.Permission.Camera }, RequestCameraPermissionID);
                throw new System.Exception("Требуется разрешение на использование камеры.");
            }

            // The task holds a thread-pool thread until the activity signals, so the awaiting
            // caller resumes only after the scan ends.
            return Task.Factory.StartNew(() =>
            {
                // Создаём обработчик ожидания события по обработке выбора карты, на старте блокируем исполнение 
                ManualResetEvent waitScanResetEvent = new ManualResetEvent(false);
                BarCodeResult scanResult = null;
                // вызываем активити штрих-кода
                var intent = new Intent(_mainActivity, typeof(BarActivity));
                // Each call starts a new BarActivity and replaces both static handlers with ones
                // bound to this task's event.
                _mainActivity.StartActivity(intent);

                // Cancellation sets the event without touching scanResult, so the task returns
                // null.
                BarActivity.CanceledHandler = () =>
                {
                    // отмена работы
                    waitScanResetEvent.Set();
                };

                // The result is stored before the event is set, so the waiting thread reads it
                // after WaitOne returns.
                BarActivity.ScanCompletedHandler = (result) =>
                {
                    // сохраняем результат и освобождаем нить
                    scanResult = result;
                    waitScanResetEvent.Set();
                };

                // Ожидаем события
                waitScanResetEvent.WaitOne();
               // The scanned result, or null when the scan was cancelled or ended with an error.
               return scanResult;
            });
        }

       
    }
}
