using System;
using System.Threading.Tasks;
using Android.StandIn;
using ObvaTo.FsBasicPersonalBank.Droid;
using ObvaTo.VelneLin.Services;
using Xunit;

namespace NorsaTec.Tests.Droid
{
    /// <summary>
    /// Reading a QR code through PlatformService.ScanAsync (ObvaTo.FsBasicPersonalBank.Droid's BarActivity and QrCodeAnalyzer): the
    /// user opens the gallery from the scanner and picks a picture.
    /// </summary>
    [Collection("Device")]
    public class QrScanTests
    {
        private static async Task<BarCodeResult> ScanPicture(string picture)
        {
            var phone = await DroidHost.StartAsync();
            Phone.GrantedPermissions.Add(Android.Manifest.Permission.Camera);

            var scan = PlatformService.ScanAsync();
            // The scanner is recognised by its activity class name and must be on top before its
            // button is clicked.
            await phone.WaitUntil(() => phone.TopActivity?.GetType().Name == "BarActivity");
            await phone.Click(Resource.Id.selectImage);
            (await phone.WaitForDialog(d => d.Kind == "picker")).Choose(picture);
            // WaitAsync caps the wait at ten seconds, so a scan that never finishes fails the test
            // instead of hanging it.
            var result = await scan.WaitAsync(TimeSpan.FromSeconds(10));

            // The test waits for the scanner to leave the top, so the next test does not start
            // while it is still closing.
            await phone.WaitUntil(() => phone.TopActivity?.GetType().Name != "BarActivity");
            return result;
        }

        [Fact]
        public async Task QrPictureFromGallery_GivesItsText()
        {
            var result = await ScanPicture("qr.png");

            Assert.Equal(
                "ST00012|Name=ООО Ромашка|PersonalAcc=40702810900000000001|BankName=АО Банк|BIC=044525000|CorrespAcc=30101810400000000000|Sum=150000|Purpose=Оплата по счёту 17",
                result.Text);
        }

        [Fact]
        public async Task PictureWithoutCode_EndsTheScanEmptyWithAMessage()
        {
            var result = await ScanPicture("photo.png");

            Assert.Null(result);
            Assert.Contains("Ошибка сканирования.\nНе удалось распознать QR-код.", (await DroidHost.StartAsync()).Toasts);
        }

        [Fact]
        public async Task WithoutCameraPermission_ScanAsksForItAndFails()
        {
            var phone = await DroidHost.StartAsync();
            Phone.GrantedPermissions.Remove(Android.Manifest.Permission.Camera);

            // The scan throws with this message before the dialog is answered; the dialog is then
            // dismissed so it does not stay open for the next test.
            var error = await Assert.ThrowsAsync<Exception>(PlatformService.ScanAsync);

            Assert.Equal("Требуется разрешение на использование камеры.", error.Message);
            (await phone.WaitForDialog(d => d.Kind == "permission")).Choose("Запретить");
        }
    }
}
