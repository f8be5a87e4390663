using System.Collections.Generic;
using System.Threading.Tasks;
using Android.StandIn;
using ObvaTo.VelneLin.Services;
using Xunit;

namespace NorsaTec.Tests.Droid
{
    /// <summary>
    /// Sign-in by fingerprint through PlatformService (ObvaTo.FsBasicPersonalBank.Droid's BiometricIdService over the device's
    /// fingerprint sensor).
    /// </summary>
    [Collection("Device")]
    public class BiometricTests
    {
        [Fact]
        public async Task EnrolledFinger_StatusActiveAndOnlyThatFingerAuthenticates()
        {
            var phone = await DroidHost.StartAsync();
            // The enrolled flag is static on Phone and shared by all tests on the device, so it is
            // set explicitly instead of assuming its current value.
            Phone.FingerprintEnrolled = true;
            var outcomes = new List<string>();

            Assert.Equal(BiometricIdStatus.Active, PlatformService.BiometricGetStatus());
            Assert.Equal(BiometricTypes.TouchId, PlatformService.BiometricGetTypes());
            await phone.RunAsync(() => PlatformService.BiometricStartAuthenticate(() => outcomes.Add("ok"), () => outcomes.Add("failed")));
            // A touch by a finger that is not enrolled is still taken by the sensor, so
            // TouchFingerprint returns true, but it must reach the failure callback.
            Assert.True(phone.TouchFingerprint(enrolledFinger: false));
            await phone.WaitUntil(() => outcomes.Count == 1);
            Assert.True(phone.TouchFingerprint());
            await phone.WaitUntil(() => outcomes.Count == 2);

            Assert.Equal(new[] { "failed", "ok" }, outcomes);
            // The failed touch left the sensor listening, since the second touch was still taken;
            // the success is what ends the session.
            Assert.False(Phone.FingerprintListening);
        }

        [Fact]
        public async Task NoEnrolledFinger_StatusNotActiveAndNothingListens()
        {
            var phone = await DroidHost.StartAsync();
            Phone.FingerprintEnrolled = false;
            try
            {
                var called = false;

                Assert.Equal(BiometricIdStatus.NoDeviceSecuirity, PlatformService.BiometricGetStatus());
                await phone.RunAsync(() => PlatformService.BiometricStartAuthenticate(() => called = true, () => called = true));

                // TouchFingerprint returns false when nothing is listening, which shows that
                // authentication never started.
                Assert.False(phone.TouchFingerprint());
                Assert.False(called);
            }
            finally
            {
                // The flag is restored in finally, so a failing assertion still leaves the next
                // test with an enrolled finger.
                Phone.FingerprintEnrolled = true;
            }
        }

        [Fact]
        public async Task Cancel_StopsListeningWithoutReportingAFailure()
        {
            var phone = await DroidHost.StartAsync();
            Phone.FingerprintEnrolled = true;
            var outcomes = new List<string>();

            await phone.RunAsync(() => PlatformService.BiometricStartAuthenticate(() => outcomes.Add("ok"), () => outcomes.Add("failed")));
            // The cancel must be silent: neither callback may run, even though the sensor reports
            // an error for it.
            await phone.RunAsync(PlatformService.BiometricCancelAuthenticate);
            // The sensor's error for the cancel goes out on the main looper before this runs.
            await phone.RunAsync(() => { });

            Assert.False(phone.TouchFingerprint());
            Assert.Empty(outcomes);
        }
    }
}
