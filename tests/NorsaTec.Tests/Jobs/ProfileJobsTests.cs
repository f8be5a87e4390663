/*
 * End-to-end tests of the profile, its settings, notices, push settings, the sign-in history, the
 * chat and the Extra tab, driving the app through an AppRun and checking both the pages' view
 * models and the stub server's state, where Persons[0] is the signed-in person. OpenProfileAsync
 * reaches the profile through the avatar button, from Home or from the Extra tab, and can switch
 * to the settings tab; most settings tests start from it. Rules reads the rule icons of the login
 * and password pages in the order FindAll visits the logical tree, depth first with each parent
 * before its children. Device settings such as the biometric flag and the device id are read from
 * the static SettingService.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.Views;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using Xamarin.Forms;
using Xunit;
using static NorsaTec.Tests.Jobs.AppRun;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// The profile and its settings, notices, push settings, the sign-in history, the chat with the
    /// bank and the Extra tab, each run from the start as the user does it.
    /// </summary>
    [Collection("Device")]
    public class ProfileJobsTests
    {
        [Fact]
        public async Task ProfileShowsPersonAndNewAvatarFromGallery()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await run.WaitPage<HomeView>();

            // The first image button on Home is the avatar button that opens the profile.
            await run.Run(() => ((IButtonController)Find<ImageButton>(home)).SendClicked());
            var info = await run.WaitPage<InfoView>();
            await run.Until(() => info.ViewModel.PersonFIO == "Иванов Иван Иванович");
            Assert.Contains("+79001112233", run.Screen());

            // The tappable frame on the profile opens the picture picker for a new avatar.
            await run.Tap(Find<Frame>(info, f => f.GestureRecognizers.Count > 0));
            var picker = await run.Phone.WaitForDialog(d => d.Kind == "picker");
            picker.Choose("photo.png");

            // The server keeps the avatar as Base64 of the picture's bytes, so the file from the
            // test's gallery folder is encoded the same way to compare.
            var photo = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "gallery", "photo.png"));
            await run.Until(() => run.Server.State.Persons[0].Avatar == Convert.ToBase64String(photo));
            // Bytes needs a StreamImageSource, so the wait for that type comes before reading it.
            await run.Until(() => home.ViewModel.PersonAvatar is StreamImageSource);
            Assert.Equal(photo, await Bytes(home.ViewModel.PersonAvatar));
        }

        [Fact]
        public async Task ChangeLoginShowsRulesAndSavesAlias()
        {
            await using var run = await AppRun.SignedInAsync();
            var info = await OpenProfileAsync(run, settings: true);

            await run.Tap(Find<Frame>(info, f => Find<Label>(f, l => l.Text == "Альтернативный логин") != null));
            var page = await run.WaitPage<ChangeLoginView>();
            // A RoundedEntry wraps an Entry in EntryElement; typing goes into the inner entry.
            var entry = page.FindByName<RoundedEntry>("eLoginNew").EntryElement;
            await run.Type(entry, "iv");
            // Three rules: with two characters only the first icon is an error; after "ivan_2024"
            // all three are met.
            Assert.Equal(new[] { "error_small.png", "succes_small.png", "succes_small.png" }, Rules(page));
            await run.Type(entry, "ivan_2024");
            Assert.Equal(new[] { "succes_small.png", "succes_small.png", "succes_small.png" }, Rules(page));

            await run.Tap(Find<Button>(page, b => b.Text == "Установить"));
            await run.Alert("Логин изменён.");
            await run.WaitPage<InfoView>();
            Assert.Equal("ivan_2024", run.Server.State.Persons[0].Alias);
            // The profile picks up the new alias once the page returns to it.
            await run.Until(() => info.ViewModel.TempAlias == "ivan_2024");
        }

        [Fact]
        public async Task ChangeLoginRefusesBrokenRuleAndTakenLogin()
        {
            await using var run = await AppRun.SignedInAsync();
            var info = await OpenProfileAsync(run, settings: true);
            await run.Tap(Find<Frame>(info, f => Find<Label>(f, l => l.Text == "Альтернативный логин") != null));
            var page = await run.WaitPage<ChangeLoginView>();
            var entry = page.FindByName<RoundedEntry>("eLoginNew").EntryElement;
            var set = Find<Button>(page, b => b.Text == "Установить");

            await run.Type(entry, "ivan.2024");
            await run.Tap(set);
            // The login breaking a rule is refused on the page before reaching the server.
            await run.Alert("Логин не соответствует требованиям.");
            await run.Type(entry, "sidorova");
            await run.Tap(set);
            // The next login meets the rules but the server refuses it as taken, so the page stays
            // and the alias remains null.
            await run.Alert("Этот логин уже занят.");

            Assert.IsType<ChangeLoginView>(run.Phone.TopPage);
            Assert.Null(run.Server.State.Persons[0].Alias);
        }

        [Fact]
        public async Task ChangePasswordShowsRulesAndSignsInWithNewPassword()
        {
            await using var run = await AppRun.SignedInAsync();
            var info = await OpenProfileAsync(run, settings: true);

            await run.Tap(Find<FrameButton>(info, b => b.Title == "Смена пароля"));
            var page = await run.WaitPage<ChangePasswordView>();
            await run.Type(page.FindByName<RoundedEntry>("ePassw").EntryElement, AppRun.Password);
            await run.Type(page.FindByName<RoundedEntry>("ePasswNew").EntryElement, "ivanov2025");
            // Six rules: the all-lowercase password leaves the second and the sixth icons as
            // errors; the capital letter and the repeated password make all six succeed.
            Assert.Equal(new[] { "succes_small.png", "error_small.png", "succes_small.png", "succes_small.png", "succes_small.png", "error_small.png" }, Rules(page));
            await run.Type(page.FindByName<RoundedEntry>("ePasswNew").EntryElement, "Ivanov2025");
            await run.Type(page.FindByName<RoundedEntry>("ePasswNew2").EntryElement, "Ivanov2025");
            Assert.All(Rules(page), r => Assert.Equal("succes_small.png", r));

            await run.Tap(Find<Button>(page, b => b.Text == "Установить"));
            await run.WaitPage<InfoView>();
            // The server now holds the new password.
            Assert.Equal("Ivanov2025", run.Server.State.Persons[0].Password);
            // The server's answer is the sign-in with the new password: no alert but the offer after signing in.
            Assert.Single(run.Alerts);
        }

        [Fact]
        public async Task ChangePasswordReportsMismatchAndServerRefusal()
        {
            await using var run = await AppRun.SignedInAsync();
            var info = await OpenProfileAsync(run, settings: true);
            await run.Tap(Find<FrameButton>(info, b => b.Title == "Смена пароля"));
            var page = await run.WaitPage<ChangePasswordView>();
            var set = Find<Button>(page, b => b.Text == "Установить");

            await run.Type(page.FindByName<RoundedEntry>("ePassw").EntryElement, "Wrong2024");
            await run.Type(page.FindByName<RoundedEntry>("ePasswNew").EntryElement, "Ivanov2025");
            await run.Type(page.FindByName<RoundedEntry>("ePasswNew2").EntryElement, "Ivanov2026");
            await run.Tap(set);
            // The two new passwords are compared before anything is sent, so the wrong old
            // password is not reported yet.
            await run.Alert("Новые пароли не совпадают!");
            await run.Type(page.FindByName<RoundedEntry>("ePasswNew2").EntryElement, "Ivanov2025");
            await run.Tap(set);
            // With the passwords matching, the server refuses the wrong old password, and the
            // stored password does not change.
            await run.Alert("Неверный логин или пароль.");

            Assert.IsType<ChangePasswordView>(run.Phone.TopPage);
            Assert.Equal(AppRun.Password, run.Server.State.Persons[0].Password);
        }

        [Fact]
        public async Task PinSwitchOpensPinCodeAndBiometricSwitchFollowsDevice()
        {
            // Agreeing to the offer after signing in opens the profile's settings.
            await using var run = await AppRun.SignedInAsync(offer: "Согласен");
            // Agreeing to the offer opens the profile's settings, where the tap path starts.
            var info = await run.WaitPage<InfoView>();
            var pin = Find<GalbelixSwitch>(info);
            // The PIN switch is the first one found; the biometric switch is the other.
            var biometric = Find<GalbelixSwitch>(info, s => s != pin);

            await run.Tap(pin);
            var page = await run.WaitPage<PinCodeView>();
            await run.Type(page.FindByName<RoundedEntry>("ePin").EntryElement, "1234");
            await run.Type(page.FindByName<RoundedEntry>("ePin2").EntryElement, "1234");
            await run.Tap(Find<Button>(page, b => b.Text == "Установить"));
            await run.Alert("ПИН-код успешно установлен.");
            await run.WaitPage<InfoView>();
            await run.Until(() => pin.IsToggled);
            // The server keeps PINs per device, keyed by SettingService.DeviceID.
            Assert.Equal("1234", run.Server.State.Persons[0].Pins[SettingService.DeviceID]);

            await run.Tap(biometric);
            Assert.True(biometric.IsToggled);
            // The biometric choice is kept in the static SettingService as well as shown on the
            // switch.
            Assert.True(SettingService.UseBiometricId);

            // Turning the PIN off turns biometrics off; turning it on again asks for a new PIN.
            await run.Tap(pin);
            Assert.False(biometric.IsToggled);
            await run.Tap(pin);
            await run.WaitPage<PinCodeView>();
        }

        [Fact]
        public async Task BiometricSwitchWithoutPinIsRefused()
        {
            await using var run = await AppRun.SignedInAsync();
            var info = await OpenProfileAsync(run, settings: true);
            // Without a PIN set, turning on the second switch must be refused.
            var biometric = Find<GalbelixSwitch>(info, s => s != Find<GalbelixSwitch>(info));

            await run.Tap(biometric);

            await run.Alert("необходимо установить ПИН-код");
            // The switch returns to off after the alert, and the stored setting stays off.
            await run.Until(() => !biometric.IsToggled);
            Assert.False(SettingService.UseBiometricId);
        }

        [Fact]
        public async Task NoticeIsReadAndDeleted()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await run.WaitPage<HomeView>();
            await run.Until(() => home.ViewModel.NotifyCount == 2);

            // The Home image button named Chat opens the notices page.
            await run.Run(() => ((IButtonController)home.FindByName<ImageButton>("Chat")).SendClicked());
            var notify = await run.WaitPage<NotifyView>();
            await run.Tap(Find<Button>(notify, b => b.Text == "Предложения"));
            await run.Until(() => notify.ViewModel.ListNotify.Count > 0);
            // Read through run.Run so the grouped list is taken where the app runs it.
            var offer = await run.Run(() => notify.ViewModel.ListNotify.SelectMany(g => g).Single(n => n.Subject == "Новый вклад «Надёжный»"));
            // An unread notice shows its subject in bold; opening it turns it plain and sets its
            // server state to 2.
            Assert.Equal(FontAttributes.Bold, offer.SubjectAttr);

            await run.TapItem(Find<ListView>(notify, l => l.ItemsSource == notify.ViewModel.ListNotify), offer);
            var detail = await run.WaitPage<NotifyDetailView>();
            Assert.Contains("Откройте вклад «Надёжный» в приложении", detail.ViewModel.Text);
            await run.Until(() => offer.SubjectAttr == FontAttributes.None);
            Assert.Equal(2, run.Server.State.Notifies.Single(n => n.Id == 9001).State);

            // The delete command is run directly, then the question alert is answered.
            await run.Execute(detail.ViewModel.DeleteCommand);
            await run.Alert("Удалить уведомление?", "Да");
            await run.WaitPage<NotifyView>();
            Assert.DoesNotContain(run.Server.State.Notifies, n => n.Id == 9001);
            // The notice is gone from both the server and the page's list.
            Assert.DoesNotContain(notify.ViewModel.ListNotify.SelectMany(g => g), n => n == offer);

            // The first image button on the notices page goes back; the badge on Home drops from 2
            // to 1.
            await run.Run(() => ((IButtonController)Find<ImageButton>(notify)).SendClicked());
            await run.Until(() => home.ViewModel.NotifyCount == 1);
        }

        [Fact]
        public async Task PushSettingsConfirmedBySmsCode()
        {
            await using var run = await AppRun.SignedInAsync();
            var info = await OpenProfileAsync(run, settings: true, fromExtra: true);

            await run.Tap(Find<FrameButton>(info, b => b.Title == "Настройки PUSH-уведомлений"));
            var page = await run.WaitPage<PushSetsView>();
            await run.Tap(Find<Button>(page, b => b.Text == "Установить"));
            // Saving without changes gives an alert and no SMS step.
            await run.Alert("Нет изменений.");

            await run.Tap(Find<GalbelixSwitch>(page));
            await run.Tap(Find<Button>(page, b => b.Text == "Установить"));
            await run.Until(() => page.ViewModel.IsViConfirm);
            var entry = Find<Entry>(page);
            // The wrong code is chosen to differ from the server's: if the server's code is
            // "0000", "1111" is typed instead.
            await run.Type(entry, "0000" == run.Server.LastCode ? "1111" : "0000");
            await run.Tap(Find<Button>(page, b => b.Text == "Подтвердить"));
            await run.Alert("Неверный код подтверждения.");
            await run.Type(entry, run.Server.LastCode);
            await run.Tap(Find<Button>(page, b => b.Text == "Подтвердить"));

            await run.Alert("Настройки PUSH установлены.");
            await run.WaitPage<InfoView>();
            // Device settings on the server are keyed by device id; pushEnabled is now true.
            Assert.True((bool)run.Server.State.Devices[SettingService.DeviceID]["pushEnabled"]);
            Assert.True(info.ViewModel.IsPushConfirm);
        }

        [Fact]
        public async Task SignInHistoryForPeriod()
        {
            // A sign-in 40 days ago: outside the current month that the page shows first, inside the quarter.
            await using var run = await AppRun.SignedInAsync(s => s.State.Persons[0].Authorizations.Add(
                new Stubs.Bank.Authorization { Time = DateTime.Now.AddDays(-40), Ip = "198.51.100.16", Success = true, PlatformName = "Android", PlatformVersion = "1.0" }));
            var info = await OpenProfileAsync(run, settings: true);

            await run.Tap(Find<FrameButton>(info, b => b.Title == "История входов"));
            var page = await run.WaitPage<AuthorizationsHistoryView>();
            // The page first lists the current month, so the sign-in added 40 days ago is not yet
            // shown.
            await run.Until(() => !page.ViewModel.IsVisibleIndicator && page.ViewModel.AuthorizationsHistory.Count > 0);
            await run.Tap(Find<Label>(page, l => l.Text == "Период..."));
            (await run.Phone.WaitForDialog(d => d.Kind == "actionsheet")).Choose("За квартал");

            // For the quarter, five sign-ins are listed, the added one among them.
            await run.Until(() => page.ViewModel.AuthorizationsHistory.SelectMany(g => g).Count() == 5);
            var items = await run.Run(() => page.ViewModel.AuthorizationsHistory.SelectMany(g => g).ToList());
            Assert.Equal("127.0.0.1", items[0].Ip);
            Assert.Equal("succes_small.png", items[0].Icon);
            // The list runs newest first, so the added sign-in is the last of the five, its source
            // built from its platform name and version.
            Assert.Equal("198.51.100.16", items[4].Ip);
            Assert.Equal("Мобильное приложение (Android 1.0)", items[4].Source);
            // Exactly one of the five sign-ins failed.
            Assert.Single(items, i => i.Icon == "error_small.png");
        }

        [Fact]
        public async Task ChatShowsHistorySendsAndReceives()
        {
            await using var run = await AppRun.SignedInAsync();
            var main = (MainView)run.Phone.TopPage.Parent;
            // Index 3 of the main page's children is the Extra tab.
            await run.Run(() => main.CurrentPage = main.Children[3]);
            var extra = await run.WaitPage<ExtraView>();

            await run.Tap(Find<FrameButton>(extra, b => b.Title == "Чат с банком" && b.IsVisible));
            var chat = await run.WaitPage<ChatView>();
            // Three messages on opening; the server marks every bank message with status 3 once
            // shown.
            await run.Until(() => chat.ViewModel.IsConnected && chat.ViewModel.Messages.Count == 3);
            Assert.Equal("Ваша карта готова к выдаче в отделении на ул. Ленина, 10.", chat.ViewModel.Messages[2].Text);
            Assert.All(run.Server.State.Chat.Where(m => m.IsBankMessage), m => Assert.Equal(3, m.Status));

            await run.Run(() => Find<Editor>(chat).Text = "Где получить карту?");
            // The image button with arrowdr.png sends the text typed into the editor.
            await run.Run(() => ((IButtonController)Find<ImageButton>(chat, b => (b.Source as FileImageSource)?.File == "arrowdr.png")).SendClicked());
            // Five messages: the three earlier ones, the one sent and the bank's answer.
            await run.Until(() => chat.ViewModel.Messages.Count == 5);
            Assert.Equal("Где получить карту?", chat.ViewModel.Messages[3].Text);
            // The sent message's status reaches Read, and the stub answers with ChatHub.Answer.
            await run.Until(() => chat.ViewModel.Messages[3].Status == MessageStatus.Read);
            Assert.True(chat.ViewModel.Messages[4].FromBank);
            Assert.Equal(Stubs.Bank.ChatHub.Answer, chat.ViewModel.Messages[4].Text);
            Assert.Contains(run.Server.State.Chat, m => m.Text == "Где получить карту?" && !m.IsBankMessage);

            // The first image button on the chat page goes back to Extra, and the chat disconnects
            // on leaving.
            await run.Run(() => ((IButtonController)Find<ImageButton>(chat)).SendClicked());
            await run.WaitPage<ExtraView>();
            Assert.False(chat.ViewModel.IsConnected);
        }

        [Fact]
        public async Task ExtraTabOpensOfficesDialerAndAbout()
        {
            await using var run = await AppRun.SignedInAsync();
            var main = (MainView)run.Phone.TopPage.Parent;
            await run.Run(() => main.CurrentPage = main.Children[3]);
            var extra = await run.WaitPage<ExtraView>();

            await run.Tap(Find<FrameButton>(extra, b => b.Title == "Банкоматы и офисы"));
            await run.Until(() => run.Phone.OpenedUrls.Contains("https://bank.example/about/branches/"));
            await run.Tap(Find<FrameButton>(extra, b => b.Title == "Связь с банком"));
            await run.Until(() => run.Phone.DialedNumbers.Contains("88000000000"));

            await run.Tap(Find<FrameButton>(extra, b => b.Title == "О приложении"));
            await run.WaitPage<AboutView>();
            var screen = run.Screen();
            // The About page shows the app version and the device model.
            Assert.Contains("1.0", screen);
            Assert.Contains("Pixel 5", screen);
        }

        /// <summary>Opens the profile from the avatar on Home (or on the Extra tab), on its settings tab if asked.</summary>
        private static async Task<InfoView> OpenProfileAsync(AppRun run, bool settings = false, bool fromExtra = false)
        {
            var home = await run.WaitPage<HomeView>();
            Page tab = home;
            if (fromExtra)
            {
                var main = (MainView)home.Parent;
                await run.Run(() => main.CurrentPage = main.Children[3]);
                tab = await run.WaitPage<ExtraView>();
            }
            // On Extra the back arrow image button is skipped, so the one tapped is the avatar.
            await run.Run(() => ((IButtonController)Find<ImageButton>(tab, b => b.Source is not FileImageSource f || f.File != "arrow_back.png")).SendClicked());
            var info = await run.WaitPage<InfoView>();
            // The login shown on the profile proves it has loaded before the tabs are used.
            await run.Until(() => info.ViewModel.PersonLogin == AppRun.Login);
            if (settings)
                await run.Tap(Find<Button>(info, b => b.Text == "Настройки"));
            return info;
        }

        /// <summary>The pictures of the rules on the page: succes_small.png for a rule met, error_small.png for one not.</summary>
        private static string[] Rules(Page page) =>
            FindAll<Image>(page).Select(i => (i.Source as FileImageSource)?.File).Where(f => f == "succes_small.png" || f == "error_small.png").ToArray();

        /// <summary>
        /// Depth-first walk of the logical children: each element is yielded before the elements
        /// inside it.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> FindAll<T>(Element root) where T : Element
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T found)
                    yield return found;
                foreach (var inner in FindAll<T>(child))
                    yield return inner;
            }
        }

        private static async Task<byte[]> Bytes(ImageSource source)
        {
            // The cast fails for any other image source, which is why callers wait for a
            // StreamImageSource first.
            using var stream = await ((StreamImageSource)source).Stream(default);
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            return memory.ToArray();
        }
    }
}
