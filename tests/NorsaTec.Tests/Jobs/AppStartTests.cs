/*
 * Drives the app's start through AppRun against the in-process bank server and the phone. Each
 * test starts a run and releases it with await using, so a run in the shared "Device" collection
 * begins as a fresh install unless keepData is passed. One test feeds a typed session to the
 * phone's input and reads what the phone printed. The theory changes or stops the server before
 * the app launches. The last test runs two apps one after the other so that the second finds the
 * first's saved settings.
 */
using System.IO;
using System.Threading.Tasks;
using ObvaTo.NorsaTec.Views;
using ObvaTo.VelneLin.Services;
using Xunit;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// The start: MainActivity on the phone opens LoginView, checks the server's API state and sends
    /// the device's details; a person at the phone's input signs in from there (the README's session).
    /// </summary>
    [Collection("Device")]
    public class AppStartTests
    {
        [Fact]
        public async Task StartShowsLoginAndSendsDeviceInfo()
        {
            await using var run = await AppRun.StartAsync();

            // The app sends its details without blocking the start, so the test waits for them; a
            // count of 1 also shows they were sent once.
            await run.Until(() => run.Server.State.Devices.Count == 1);
            // Devices is keyed by the app's own DeviceID, which ties the record to this install.
            var device = run.Server.State.Devices[SettingService.DeviceID];
            Assert.Equal("Google Pixel 5", (string)device["model"]);
            Assert.Equal("Android", (string)device["os"]);
            Assert.IsType<LoginView>(run.Phone.TopPage);
            // Alerts holds only this run's dialogs, so one left over from an earlier run cannot
            // fail this check.
            Assert.Empty(run.Alerts);
        }

        [Fact]
        public async Task ReadmeSessionSignsInAndOpensAccountFromHome()
        {
            await using var run = await AppRun.StartAsync();
            // Output is replaced with a StringWriter so that everything the phone prints while the
            // script runs can be checked afterwards.
            var printed = new StringWriter();
            run.Phone.Output = printed;

            // The README's start section, as typed at the phone.
            await run.Phone.Run(new StringReader(
                "type Логин = ivanov\ntype Пароль = wrong\ntap Продолжить\n1\ntype Пароль = Ivanov2024\ntap Продолжить\n2\ntap Текущий счёт\n"));

            // Reaching CurrentContractView shows that the script got past the refused password and
            // the sign-in.
            await run.WaitPage<CurrentContractView>();
            var screen = printed.ToString();
            Assert.Contains("┌ alert: Неверный логин или пароль.", screen);
            Assert.Contains("=== HomeView «Главная» ===", screen);
            // Amounts are formatted with a non-breaking space between digit groups, and the
            // newline ties each amount to the row name printed above it.
            Assert.Contains("  › Карточный счёт\n  › 42\u00a0350,75 ₽", screen);
            Assert.Contains("  › Текущий счёт\n  › 85\u00a0000,00 ₽", screen);
        }

        [Theory]
        [InlineData("maintenance", "Технические работы на сервере")]
        [InlineData("outdated", "Версия приложения устарела")]
        [InlineData("down", "Нет подключения.")]
        public async Task StartReportsServerThatCannotServe(string server, string message)
        {
            await using var run = await AppRun.StartAsync(s =>
            {
                // prepare runs after the server starts and before the app launches, so the app's
                // first state request already sees the change; stopping the server makes that
                // request fail, and ApiStateFailed ends StartAsync's wait.
                if (server == "maintenance")
                    s.State.ApiState["State"] = 0;
                else if (server == "outdated")
                    s.State.ApiState["Versions"]["Android"] = 2;
                else
                    s.StopAsync().Wait();
            });

            await run.Alert(message);
        }

        [Fact]
        public async Task NewTermsVersionAsksToAcceptAgain()
        {
            // Disposing the first run waits for the app to save its settings, and the second run
            // keeps them.
            await using (var first = await AppRun.StartAsync())
            {
                await first.Until(() => SettingService.AcceptFilesVersion == "1");
                await first.Run(() => SettingService.NotUseAccept = true);
            }

            await using var run = await AppRun.StartAsync(s => s.State.ApiState["AcceptFilesVersion"] = "2", keepData: true);

            await run.Until(() => SettingService.AcceptFilesVersion == "2");
            // NotUseAccept was set in the first run and is false again, so the higher version
            // cleared it.
            Assert.False(SettingService.NotUseAccept);
        }
    }
}
