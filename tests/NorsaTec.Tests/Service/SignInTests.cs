/*
 * Exercises BankClientService's sign-in flows against a BankServer started in-process: plain
 * password, a refused password, an SMS second factor, a forced change of a one-time password, and
 * a PIN tied to one device. InitializeAsync starts a fresh server for each test and points the
 * static client at it before syncing API state; DisposeAsync stops that server. The client and its
 * Session are static, so every test begins by signing in from scratch and uses OnLogout between
 * steps. The "Device" collection keeps these tests from running in parallel with other classes in
 * that collection.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Exceptions;
using ObvaTo.VelneLin.Services;
using Stubs.Bank;
using Xunit;

namespace NorsaTec.Tests.Service
{
    /// <summary>
    /// BankClientService.LoginAsync against the bank server replacement started in-process: one test
    /// per way of signing in, with the texts LoginViewModel reacts to.
    /// </summary>
    [Collection("Device")]
    public class SignInTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own server here.
        /// </summary>
        private BankServer _server;

        public async Task InitializeAsync()
        {
            _server = await BankServer.StartAsync();
            BankClientService.Init();
            // BaseURL is taken from the server just started and is set before SyncApiState runs.
            BankClientService.BaseURL = _server.BaseUrl;
            await BankClientService.SyncApiState();
        }

        public async Task DisposeAsync()
        {
            await _server.DisposeAsync();
        }

        /// <summary>
        /// Every password sign-in uses device-1. Callers keep the returned object and resend it
        /// after setting ConfirmCode or NewPassword.
        /// </summary>
        private static Auth ByPassword(string login, string password) => new Auth { DevId = "device-1", Login = login, Password = password };

        /// <summary>
        /// Gives a four-digit code that always differs from the real one: "0000" becomes "1111",
        /// and anything else becomes "0000".
        /// </summary>
        private static string OtherThan(string code) => code == "0000" ? "1111" : "0000";

        [Fact]
        public async Task PasswordSignsIn()
        {
            await BankClientService.LoginAsync(ByPassword("ivanov", "Ivanov2024"));

            Assert.True(BankClientService.Session.HasAuth);
            Assert.False(BankClientService.Session.NeedAcceptRules);
            Assert.Equal(UserModes.FedorOnline, BankClientService.GetUserMode());
            Assert.Equal("Иванов Иван Иванович", (await BankClientService.GetPersonInfoAsync()).FIO);
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            // The password differs from the accepted one only in its last digit.
            var error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.LoginAsync(ByPassword("ivanov", "Ivanov2025")));

            Assert.Equal("Неверный логин или пароль.", error.Message);
            Assert.False(BankClientService.Session.HasAuth);
        }

        [Fact]
        public async Task TwoFactorSignInTakesTheCodeFromSms()
        {
            var auth = ByPassword("sidorova", "Sidorova2024");
            var error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.LoginAsync(auth));
            // ToLower makes the prefix check ignore the message's capitalisation.
            Assert.StartsWith("действует двухфакторная", error.Message.ToLower());
            Assert.False(BankClientService.Session.HasAuth);

            // The code is read only after the first refused attempt, which is the step that
            // triggered the two-factor check.
            var code = _server.GetCode("+79007778899");
            auth.ConfirmCode = OtherThan(code);
            error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.LoginAsync(auth));
            Assert.Equal("Неверный код подтверждения.", error.Message);

            auth.ConfirmCode = code;
            await BankClientService.LoginAsync(auth);
            Assert.True(BankClientService.Session.HasAuth);
        }

        [Fact]
        public async Task OneTimePasswordIsChangedAtSignIn()
        {
            var auth = ByPassword("kuznetsov", "Temp1234");
            var error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.LoginAsync(auth));
            Assert.StartsWith("попытка доступа с одноразовым", error.Message.ToLower());

            // The same Auth still carries the temporary password, now with the replacement added.
            auth.NewPassword = "Kuznetsov2026";
            await BankClientService.LoginAsync(auth);
            Assert.True(BankClientService.Session.HasAuth);

            // Signing out and back in with only the new password shows that the change held on the
            // server.
            BankClientService.OnLogout();
            await BankClientService.LoginAsync(ByPassword("kuznetsov", "Kuznetsov2026"));
            Assert.True(BankClientService.Session.HasAuth);
        }

        [Fact]
        public async Task PinSignsInOnlyOnTheDeviceItWasSetOn()
        {
            await BankClientService.LoginAsync(ByPassword("ivanov", "Ivanov2024"));
            // The PIN is set while signed in and is bound to device-1.
            await BankClientService.SetPinCodeAsync("device-1", "1234");
            BankClientService.OnLogout();

            var error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.LoginAsync(new Auth { DevId = "device-1", Login = "ivanov", Pin = "4321" }));
            Assert.StartsWith("Неверный ПИН", error.Message);
            // The correct PIN from another device fails with a different message than a wrong PIN
            // does.
            error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.LoginAsync(new Auth { DevId = "device-2", Login = "ivanov", Pin = "1234" }));
            Assert.StartsWith("Ошибка авторизации", error.Message);

            await BankClientService.LoginAsync(new Auth { DevId = "device-1", Login = "ivanov", Pin = "1234" });
            Assert.True(BankClientService.Session.HasAuth);

            // After a biometric check the app sends the device id in Base64 in place of the PIN.
            BankClientService.OnLogout();
            await BankClientService.LoginAsync(new Auth { DevId = "device-1", Login = "ivanov", Pin = Convert.ToBase64String(Encoding.UTF8.GetBytes("device-1")) });
            Assert.True(BankClientService.Session.HasAuth);
        }
    }
}
