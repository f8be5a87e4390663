/*
 * Drives the app end to end through AppRun. Each test starts its own run with await using, so the
 * run is disposed when the test ends, and waits for LoginView. It then types into entries and taps
 * buttons found by name or by text, and checks alerts, view-model flags, the pages that come up
 * and the server's state. The private helpers build on each other: ProfileAfterSignIn signs in and
 * reaches InfoView, and SetPin and LogOut start from there. SignIn and FindButton are internal,
 * and the static import of AppRun lets Find be called without a prefix. The Device collection
 * keeps these tests from running in parallel with other classes in that collection, which share
 * static services such as SettingService and BankClientService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.Views;
using ObvaTo.VelneLin.Controls;
using ObvaTo.VelneLin.Services;
using Xamarin.Forms;
using Xunit;
using static NorsaTec.Tests.Jobs.AppRun;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// Sign-in jobs from LoginView: password, two-factor code, one-time password, accepting the rules,
    /// PIN, fingerprint, registration, recovery of access, logout and the end of the session.
    /// </summary>
    [Collection("Device")]
    public class SignInJobsTests
    {
        [Fact]
        public async Task PasswordSignInGoesThroughGreetingToMain()
        {
            await using var run = await AppRun.StartAsync();
            var login = await run.WaitPage<LoginView>();

            // Only the login is typed here, so the first tap checks the empty-password alert. The
            // wrong password then checks the invalid-credentials alert and that LoginView is still
            // the top page.
            await run.Type(login.FindByName<Entry>("eLogin"), AppRun.Login);
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            await run.Alert("Пароль не введён");
            await run.Type(login.FindByName<Entry>("ePassw"), "wrong");
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            await run.Alert("Неверный логин или пароль.");
            Assert.IsType<LoginView>(run.Phone.TopPage);

            await run.Type(login.FindByName<Entry>("ePassw"), AppRun.Password);
            await run.Tap(login.FindByName<Button>("ConfirmButton"));

            var greeting = await run.WaitPage<GreetingView>();
            // The greeting label's text has to end with a newline followed by the seed client's
            // name before HomeView is awaited, which is allowed up to 10 seconds.
            await run.Until(() => Find<Label>(greeting).Text.EndsWith("\nИван Иванович"));
            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
            // A successful sign-in leaves the login stored in SettingService.LastLogin.
            Assert.Equal(AppRun.Login, SettingService.LastLogin);
        }

        [Fact]
        public async Task TwoFactorSignInAsksForCodeAndSendsItAgain()
        {
            await using var run = await AppRun.StartAsync();
            var login = await run.WaitPage<LoginView>();
            // The ConfirmCode control inside LoginView holds both the two-factor code entry and
            // the resend timer that the steps below use.
            var confirm = Find<ConfirmCode>(login);
            confirm.ReCreateVerificationCodeLifeTime = 0; // no 30 s pause before "send again"

            // For this user, sign-in must switch the view model into the two-factor state with the
            // code entry active, and the server must have recorded a code for the user's phone.
            await SignIn(run, login, "sidorova", "Sidorova2024");
            await run.Until(() => login.ViewModel.IsViDFA && confirm.IsVerificationCodeActive);
            Assert.NotNull(run.Server.GetCode("+79007778899"));

            // Once the resend text shows, tapping TimerText must make the server record a second
            // SMS with a code. The count of 2 includes the one sent at sign-in.
            await run.Until(() => confirm.ReCreateVerifyCodeText == "Отправить СМС код повторно");
            await run.Tap(confirm.FindByName<Label>("TimerText"));
            await run.Until(() => run.Server.State.SentSms.Count(s => s.Code != null) == 2);

            // The code is read from the server after the resend and typed into the control's inner
            // entry.
            await run.Type(confirm.FindByName<RoundedEntry>("RoundedEntry").EntryElement, run.Server.GetCode("+79007778899"));
            await run.Tap(login.FindByName<Button>("ConfirmButton"));

            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
            Assert.Equal("sidorova", SettingService.LastLogin);
        }

        [Fact]
        public async Task OneTimePasswordForcesNewPasswordWithRulesShown()
        {
            await using var run = await AppRun.StartAsync();
            var login = await run.WaitPage<LoginView>();

            await SignIn(run, login, "kuznetsov", "Temp1234");
            await run.Until(() => login.ViewModel.IsViAuthOneTimePassword);

            // The five images follow the order length, one upper-case Latin letter, one lower-case
            // Latin letter, one digit, no other characters. "newpass" has 7 lower-case letters and
            // no digit, so it fails length, upper-case and digit and passes lower-case and
            // no-other.
            await run.Type(login.FindByName<RoundedEntry>("ePasswOP2").EntryElement, "newpass");
            Assert.Equal(new[] { "error_small.png", "error_small.png", "succes_small.png", "error_small.png", "succes_small.png" },
                new[] { login.ViewModel.ImagePrLength, login.ViewModel.ImagePrMinOneUpLat, login.ViewModel.ImagePrMinOneLwLat, login.ViewModel.ImagePrMinOneDigit, login.ViewModel.ImagePrNoOther });
            // "Newpass_2024!" contains an underscore and an exclamation mark and still shows
            // success for the no-other rule, so that rule accepts these symbols.
            await run.Type(login.FindByName<RoundedEntry>("ePasswOP2").EntryElement, "Newpass_2024!");
            Assert.Equal("succes_small.png", login.ViewModel.ImagePrNoOther);
            // "Newpass2024" passes all five rules. The sixth image checks equality with the repeat
            // field and stays an error, because ePasswOP3 has not been filled yet.
            await run.Type(login.FindByName<RoundedEntry>("ePasswOP2").EntryElement, "Newpass2024");
            Assert.Equal(new[] { "succes_small.png", "succes_small.png", "succes_small.png", "succes_small.png", "succes_small.png", "error_small.png" },
                new[] { login.ViewModel.ImagePrLength, login.ViewModel.ImagePrMinOneUpLat, login.ViewModel.ImagePrMinOneLwLat, login.ViewModel.ImagePrMinOneDigit, login.ViewModel.ImagePrNoOther, login.ViewModel.ImagePrPswEq });

            // A different repeat gives the mismatch alert. Retyping the same value turns the
            // equality image to success before the confirm is tapped again.
            await run.Type(login.FindByName<RoundedEntry>("ePasswOP3").EntryElement, "Newpass2025");
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            await run.Alert("Новые пароли не совпадают!");
            await run.Type(login.FindByName<RoundedEntry>("ePasswOP3").EntryElement, "Newpass2024");
            Assert.Equal("succes_small.png", login.ViewModel.ImagePrPswEq);
            await run.Tap(login.FindByName<Button>("ConfirmButton"));

            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
            // Reads of run.Server.State are made under a lock on that object. The new password
            // must be the one stored for the user.
            lock (run.Server.State)
                Assert.Equal("Newpass2024", run.Server.State.FindPerson("kuznetsov").Password);
        }

        [Fact]
        public async Task RulesAreAcceptedAfterSignInWhenServerAsks()
        {
            // The start hook clears AcceptedRulesTime for the main user before the app runs, so
            // the rules panel appears after sign-in.
            await using var run = await AppRun.StartAsync(s => s.State.FindPerson(AppRun.Login).AcceptedRulesTime = null);
            var login = await run.WaitPage<LoginView>();

            await SignIn(run, login);
            await run.Until(() => login.ViewModel.IsAccept);
            // The rules text is the single Label in the same layout as the Принимаю button. Its
            // hyperlink spans must point at the two PDF files under the server's base URL, in that
            // order.
            var rules = ((Layout<View>)FindButton(login, "Принимаю").Parent).Children.OfType<Label>().Single();
            var links = rules.FormattedText.Spans.OfType<HyperlinkSpan>().ToList();
            Assert.Equal(new[] { run.Server.BaseUrl + "files/rules.pdf", run.Server.BaseUrl + "files/tarifs.pdf" }, links.Select(l => l.Url));
            // The first link's tap command is executed directly, and run.Phone must then list that
            // URL among OpenedUrls.
            await run.Execute(((TapGestureRecognizer)links[0].GestureRecognizers[0]).Command);
            await run.Until(() => run.Phone.OpenedUrls.Contains(links[0].Url));

            // Cancel must hide the rules, bring back the login form and leave the session without
            // authorization. Because of this, the second sign-in asks for the rules again.
            await run.Tap(FindButton(login, "Отмена"));
            await run.Until(() => !login.ViewModel.IsAccept && login.ViewModel.IsViAuthLogin);
            Assert.False(BankClientService.Session.HasAuth);

            await SignIn(run, login);
            await run.Until(() => login.ViewModel.IsAccept);
            await run.Tap(FindButton(login, "Принимаю"));

            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
            // Accepting the rules must set SettingService.NotUseAccept.
            Assert.True(SettingService.NotUseAccept);
        }

        [Fact]
        public async Task PinIsSetInProfileAndSignsIn()
        {
            await using var run = await AppRun.StartAsync();
            var info = await ProfileAfterSignIn(run);

            await run.Tap(SwitchBy(info, "Вход по PIN-коду"));
            var pin = await run.WaitPage<PinCodeView>();
            // The PINs 1234 and 4321 do not match and give the mismatch alert. SetPin then types
            // matching PINs on the same page.
            await run.Type(pin.FindByName<RoundedEntry>("ePin").EntryElement, "1234");
            await run.Type(pin.FindByName<RoundedEntry>("ePin2").EntryElement, "4321");
            await run.Tap(FindButton(pin, "Установить"));
            await run.Alert("Введённые ПИН-коды не совпадают");
            await SetPin(run, pin);

            // After logout, the login page offers PIN sign-in. The wrong PIN 1111 gives the alert,
            // and only 1234 leads to HomeView.
            var login = await LogOut(run, info);
            Assert.True(login.ViewModel.IsViAuthPin);
            await TapPin(run, login, "1111");
            await run.Alert("Неверный ПИН-код.\n Если вы меняли пароль, то войдите по логину с паролем и установите новый ПИН.");
            await TapPin(run, login, "1234");
            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
        }

        [Fact]
        public async Task FingerprintSignsInOnDeviceWithEnrolledFinger()
        {
            await using var run = await AppRun.StartAsync();
            var info = await ProfileAfterSignIn(run);
            await run.Tap(SwitchBy(info, "Вход по PIN-коду"));
            await SetPin(run, await run.WaitPage<PinCodeView>());
            // A PIN is set first, and then the fingerprint switch. That switch must set
            // SettingService.UseBiometricId.
            await run.Tap(SwitchBy(info, "Вход по отпечатку"));
            Assert.True(SettingService.UseBiometricId);

            var login = await LogOut(run, info);
            // finger_b.png is the login page's image for the fingerprint option. The result of
            // TouchFingerprint itself is the condition passed to Until.
            Assert.Equal("finger_b.png", login.ViewModel.BiometricImage);
            await run.Until(() => run.Phone.TouchFingerprint());

            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
        }

        [Fact]
        public async Task RegistrationByCardAndPhoneGivesLogin()
        {
            await using var run = await AppRun.StartAsync();
            var login = await run.WaitPage<LoginView>();
            await run.Tap(FindButton(login, "Регистрация"));
            // The registration fields are collected from the parent layout of ePan in the order
            // All returns them. The six values go into the first six entries by index, so the
            // array order must follow that order.
            var form = (Layout)login.FindByName<Entry>("ePan").Parent;
            var entries = await run.Run(() => All<Entry>(form));
            var values = new[] { "Петров", "Пётр", "Петрович", "4511 654320", "+7(900)444-55-66", "Сирень" };
            for (var i = 0; i < values.Length; i++)
                await run.Type(entries[i], values[i]);

            // Each tap clears one error. First the card number is replaced, then the rules check
            // box is set, then the client lookup succeeds once entries[3] changes its last digit
            // from 0 to 1.
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            await run.Alert("Некорректный номер карты.");
            await run.Type(login.FindByName<Entry>("ePan"), "2200 7000 4444 5555");
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            await run.Alert("Необходимо ознакомиться и согласиться с условиями работы в ДБО");
            await run.Run(() => Find<CheckBox>(form).IsChecked = true);
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            await run.Alert("Клиент с указанными данными не найден.");
            await run.Type(entries[3], "4511 654321");
            await run.Tap(login.FindByName<Button>("ConfirmButton"));

            // The new login is the phone number in +7 digit form. It is put into eLogin with the
            // registration form closed, and the server stores the person with a one-time password.
            await run.Alert("Ваш логин: +79004445566");
            await run.Until(() => login.ViewModel.IsNotRegistration && login.FindByName<Entry>("eLogin").Text == "+79004445566");
            lock (run.Server.State)
            {
                var person = run.Server.State.FindPerson("+79004445566");
                Assert.Equal("Петров", person.Surname);
                Assert.True(person.OneTimePassword);
            }
        }

        [Fact]
        public async Task RegistrationByPhoneOnlyOnAcceptingRules()
        {
            await using var run = await AppRun.StartAsync();
            var login = await run.WaitPage<LoginView>();
            await run.Tap(FindButton(login, "Регистрация"));
            // Only the first entry and the fifth entry, surname and phone, are filled before this
            // path.
            var entries = await run.Run(() => All<Entry>((Layout)login.FindByName<Entry>("ePan").Parent));
            await run.Type(entries[0], "Петров");
            await run.Type(entries[4], "+7(900)444-55-66");
            // Nothing on the page raises the rules panel while registering; Accept's registration branch is reached this way only.
            await run.Run(() => login.ViewModel.IsAccept = true);
            await run.Tap(FindButton(login, "Принимаю"));

            // This path shows no alert, unlike the card path. The login appears only in eLogin,
            // and run.Alerts stays empty.
            await run.Until(() => login.ViewModel.IsNotRegistration && !login.ViewModel.IsAccept);
            Assert.Equal("+79004445566", login.FindByName<Entry>("eLogin").Text);
            Assert.Empty(run.Alerts);
            lock (run.Server.State)
                Assert.Equal("Петров", run.Server.State.FindPerson("+79004445566").Surname);
        }

        [Fact]
        public async Task LoginIsRecoveredByCardPhoneAndCode()
        {
            await using var run = await AppRun.StartAsync();
            var login = await run.WaitPage<LoginView>();
            await run.Tap(Find<Label>(login, l => l.Text == "Забыли логин или пароль?"));
            var recovery = await run.WaitPage<RecoveryAccountView>();
            var send = FindButton(recovery, "Получить код по SMS");
            await run.Tap(send);
            // The first request is tapped with every field empty and must stop at the
            // missing-card-number alert.
            await run.Alert("Не введен номер карты.");

            var fields = await run.Run(() => All<RoundedEntry>(recovery));
            await run.Type(fields[0].EntryElement, "2200 7000 1111 2222");
            await run.Type(fields[1].EntryElement, "+7(900)111-22-33");
            await run.Tap(send);
            await run.Until(() => recovery.ViewModel.IsViConfirm);
            var code = Find<ConfirmCode>(recovery).FindByName<RoundedEntry>("RoundedEntry").EntryElement;
            // The typed code is sure to differ from the server's: 1111 if the server's code is
            // 0000, otherwise 0000.
            await run.Type(code, "0000" == run.Server.LastCode ? "1111" : "0000");
            await run.Tap(recovery.FindByName<Button>("ReestablishButton"));
            await run.Alert("Неверный код подтверждения.");
            await run.Type(code, run.Server.LastCode);
            await run.Tap(recovery.FindByName<Button>("ReestablishButton"));

            // A correct code leads to the temporary-password alert and back to LoginView with the
            // login filled in. The server then marks the person's password as one-time.
            await run.Alert("отправлен временный пароль");
            await run.WaitPage<LoginView>();
            Assert.Equal(AppRun.Login, login.FindByName<Entry>("eLogin").Text);
            lock (run.Server.State)
                Assert.True(run.Server.State.FindPerson(AppRun.Login).OneTimePassword);
        }

        [Fact]
        public async Task LogoutAndEndedSessionReturnToLogin()
        {
            await using var run = await AppRun.StartAsync();
            var info = await ProfileAfterSignIn(run);
            var login = await LogOut(run, info);
            Assert.False(BankClientService.Session.HasAuth);

            await SignIn(run, login);
            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
            // The sessions are ended on the server while the app is on HomeView. A sleep and
            // resume must then bring LoginView back and remove the authorization.
            run.Server.EndSessions(AppRun.Login);
            await run.Phone.Sleep();
            await run.Phone.Resume();

            await run.WaitPage<LoginView>();
            Assert.False(BankClientService.Session.HasAuth);
        }

        /// <summary>Signs in with the password and takes the offer to set up the sign-in options.</summary>
        private static async Task<InfoView> ProfileAfterSignIn(AppRun run)
        {
            // The offer alert is answered with Согласен, and that is what leads to InfoView.
            await SignIn(run, await run.WaitPage<LoginView>());
            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(10));
            await run.Alert("предлагаем установить логин", "Согласен");
            return await run.WaitPage<InfoView>();
        }

        /// <summary>
        /// Leaves the app back on InfoView, where the callers go on to tap further switches.
        /// </summary>
        private static async Task SetPin(AppRun run, PinCodeView pin)
        {
            await run.Type(pin.FindByName<RoundedEntry>("ePin").EntryElement, "1234");
            await run.Type(pin.FindByName<RoundedEntry>("ePin2").EntryElement, "1234");
            await run.Tap(FindButton(pin, "Установить"));
            await run.Alert("ПИН-код успешно установлен.");
            await run.WaitPage<InfoView>();
        }

        private static async Task<LoginView> LogOut(AppRun run, InfoView info)
        {
            // Logout is triggered by clicking the NavBar's image button through
            // IButtonController.SendClicked inside run.Run.
            await run.Run(() => ((IButtonController)Find<NavBar>(info).FindByName<ImageButton>("Button")).SendClicked());
            return await run.WaitPage<LoginView>();
        }

        /// <summary>
        /// Taps one button for each character of the PIN, finding it by its text.
        /// </summary>
        private static async Task TapPin(AppRun run, LoginView login, string pin)
        {
            foreach (var digit in pin)
                await run.Tap(FindButton(login, digit.ToString()));
        }

        /// <summary>
        /// Returns the single GalbelixSwitch in the same layout as the label that has the given
        /// text.
        /// </summary>
        private static GalbelixSwitch SwitchBy(InfoView info, string label) =>
            ((Layout<View>)Find<Label>(info, l => l.Text == label).Parent).Children.OfType<GalbelixSwitch>().Single();

        private static List<T> All<T>(Element root) where T : Element
        {
            var found = new List<T>();
            // The predicate adds each element it is called on and always returns false, so none
            // counts as a match. The list keeps the order of the visits.
            Find<T>(root, e => { found.Add(e); return false; });
            return found;
        }

        /// <summary>
        /// The defaults sign in as AppRun's main user. Only the login, the password and the confirm
        /// tap are done here, and whatever page follows is left to the caller.
        /// </summary>
        internal static async Task SignIn(AppRun run, LoginView login, string user = AppRun.Login, string password = AppRun.Password)
        {
            await run.Type(login.FindByName<Entry>("eLogin"), user);
            await run.Type(login.FindByName<Entry>("ePassw"), password);
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
        }

        /// <summary>
        /// The button's text has to match exactly.
        /// </summary>
        internal static Button FindButton(Element root, string text) => Find<Button>(root, b => b.Text == text);
    }
}
