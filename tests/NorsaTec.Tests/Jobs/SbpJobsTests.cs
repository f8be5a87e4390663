/*
 * Each test starts the app against a BankServer whose state can be seeded first, signs in through
 * SettingsAsync, then walks the pages with taps, typed text and links opened on the phone. Waits
 * are polled view-model flags or page types, and confirmation codes come from the server's
 * LastCode. Every test checks both what the user sees (alerts, screen text, view-model fields) and
 * what the server stored. The helpers at the end find controls by label, pick picker items, click
 * image buttons and build a wrong code, so the tests never set view-model state directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.Views;
using Stubs.Bank;
using Xamarin.Forms;
using Xunit;
using static NorsaTec.Tests.Jobs.AppRun;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// SBP fast payments: the settings in the profile (transfers allowed, default accounts, default
    /// bank, banks allowed to pull money), a Me2Me pull request from the server, C2B payments and
    /// account bindings by link, SBPay token registration and the SBP account of a contract.
    /// </summary>
    [Collection("Device")]
    public class SbpJobsTests
    {
        /// <summary>
        /// Turning on incoming transfers needs a second press of EnterButton with the SMS code;
        /// afterwards the profile has to offer the default-bank button once it is reopened.
        /// </summary>
        [Fact]
        public async Task SbpTransfersAllowedWithSmsCode()
        {
            await using var run = await SettingsAsync();
            var info = await run.WaitPage<InfoView>();

            await run.Tap(Find<FrameButton>(info, b => b.Title == "Настройки переводов СБП"));
            var page = await run.WaitPage<SbpSetEnableView>();
            await run.Tap(Switch(page, "Входящие переводы"));
            await run.Tap(page.FindByName<Button>("EnterButton"));
            // The first EnterButton press only switches the page into its confirmation state and
            // sends a code, so the code field can be typed into only after IsConfirmation becomes
            // true.
            await run.Until(() => page.ViewModel.IsConfirmation);
            await run.Type(Find<Entry>(Find<ConfirmCode>(page)), run.Server.LastCode);
            await run.Tap(page.FindByName<Button>("EnterButton"));

            await run.Alert("Настройки СБП установлены.");
            await run.WaitPage<InfoView>();
            // The flag is checked on the server as well as on the profile view model, so a page
            // that only updates itself locally would fail here.
            Assert.True(run.Server.State.FindPerson(AppRun.Login).EnableSbpIn);
            Assert.True(info.ViewModel.IsViSbp);

            await run.Phone.Back();
            // On the home page this picks the first image button whose image is not the back
            // arrow; the test expects it to reopen the profile.
            await Click(run, Find<ImageButton>(await run.WaitPage<HomeView>(), b => b.Source is not FileImageSource f || f.File != "arrow_back.png"));
            var reopened = await run.WaitPage<InfoView>();
            // The default-bank button is checked on a fresh InfoView instance, so the test shows
            // the profile rebuilt its SBP section from the newly saved flag.
            await run.Until(() => Find<FrameButton>(reopened, b => b.Title == "Установка банка в СБП по умолчанию").IsVisible);
        }

        /// <summary>
        /// Three refusals in a row on one page: pressing EnterButton with no switch changed, then
        /// with an empty code, then with a wrong code. The person's flag must stay false at the
        /// end.
        /// </summary>
        [Fact]
        public async Task SbpSettingsRefuseUnchangedFlagsAndWrongCode()
        {
            await using var run = await SettingsAsync();
            var info = await run.WaitPage<InfoView>();

            await run.Tap(Find<FrameButton>(info, b => b.Title == "Настройки переводов СБП"));
            var page = await run.WaitPage<SbpSetEnableView>();
            await run.Tap(page.FindByName<Button>("EnterButton"));
            await run.Alert("Нет изменений.");
            await run.Tap(Switch(page, "Входящие переводы"));
            await run.Tap(page.FindByName<Button>("EnterButton"));
            await run.Until(() => page.ViewModel.IsConfirmation);
            await run.Tap(page.FindByName<Button>("EnterButton"));
            await run.Alert("Не введен код подтверждения.");
            // WrongCode keeps the length of the sent code, so the page's length check passes and
            // the refusal has to come from the server comparing codes.
            await run.Type(Find<Entry>(Find<ConfirmCode>(page)), WrongCode(run.Server.LastCode));
            await run.Tap(page.FindByName<Button>("EnterButton"));

            await run.Alert("Неверный код подтверждения.");
            Assert.False(run.Server.State.FindPerson(AppRun.Login).EnableSbpIn);
        }

        /// <summary>
        /// The picker starts on C-1001, the account already stored, so a first "Выбрать" press has
        /// to be refused as unchanged. Only after a different account is picked does the server
        /// store C-1005.
        /// </summary>
        [Fact]
        public async Task DefaultAccountForIncomingTransfersIsChosen()
        {
            await using var run = await SettingsAsync();
            var info = await run.WaitPage<InfoView>();

            await run.Tap(Find<FrameButton>(info, b => b.Title == "Выбрать счет для получения переводов по номеру телефона"));
            var page = await run.WaitPage<SetDefaultAccountView>();
            await run.Until(() => page.ViewModel.SelectedContract?.Key == "C-1001");
            await run.Tap(Find<Button>(page, b => b.Text == "Выбрать"));
            await run.Alert("Нет изменений.");
            await Choose(run, Find<RoundedPicker>(page), "Карточный счёт");
            await run.Tap(Find<Button>(page, b => b.Text == "Выбрать"));

            await run.Alert("Счет по умолчанию для зачислений установлен.");
            await run.WaitPage<InfoView>();
            Assert.Equal("C-1005", run.Server.State.FindPerson(AppRun.Login).DefaultInAccount);
        }

        [Fact]
        public async Task SbpDefaultBankIsSetWithSmsCodeOnTheSecondTry()
        {
            // The prepare delegate runs against the BankServer before sign-in, so the profile
            // already sees incoming transfers as on and shows the default-bank button without
            // going through SbpSetEnableView.
            await using var run = await SettingsAsync(s => s.State.FindPerson(AppRun.Login).EnableSbpIn = true);
            var info = await run.WaitPage<InfoView>();

            await run.Until(() => info.ViewModel.IsViSbp);
            await run.Tap(Find<FrameButton>(info, b => b.Title == "Установка банка в СБП по умолчанию"));
            var page = await run.WaitPage<SbpSetDefaultBankView>();
            await run.Tap(Find<Button>(page, b => b.Text == "Продолжить"));
            // The page first loads the accounts and sends a code, which can take longer than the
            // default wait, hence the ten-second limit.
            await run.Until(() => page.ViewModel.IsViConfirm, TimeSpan.FromSeconds(10));
            Assert.Contains("Счёт Текущий счёт выбран счётом для получения переводов СБП", run.Screen());
            var code = run.Server.LastCode;
            var entry = Find<Entry>(Find<ConfirmCode>(page));
            // Four of the six digits trip the page's own length check; this attempt is not
            // expected to change the attempt counter.
            await run.Type(entry, code.Substring(0, 4));
            await run.Tap(page.FindByName<Button>("ContinueButton"));
            await run.Alert("Должно быть 6 цифр.");
            await run.Type(entry, WrongCode(code));
            await run.Tap(page.FindByName<Button>("ContinueButton"));
            await run.Alert("Неверный код подтверждения.");
            // Only the wrong six-digit code counts as a try, so after it the counter reads attempt
            // 2 of 3 and the correct code still goes through.
            await run.Until(() => page.ViewModel.StringTryConfirmCount == "Попытка 2 из 3");
            await run.Type(entry, code);
            await run.Tap(page.FindByName<Button>("ContinueButton"));

            await run.Until(() => page.ViewModel.IsViState, TimeSpan.FromSeconds(10));
            Assert.Contains("Успешно завершено!", run.Screen());
            // RequestState 2 is simply the value the server is expected to record for the finished
            // SetSbpDefaultBank operation.
            Assert.Contains(run.Server.State.Operations, o => o.Name == "SetSbpDefaultBank" && o.RequestState == 2);
        }

        [Fact]
        public async Task BanksAllowedToPullMoneyAreChosen()
        {
            await using var run = await SettingsAsync(s => s.State.FindPerson(AppRun.Login).EnableSbpIn = true);
            var info = await run.WaitPage<InfoView>();

            await run.Until(() => info.ViewModel.IsViSbp);
            await run.Tap(Find<FrameButton>(info, b => b.Title == "Запросы на перевод из других банков"));
            var page = await run.WaitPage<PickerExtSelectPage>();
            // Tapping items in this list marks them; both banks are tapped before OK, and OK sends
            // the whole selection at once.
            await run.TapItem(page.FindByName<ListView>("List"), page.Items.First(b => b.Value == "Т-Банк"));
            await run.TapItem(page.FindByName<ListView>("List"), page.Items.First(b => b.Value == "ВТБ"));
            await run.Tap(Find<Button>(page, b => b.Text == "OK"));

            await run.WaitPage<InfoView>();
            // The ids are sorted before comparing because the order the server keeps them in is
            // not part of the check. Key 1 is the same person key the Me2Me test reads through
            // person.Id.
            Assert.Equal(new[] { "100000000004", "100000000005" }, run.Server.State.AcceptedPullBanks[1].OrderBy(b => b));
        }

        [Fact]
        public async Task Me2MePullRequestFromServerIsAcceptedWithItsBank()
        {
            // The command is captured by the prepare lambda, so the test can later ask the server
            // what the app answered to it.
            ServerCommand command = null;
            // Declining the sign-in offer leaves the app on the home tab, where the raised command
            // opens its own page. The fifteen-second wait covers the app picking the command up
            // after sign-in.
            await using var run = await SettingsAsync(s => command = s.RaiseMe2MeAcceptDraft(AppRun.Login, "100000000111", 1500m), "Не согласен");

            var draft = await run.WaitPage<SbpMe2MeAcceptDraftView>(TimeSpan.FromSeconds(15));
            await run.Until(() => draft.ViewModel.DebitAccount?.Key == "C-1001");
            Assert.Contains("Сбербанк", run.Screen());
            await run.Tap(Find<Button>(draft, b => b.Text == "Выполнить"));
            // The first "Выполнить" must be refused while outgoing transfers are off. The alert
            // text is checked again through run.Alerts at the end, so it must appear exactly once.
            await run.Alert("Необходимо предоставить согласие на исходящие переводы.");
            await run.Tap(Switch(draft, "Исходящие переводы"));
            await run.Tap(Find<Button>(draft, b => b.Text == "Выполнить"));

            var bank = await run.WaitPage<SbpMe2MeAcceptBankView>();
            // The app answers the command with the debit account key followed by "|0". The bank
            // page must then show the same account.
            await run.Until(() => run.Server.ResponseOf(command.Id) == "C-1001|0");
            await run.Until(() => bank.ViewModel.DebitAccount?.Key == "C-1001");
            Assert.Contains("из Сбербанк без подтверждения", bank.ViewModel.Text);
            // The profile was never opened, so the page reads the flags from the server, which may
            // not have the answer to the request yet.
            if (bank.ViewModel.SbpEnabling.IsSbpOutVisible)
                await run.Tap(Switch(bank, "Исходящие переводы"));
            await run.Tap(Find<Button>(bank, b => b.Text == "Да"));

            await run.WaitPage<HomeView>();
            var person = run.Server.State.FindPerson(AppRun.Login);
            // Approving the bank page stores exactly this requesting bank for the person and turns
            // on outgoing transfers, even if the switch was already on when the page opened.
            Assert.Equal(new[] { "100000000111" }, run.Server.State.AcceptedPullBanks[person.Id]);
            Assert.True(person.EnableSbpOut);
            // The debit account is expected to drop by exactly the 1500 requested.
            Assert.Equal(85000m - 1500m, run.Server.State.FindContract(person, "C-1001").Rest);
            // The first recorded alert is the sign-in offer answered in SettingsAsync; skipping it
            // leaves only the consent alert, so no other alert may have appeared during the flow.
            Assert.Equal(new[] { "Необходимо предоставить согласие на исходящие переводы." }, run.Alerts.Skip(1));
        }

        [Fact]
        public async Task Me2MePullRequestFromServerIsDeclined()
        {
            ServerCommand command = null;
            await using var run = await SettingsAsync(s => command = s.RaiseMe2MeAcceptDraft(AppRun.Login, "100000000004", 700m), "Не согласен");

            var draft = await run.WaitPage<SbpMe2MeAcceptDraftView>(TimeSpan.FromSeconds(15));
            // The image button in the draft's NavBar closes the page. The test expects that to
            // answer the command with "Cancel" and return to HomeView.
            await Click(run, Find<ImageButton>(Find<NavBar>(draft)));

            await run.Until(() => run.Server.ResponseOf(command.Id) == "Cancel" && run.Phone.TopPage is HomeView);
            // Declining stores no pull bank at all, not even an empty entry for the person.
            Assert.Empty(run.Server.State.AcceptedPullBanks);
        }

        [Fact]
        public async Task Me2MePullBankIsAcceptedFromAppLink()
        {
            await using var run = await SettingsAsync(null, "Не согласен");

            // This link goes straight to the bank page, with no draft page before it. The wait
            // below needs both the bank name in the text and a loaded debit account before the
            // switch is tapped.
            await AppLink(run, "bank100000000198://me2mepull.nspk.ru/confirmation?id=bank100000000004");
            var bank = await run.WaitPage<SbpMe2MeAcceptBankView>();
            await run.Until(() => bank.ViewModel.Text?.Contains("из Т-Банк без подтверждения") == true && bank.ViewModel.DebitAccount != null);
            await run.Tap(Switch(bank, "Исходящие переводы"));
            await run.Tap(Find<Button>(bank, b => b.Text == "Да"));

            await run.WaitPage<HomeView>();
            Assert.Equal(new[] { "100000000004" }, run.Server.State.AcceptedPullBanks[1]);
        }

        [Fact]
        public async Task C2bPaymentLinkIsPaidAfterAllowingOutgoingTransfers()
        {
            await using var run = await SettingsAsync(null, "Не согласен");

            // A payment QR link is expected to land on OperationView with SbpGetUidInfoView gone
            // from the stack. The next wait holds until the form's properties have loaded and its
            // indicator is off.
            await AppLink(run, "https://qr.nspk.ru/AD10006M8KH9BHJS9N5R4KDCA5JT0CPS");
            var form = await run.WaitPage<OperationView>();
            Assert.DoesNotContain(form.Navigation.NavigationStack, p => p is SbpGetUidInfoView);
            await run.Until(() => form.ViewModel.Properties?.Count > 0 && !form.ViewModel.IsVisibleIndicator);
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));
            // Answering "Да" opens SbpSetEnableView over the payment form. After the SMS-confirmed
            // change, the same form instance is expected back on top.
            await run.Alert("Необходимо установить разрешение на исходящие переводы", "Да");
            var settings = await run.WaitPage<SbpSetEnableView>();
            await run.Tap(Switch(settings, "Исходящие переводы"));
            await run.Tap(settings.FindByName<Button>("EnterButton"));
            await run.Until(() => settings.ViewModel.IsConfirmation);
            await run.Type(Find<Entry>(Find<ConfirmCode>(settings)), run.Server.LastCode);
            await run.Tap(settings.FindByName<Button>("EnterButton"));
            await run.Alert("Настройки СБП установлены.");
            await run.WaitPage<OperationView>();
            // The debit account and its rest are read just before paying, so the final check
            // depends only on the 350 charged and not on any starting balance.
            var account = form.ViewModel.Properties.Single(p => p.Caption == "Счёт списания").SelectedValue.Key;
            var rest = run.Server.State.Contracts.Single(c => c.ReferenceId == account).Rest;
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));
            var confirm = await run.WaitPage<OperationConfirmView>();
            // Paying needs a second SMS code; LastCode is read after the confirmation page
            // appears, so it is the code sent for this operation.
            await run.Type(Find<Entry>(confirm), run.Server.LastCode);
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));

            var state = await run.WaitPage<OperationStateView>();
            await run.Until(() => state.ViewModel.IsEnData);
            Assert.Equal("Исполнено", state.ViewModel.StateOperation);
            Assert.Equal(rest - 350m, run.Server.State.Contracts.Single(c => c.ReferenceId == account).Rest);
        }

        [Fact]
        public async Task C2bLinkOfNoPaymentIsReported()
        {
            await using var run = await SettingsAsync(null, "Не согласен");

            // For this link the server has no payment, so the app is expected to stay on
            // SbpGetUidInfoView and show the not-found alert.
            await AppLink(run, "https://qr.nspk.ru/AD10000000000000000000000000NONE");

            await run.Alert("Платёж по этому QR-коду не найден.");
            Assert.IsType<SbpGetUidInfoView>(run.Phone.TopPage);
        }

        [Fact]
        public async Task C2bSubscriptionLinkBindsAccountOnce()
        {
            // The same subscription link is opened twice. The second time the server already holds
            // a binding for this merchant, so the final page reports the existing binding instead.
            const string link = "https://sub.nspk.ru/AS1000670LSS7DN18SJQDNP4B05KLJL2";
            await using var run = await SettingsAsync(null, "Не согласен");

            await AppLink(run, link);
            var binding = await run.WaitPage<SbpC2BBindingsAccountBindingView>();
            await run.Until(() => binding.ViewModel.DebitAccount?.Key == "C-1001");
            Assert.Contains("Онлайн-кинотеатр «Кадр»", run.Screen());
            await run.Tap(Switch(binding, "Исходящие переводы"));
            await run.Tap(Find<Button>(binding, b => b.Text == "Привязать счет"));
            var final = await run.WaitPage<SbpC2BBindingsFinalView>();
            Assert.Equal("Привязка счета оформлена", final.Text);
            await run.Tap(Find<Button>(final, b => b.Text == "ОК"));

            await run.WaitPage<HomeView>();
            // OK on the final page is expected to open the merchant's return URL on the phone,
            // besides returning to HomeView.
            Assert.Contains("https://kadr.example/sbp/done", run.Phone.OpenedUrls);
            Assert.Contains(run.Server.State.C2BBindings, b => b.MerchantName == "Онлайн-кинотеатр «Кадр»" && b.Contract == "C-1001");
            await AppLink(run, link);
            final = await run.WaitPage<SbpC2BBindingsFinalView>();
            Assert.Equal("Привязка счета для ТСП 'Онлайн-кинотеатр «Кадр»' уже существует", final.Text);
        }

        [Fact]
        public async Task C2bBindingIsMovedToAnotherAccountAndDeleted()
        {
            // Outgoing transfers are switched on before start, so the detail page can save and
            // delete without asking for consent.
            await using var run = await SettingsAsync(s => s.State.FindPerson(AppRun.Login).EnableSbpOut = true);
            var info = await run.WaitPage<InfoView>();

            await run.Until(() => info.ViewModel.IsViSbp);
            await run.Tap(Find<FrameButton>(info, b => b.Title == "Привязки счета к ТСП"));
            var list = await run.WaitPage<PickerExtSelectPage>();
            await run.TapItem(list.FindByName<ListView>("List"), list.Items.Single(b => b.Value == "Такси"));
            var detail = await run.WaitPage<SbpC2BBindingsDetailView>();
            await run.Until(() => detail.ViewModel.DebitAccount?.Key == "C-1005");
            await Choose(run, Find<RoundedPicker>(detail), "Накопительный");
            await run.Tap(Find<Button>(detail, b => b.Text == "Сохранить"));
            await run.WaitPage<PickerExtSelectPage>();
            // Single() also asserts that moving the binding edits the one existing binding instead
            // of adding a second.
            Assert.Equal("C-1002", run.Server.State.C2BBindings.Single().Contract);

            // The list page object captured before is reused. The test relies on the app returning
            // to that same instance after saving.
            await run.TapItem(list.FindByName<ListView>("List"), list.Items.Single(b => b.Value == "Такси"));
            detail = await run.WaitPage<SbpC2BBindingsDetailView>();
            await run.Tap(Find<Button>(detail, b => b.Text == "Отключить привязку"));
            var final = await run.WaitPage<SbpC2BBindingsFinalView>();
            Assert.Equal("Привязка счета отключена", final.Text);
            await run.Tap(Find<Button>(final, b => b.Text == "ОК"));

            await run.WaitPage<PickerExtSelectPage>();
            // The list empties after the final page closes; the five-second wait allows for the
            // list reloading from the server.
            await run.Until(() => list.Items.Count == 0, TimeSpan.FromSeconds(5));
            Assert.Empty(run.Server.State.C2BBindings);
        }

        [Fact]
        public async Task SbpayTokenIsRegisteredFromAppLink()
        {
            // With no default debit account stored, the token page opens with nothing picked, so
            // the first "Выполнить" must be refused with a request to choose an account.
            await using var run = await SettingsAsync(s => s.State.FindPerson(AppRun.Login).DefaultOutAccount = null, "Не согласен");

            await AppLink(run, "bank100000000198://sbpay/tokenIntent/INT-42");
            var page = await run.WaitPage<SBPayTokenRegistrationView>();
            await run.Until(() => page.ViewModel.DebitAccounts.Count > 0 && !page.ViewModel.IsVisibleIndicator);
            await run.Tap(Find<Button>(page, b => b.Text == "Выполнить"));
            await run.Alert("Выберите счет списания.");
            await Choose(run, Find<RoundedPicker>(page), "Текущий счёт");
            await run.Tap(Find<Button>(page, b => b.Text == "Выполнить"));

            await run.Alert("Счёт подключен к СБПэй.");
            await run.WaitPage<HomeView>();
            // The server maps the token intent id taken from the link to the chosen account's key.
            Assert.Equal("C-1001", run.Server.State.SbpayTokens["INT-42"]);
        }

        [Fact]
        public async Task SbpAccountOfContractIsSetWithSmsCode()
        {
            await using var run = await SettingsAsync(null, "Не согласен");
            var home = await run.WaitPage<HomeView>();
            await run.Until(() => home.ViewModel.VisibleContracts.Count > 0 && !home.ViewModel.IsViIndicator);
            // Visible contracts are grouped, so they are flattened and the first real contract
            // with this alias is opened.
            await run.TapItem(Find<ListView>(home), home.ViewModel.VisibleContracts.SelectMany(g => g).First(c => c.IsContract && c.Alias == "Накопительный"));
            var deposit = await run.WaitPage<DepositContractView>();

            // Turning the switch on opens SbpSetContractView instead of saving right away.
            await run.Tap(Switch(deposit, "Получать переводы по номеру телефона на счет"));
            var page = await run.WaitPage<SbpSetContractView>();
            Assert.Contains("Накопительный", run.Screen());
            await run.Tap(Find<Button>(page, b => b.Text == "Продолжить"));
            await run.Until(() => page.ViewModel.IsViConfirm);
            // The code field is the RoundedEntry limited to 6 characters. That separates it from
            // any other entry on the page.
            var entry = Find<Entry>(Find<RoundedEntry>(page, e => e.EntryMaxLength == 6));
            await run.Type(entry, WrongCode(run.Server.LastCode));
            // The page has more than one "Продолжить" button, and only the one bound to
            // ConfirmCommand sends the code.
            await run.Tap(Find<Button>(page, b => b.Text == "Продолжить" && b.Command == page.ViewModel.ConfirmCommand));
            await run.Alert("Неверный код подтверждения.");
            await run.Until(() => page.ViewModel.StringTryConfirmCount == "Попытка 2 из 3");
            await run.Type(entry, run.Server.LastCode);
            await run.Tap(Find<Button>(page, b => b.Text == "Продолжить" && b.Command == page.ViewModel.ConfirmCommand));
            await run.Until(() => page.ViewModel.IsViState);
            await run.Tap(Find<Button>(page, b => b.Text == "Закрыть"));

            await run.WaitPage<DepositContractView>();
            // The deposit page is expected to refresh its own flag after the SBP page closes. The
            // server must store this account as the incoming default and turn incoming transfers
            // on with it.
            await run.Until(() => deposit.ViewModel.IsDefaultAccount);
            var person = run.Server.State.FindPerson(AppRun.Login);
            Assert.Equal("C-1002", person.DefaultInAccount);
            Assert.True(person.EnableSbpIn);
        }

        /// <summary>
        /// Signs in as ivanov and accepts the offer to set up the sign-in options, which opens the
        /// profile on its settings.
        /// </summary>
        private static async Task<AppRun> SettingsAsync(Action<BankServer> prepare = null, string offer = "Согласен")
        {
            // prepare receives the BankServer, so a test can seed state or raise commands before
            // the app signs in. A null prepare leaves the default state.
            var run = await AppRun.StartAsync(prepare);
            var login = await run.WaitPage<LoginView>();
            await run.Type(login.FindByName<Entry>("eLogin"), AppRun.Login);
            await run.Type(login.FindByName<Entry>("ePassw"), AppRun.Password);
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            // A server command may open its page over the home tab before the offer is answered.
            await run.Alert("предлагаем установить логин", offer);
            // Only the accepting answer is expected to open the profile. Any other answer returns
            // while the app is still on the home tab, which the link and command tests rely on.
            if (offer == "Согласен")
                await run.WaitPage<InfoView>();
            return run;
        }

        /// <summary>A link opened on the phone: Android brings MainActivity with it, and the app gets it.</summary>
        private static Task AppLink(AppRun run, string link) => run.Phone.Open(link);

        /// <summary>
        /// ImageButton is clicked through IButtonController.SendClicked, wrapped in run.Run, which
        /// raises the same Clicked path as a user tap. The back-arrow and nav-bar buttons above use
        /// this instead of run.Tap.
        /// </summary>
        private static Task Click(AppRun run, ImageButton button) => run.Run(() => ((IButtonController)button).SendClicked());

        /// <summary>A code that differs from the one sent</summary>
        private static string WrongCode(string code) => new string(code.Select(c => c == '1' ? '2' : '1').ToArray());

        /// <summary>Picks the item whose text contains the value, as the user does in the picker's list.</summary>
        private static Task Choose(AppRun run, RoundedPicker picker, string value) => run.Run(() =>
            picker.PickerElement.SelectedItem = picker.PickerElement.ItemsSource.Cast<ObvaTo.NorsaTec.ViewModels.ELKeyValueViewModel>().First(i => i.Value.Contains(value)));

        /// <summary>The switch in the frame of the label with this text</summary>
        private static GalbelixSwitch Switch(Page page, string label) => Find<GalbelixSwitch>(Find<Label>(page, l => l.Text == label).Parent.Parent);
    }
}
