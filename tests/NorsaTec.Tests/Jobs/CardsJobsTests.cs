/*
 * Tests card jobs on signed-in runs by tapping through the screens and checking both the screen
 * and the bank server's state. Most tests go home → card account 1005 (OpenCardContract) and then,
 * through OpenCard, to a card tile, 501 by default. The private helpers at the end look things up
 * on the UI thread: Views walks the element tree, Find takes the first match, and Button and
 * FrameButton skip views that are hidden. Jobs confirmed by SMS record SentSms.Count before the
 * first step, wait for it to grow, and then type the server's LastCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.Views;
using Xamarin.Forms;
using Xunit;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// The cards: the card account with its cards, the card screen (carousel, balance, history,
    /// alias, visibility), its info and tariff, statement, block/unblock, PIN, expenses by category
    /// and an operation's details, and issuing a virtual card.
    /// </summary>
    [Collection("Device")]
    public class CardsJobsTests
    {
        [Fact]
        public async Task CardContractShowsItsCardsAndOpensOne()
        {
            await using var run = await AppRun.SignedInAsync();

            var contract = await OpenCardContract(run);

            // Children are read on the UI thread through Run, and their order must match the
            // server's card order 501, 502.
            var tiles = await run.Run(() => contract.FindByName<StackLayoutList>("CardsList").Children.ToList());
            Assert.Equal(new[] { 501, 502 }, tiles.Select(t => ((ELCardViewModel)t.BindingContext).Data.Id));
            // Tapping the second tile has to open CardView with 502 selected, not the first card.
            await run.Tap(tiles[1]);
            var card = await run.WaitPage<CardView>();
            Assert.Equal(502, card.ViewModel.SelectedCard.Data.Id);
            Assert.Contains("Для покупок", run.Screen());
        }

        [Fact]
        public async Task CardScreenShowsBalanceAndTheSwipedCardsHistory()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run, 502);
            Assert.Contains("42\u00a0350,75 ₽", run.Screen());

            // Setting CurrentItem stands for a swipe to card 501, so the history that follows
            // belongs to 501 and not to the opened 502.
            await run.Run(() => card.FindByName<CarouselView>("Carousel").CurrentItem = card.ViewModel.Cards.First(c => c.Data.Id == 501));
            await run.Tap(await Button(run, card, "История"));

            // The check waits for the indicator to clear as well, so a half-loaded list is never
            // compared.
            await run.Until(() => card.ViewModel.Operations.Count > 0 && !card.ViewModel.IsViIndicator);
            Assert.Contains("Основная", run.Screen());
            var shown = card.ViewModel.Operations.SelectMany(g => g).Select(o => o.UniqueID).ToList();
            // The history covers the current month: AddDays(1 - Day) on the 17th goes back 16 days
            // to the 1st.
            var expected = run.Server.State.Statement.Where(e => e.CardId == 501 && e.Date >= DateTime.Today.AddDays(1 - DateTime.Today.Day)).Select(e => e.Reference);
            // Both sides are sorted, so only the set of references is compared, not how the
            // entries are grouped.
            Assert.Equal(expected.OrderBy(r => r), shown.OrderBy(r => r));
            Assert.Contains(card.ViewModel.Categories, c => c.Name == "Кафе и рестораны");
        }

        [Fact]
        public async Task CardAliasIsSavedOnServer()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            await run.Execute(card.ViewModel.AliasEditCommand);
            // Right after AliasEditCommand, the first RoundedEntry on the page is the alias field.
            await run.Type((await Find<RoundedEntry>(run, card, e => true)).EntryElement, "  Зарплатная ");
            // The save button is found by its bound Command and clicked through SendClicked, which
            // runs the command the same way a click does.
            await run.Run(() => ((IButtonController)Views(card).OfType<ImageButton>().First(b => b.Command == card.ViewModel.AliasSaveCommand)).SendClicked());

            // The spaces typed around the alias are gone on the server, so the app trims it before
            // sending.
            await run.Until(() => ServerCard(run.Server, 501).Alias == "Зарплатная");
            await run.Until(() => card.ViewModel.AliasViewMode);
            Assert.Contains("Зарплатная", run.Screen());
        }

        [Fact]
        public async Task EmptyCardAliasIsRefused()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            await run.Execute(card.ViewModel.AliasEditCommand);
            // A single space counts as empty, and the alias on the server stays as it was.
            await run.Type((await Find<RoundedEntry>(run, card, e => true)).EntryElement, " ");
            await run.Execute(card.ViewModel.AliasSaveCommand);

            await run.Alert("Псевдоним не может быть пустым.");
            Assert.Equal("Основная", ServerCard(run.Server, 501).Alias);
        }

        [Fact]
        public async Task CardIsHiddenAndShownAgain()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);
            // The first GalbelixSwitch on the card page is the card's visibility switch.
            var toggle = await Find<GalbelixSwitch>(run, card, s => true);

            await run.Tap(toggle);
            // The test waits for the server flag and for the view model together, because the tap
            // changes one and then the other.
            await run.Until(() => ServerCard(run.Server, 501).Hidden && !card.ViewModel.ELCard.IsVisible);
            Assert.False(toggle.IsToggled);

            // A second tap has to reverse both, which shows that the switch works in both
            // directions.
            await run.Tap(toggle);
            await run.Until(() => !ServerCard(run.Server, 501).Hidden && card.ViewModel.ELCard.IsVisible);
            Assert.True(toggle.IsToggled);
        }

        [Theory]
        [InlineData("Пополнить", null, "contractTo")]
        [InlineData("Оплатить", "Мобильная связь", "contract")]
        public async Task CardTopUpAndPaymentUseTheCardAccount(string button, string catalog, string field)
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            await run.Tap(await Button(run, card, button));
            // Only payment goes through PaymentsView; its catalogs load asynchronously, so the
            // test waits for them before it looks for the frame.
            if (catalog != null)
            {
                var payments = await run.WaitPage<PaymentsView>();
                await run.Until(() => payments.ViewModel.Catalogs.Count > 0);
                await run.Tap(await Find<Frame>(run, payments, f => f.BindingContext is ELCatalogViewModel c && c.Caption == catalog));
            }

            var form = await run.WaitPage<OperationView>();
            // Field values are read only after init and the loading indicator are done; earlier
            // they may still be empty.
            await run.Until(() => form.ViewModel.InitComplete && !form.ViewModel.IsVisibleIndicator);
            // Both buttons have to prefill the form with the card's account C-1005, each in the
            // field the InlineData names.
            Assert.Equal("C-1005", await run.Run(() => form.ViewModel.Properties.Single(p => p.Declaration.Name == field).GetProperty()));
        }

        [Fact]
        public async Task CardInfoShowsTheCardAndTariffOpensItsPage()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            await run.Tap(await FrameButton(run, card, "Информация"));
            await run.WaitPage<CardInfoView>();
            var screen = run.Screen();
            // Each value must appear somewhere on the info screen; their order is not checked.
            foreach (var text in new[] { "Активна", "2200700011112222", "МИР", "08/28", "1005/2022" })
                Assert.Contains(text, screen);
            // After Back, CardView is awaited again so the tariff frame is searched on the page
            // that is actually shown.
            await run.Phone.Back();

            await run.Tap(await FrameButton(run, await run.WaitPage<CardView>(), "Тариф: Классический"));
            // The tariff opens an external address rather than a page, so the test checks the
            // phone's OpenedUrls.
            await run.Until(() => run.Phone.OpenedUrls.Contains("https://bank.example/tariffs/classic"));
        }

        [Fact]
        public async Task CardStatementForQuarterIsSavedAsPdf()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            await run.Tap(await FrameButton(run, card, "Выписка"));
            var statement = await run.WaitPage<CardStatementView>();
            await run.Until(() => statement.ViewModel.ShortInfo != null && !statement.ViewModel.IsVisibleIndicator);
            await run.Tap(await Find<Label>(run, statement, l => l.Text == "Период..."));
            // The period label opens a choice dialog, and answering it with "За квартал" picks the
            // last three months.
            await run.Alert("Выбор периода", "За квартал");

            // Only dates are compared: on 15 May the range starts on 15 February, that day
            // included.
            var expected = run.Server.State.Statement.Count(e => e.CardId == 501 && e.Date.Date >= DateTime.Today.AddMonths(-3));
            // Operations are grouped, so the counts of all groups are added up before comparing.
            await run.Until(() => statement.ViewModel.Operations.Sum(g => g.Count()) == expected && !statement.ViewModel.IsVisibleIndicator);
            Assert.EndsWith($"Всего операций: {expected}", statement.ViewModel.ShortInfo);

            // The count is taken before saving, so the wait notices the newly shared file.
            var shared = Android.StandIn.Phone.Shared.Count;
            await run.Tap(await Button(run, statement, "Сохранить"));
            await run.Until(() => Android.StandIn.Phone.Shared.Count > shared);
            Assert.EndsWith("Statement.pdf", Android.StandIn.Phone.Shared.Last());
            var pdf = System.IO.File.ReadAllText(Android.StandIn.Phone.Shared.Last());
            Assert.StartsWith("%PDF", pdf);
            // The PDF is read as text: it must start with the PDF header and show the card number
            // with its middle digits masked.
            Assert.Contains("2200 70** **** 2222", pdf);
        }

        [Theory]
        [InlineData(true, "Ваша карта заблокирована", "Разблокировать карту")]
        [InlineData(false, "Ваша карта разблокирована", "Заблокировать карту")]
        public async Task CardIsBlockedOrUnblockedWithSmsCode(bool active, string message, string next)
        {
            // The card's state is set before the app loads it: true starts it Active, so the job
            // blocks it, and false starts it Blocked, so the job unblocks it.
            await using var run = await AppRun.SignedInAsync(s => ServerCard(s, 501).State = active ? Stubs.Bank.Card.Active : Stubs.Bank.Card.Blocked);
            var card = await OpenCard(run);

            var confirm = await BlockPage(run, card);
            await run.Type(await Find<Entry>(run, confirm, e => true), run.Server.LastCode);
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));

            await run.Alert(message);
            await run.WaitPage<CardView>();
            // The server's state must be the opposite of the starting one.
            Assert.Equal(active ? Stubs.Bank.Card.Blocked : Stubs.Bank.Card.Active, ServerCard(run.Server, 501).State);
            // The card screen then offers the reverse action.
            Assert.Contains(next, run.Screen());
        }

        [Theory]
        [InlineData("", "Не введен код подтверждения")]
        [InlineData("12", "Должно быть 4 цифры.")]
        [InlineData(null, "Неверный код подтверждения.")]
        public async Task WrongBlockCodeIsRefused(string code, string message)
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            var confirm = await BlockPage(run, card);
            // null stands for a wrong code of four digits: "1111" when the code sent was "0000",
            // and "0000" otherwise, so it never matches.
            await run.Type(await Find<Entry>(run, confirm, e => true), code ?? (run.Server.LastCode == "0000" ? "1111" : "0000"));
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));

            await run.Alert(message);
            // After a refusal the confirm page stays open and the card keeps its default Active
            // state.
            Assert.IsType<CardBlockUnblockConfirmView>(run.Phone.TopPage);
            Assert.Equal(Stubs.Bank.Card.Active, ServerCard(run.Server, 501).State);
        }

        [Fact]
        public async Task CardPinIsChangedWithSmsCode()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            var page = await PinPage(run, card, "4321");
            // The first RoundedEntry already holds the new PIN, so the code goes into the one that
            // is still empty.
            await run.Type((await Find<RoundedEntry>(run, page, e => e.Text == null)).EntryElement, run.Server.LastCode);
            await run.Tap(page.FindByName<Button>("ConfirmButton"));

            await run.Alert("PIN успешно изменен");
            await run.WaitPage<CardView>();
            // The PIN reaches the server only after the code is confirmed; before that it stays
            // null, as the next test shows.
            Assert.Equal("4321", ServerCard(run.Server, 501).Pin);
        }

        [Fact]
        public async Task CardPinWithoutCodeIsRefused()
        {
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);

            var page = await PinPage(run, card, "4321");
            await run.Tap(page.FindByName<Button>("ConfirmButton"));

            await run.Alert("Не введен код подтверждения");
            Assert.Null(ServerCard(run.Server, 501).Pin);
        }

        [Fact]
        public async Task CategoryOperationOpensItsReceiptRepeatAndTemplate()
        {
            // Today's payment for the phone, made in the app from the card's account, is OP-000003.
            await using var run = await AppRun.SignedInAsync();
            var card = await OpenCard(run);
            await run.Tap(await Button(run, card, "История"));
            await run.Until(() => card.ViewModel.Categories.Count > 0 && !card.ViewModel.IsViIndicator);

            // The category row is the StackLayout that has a tap gesture and a label with the
            // category's name; Tap fires those gestures.
            await run.Tap(await Find<StackLayout>(run, card, l => l.GestureRecognizers.Count > 0 && l.Children.OfType<Label>().Any(t => t.Text == "Мобильная связь")));
            var operations = await run.WaitPage<CardOperationsView>();
            Assert.Contains("Мобильная связь", run.Screen());
            // Single also checks that the operation appears exactly once in the category.
            var item = operations.ViewModel.Operations.SelectMany(g => g).Single(o => o.UniqueID == "OP-000003");
            await run.TapItem(await Find<ListView>(run, operations, l => true), item);

            var details = await run.WaitPage<ELCardStatementView>();
            // The test waits until the item is marked as an app operation and its data has loaded
            // before it uses the buttons below.
            await run.Until(() => item.IsDboOperation && item.OperationData != null);
            await run.Tap(await Find<VButton>(run, details, b => ((string)b.Text).StartsWith("Получить")));
            var receipt = await run.WaitPage<OperationReceiptView>();
            // The receipt text loads after the page opens, so the test waits until the reference
            // appears in it.
            await run.Until(() => receipt.Text?.Contains("OP-000003") == true);
            await run.Phone.Back();

            await run.Tap(await Find<VButton>(run, await run.WaitPage<ELCardStatementView>(), b => (string)b.Text == "Повторить"));
            var repeat = await run.WaitPage<OperationView>();
            await run.Until(() => repeat.ViewModel.InitComplete);
            // The repeated form keeps the operation's sum as stored, with a dot, not in the format
            // shown on screen.
            Assert.Equal("300.00", await run.Run(() => repeat.ViewModel.Properties.Single(p => p.Declaration.Name == "sum").GetProperty()));
            await run.Phone.Back();

            await run.Tap(await Find<VButton>(run, await run.WaitPage<ELCardStatementView>(), b => ((string)b.Text).StartsWith("Сохранить")));
            await run.WaitPage<TemplateView>();
            Assert.Contains("Оплата мобильной связи +79001112233", run.Screen());
        }

        [Fact]
        public async Task VirtualCardIsIssuedToTheCardAccount()
        {
            await using var run = await AppRun.SignedInAsync();
            var contract = await OpenCardContract(run);

            // The digital card is issued from the account page, and the form opens with the
            // account already set as contract.
            await run.Tap(await FrameButton(run, contract, "Выпуск цифровой карты"));
            var form = await run.WaitPage<OperationView>();
            await run.Until(() => form.ViewModel.InitComplete && !form.ViewModel.IsVisibleIndicator);
            Assert.Equal("C-1005", await run.Run(() => form.ViewModel.Properties.Single(p => p.Declaration.Name == "contract").GetProperty()));
            await run.Type(await Find<Entry>(run, form, e => e.BindingContext is OperationPropertyViewModel p && p.Declaration.Name == "embossedName"), "IVAN IVANOV");
            await run.Tap(await Find<GalbelixSwitch>(run, form, e => true));
            await run.Tap(await Button(run, form, "Выполнить"));

            var confirm = await run.WaitPage<OperationConfirmView>();
            // The SMS code sent for the operation is typed on OperationConfirmView.
            await run.Type(await Find<Entry>(run, confirm, e => true), run.Server.LastCode);
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));

            await run.WaitPage<OperationStateView>();
            // Contract 1005 on the server must now hold a virtual card with the embossed name that
            // was typed.
            Assert.Contains(run.Server.State.Contracts.Single(c => c.Id == 1005).Cards, c => c.IsVirtualCard && c.EmbossedName == "IVAN IVANOV");
        }

        /// <summary>
        /// Single throws unless the id is found exactly once across all contracts, which fails the
        /// test.
        /// </summary>
        private static Stubs.Bank.Card ServerCard(Stubs.Bank.BankServer server, int id) => server.State.Contracts.SelectMany(c => c.Cards).Single(c => c.Id == id);

        /// <summary>The card's block (or unblock) page, past its first step (the SMS code is sent).</summary>
        private static async Task<CardBlockUnblockConfirmView> BlockPage(AppRun run, CardView card)
        {
            // TextLockCard changes with the card's state, so the same helper finds the block or
            // the unblock frame.
            await run.Tap(await FrameButton(run, card, card.ViewModel.TextLockCard));
            var confirm = await run.WaitPage<CardBlockUnblockConfirmView>();
            var sent = run.Server.State.SentSms.Count;
            await run.Tap(await Button(run, confirm, "Продолжить"));
            // ConfirmButton must also be enabled, otherwise the code typed next would not be
            // accepted.
            await run.Until(() => run.Server.State.SentSms.Count > sent && confirm.FindByName<Button>("ConfirmButton").IsEnabled);
            return confirm;
        }

        /// <summary>The card's PIN page, the new PIN sent (the SMS code is sent).</summary>
        private static async Task<CardPinCodeView> PinPage(AppRun run, CardView card, string pin)
        {
            await run.Tap(await FrameButton(run, card, "Сменить PIN"));
            var page = await run.WaitPage<CardPinCodeView>();
            var sent = run.Server.State.SentSms.Count;
            // On the PIN page the first RoundedEntry is the new PIN; the code field comes after
            // it.
            await run.Type((await Find<RoundedEntry>(run, page, e => true)).EntryElement, pin);
            await run.Tap(await Button(run, page, "Продолжить"));
            await run.Until(() => run.Server.State.SentSms.Count > sent && page.FindByName<Button>("ConfirmButton").IsEnabled);
            return page;
        }


        /// <summary>Home → the card account 1005 row.</summary>
        private static async Task<CardContractView> OpenCardContract(AppRun run)
        {
            var home = await run.WaitPage<HomeView>();
            var list = await run.Run(() => home.FindByName<ListView>("ContrList"));
            ELContractViewModel row = null;
            // ItemsSource is a list of groups, each enumerated for its rows; the list fills after
            // home loads, so the test waits, and only a row with IsContract set counts.
            await run.Until(() => (row = ((IEnumerable)list.ItemsSource).Cast<IEnumerable>().SelectMany(g => g.Cast<ELContractViewModel>())
                .FirstOrDefault(r => r.Data.Id == 1005 && r.IsContract)) != null);
            await run.TapItem(list, row);
            return await run.WaitPage<CardContractView>();
        }

        /// <summary>Opens the card from its account's card tiles.</summary>
        private static async Task<CardView> OpenCard(AppRun run, int cardId = 501)
        {
            var contract = await OpenCardContract(run);
            // First throws if the account has no tile for cardId.
            var tile = await run.Run(() => contract.FindByName<StackLayoutList>("CardsList").Children.First(t => ((ELCardViewModel)t.BindingContext).Data.Id == cardId));
            await run.Tap(tile);
            return await run.WaitPage<CardView>();
        }

        /// <summary>The element's views, depth first (a list's header too).</summary>
        private static IEnumerable<Element> Views(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.Concat(root is ListView list && list.Header is View header ? new[] { header } : new Element[0]).SelectMany(Views));

        /// <summary>
        /// Unlike AppRun.Find, this throws when nothing matches; it walks Views, which also takes
        /// in a ListView's header.
        /// </summary>
        private static Task<T> Find<T>(AppRun run, Page page, Func<T, bool> match) where T : Element =>
            run.Run(() => Views(page).OfType<T>().First(match));

        /// <summary>Shown: neither the view nor any of its parents is hidden.</summary>
        private static bool Shown(Element view) => view == null || (!(view is VisualElement v) || v.IsVisible) && Shown(view.Parent);

        /// <summary>
        /// Shown skips frames that are hidden themselves or inside a hidden parent, so a hidden one
        /// with the same title is never picked.
        /// </summary>
        private static Task<FrameButton> FrameButton(AppRun run, Page page, string title) => Find<FrameButton>(run, page, b => b.Title == title && Shown(b));

        /// <summary>
        /// Buttons are matched the same way, by their exact text and only when shown.
        /// </summary>
        private static Task<Button> Button(AppRun run, Page page, string text) => Find<Button>(run, page, b => b.Text == text && Shown(b));
    }
}
