/*
 * End-to-end jobs of a signed-in user on the home and contract screens. Each test starts an AppRun
 * against the bank stub, sometimes changing the stub's state first. It finds views in the page
 * tree, taps them on the app's looper and waits until the view model or the stub's state shows the
 * result. The private helpers wrap the repeated steps: wait for home's three groups, open a
 * contract by alias, wait for the operation form, execute it with the SMS code, and read info rows
 * or sums as plain text. Assertions read both the screens and Server.State, so each job is checked
 * on screen and in the bank stub.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.Views;
using Stubs.Bank;
using Xamarin.Forms;
using Xunit;
using static NorsaTec.Tests.Jobs.AppRun;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// Home, accounts, deposits, credits and statements: the jobs a signed-in user does from the home
    /// screen and the contract screens.
    /// </summary>
    [Collection("Device")]
    public class AccountsJobsTests
    {
        [Fact]
        public async Task HomeShowsAccountsTemplatesProductsAndNotices()
        {
            // The run is disposed at the end of the test even when an assertion fails.
            await using var run = await AppRun.SignedInAsync();
            var home = await Home(run);

            // Home waits only for the contract groups, so products need a wait of their own.
            await run.Until(() => home.ViewModel.Products.Count > 0);
            Assert.Equal(new[] { "Счета и карты", "Кредиты", "Вклады" }, home.ViewModel.VisibleContracts.Select(g => g.Name));
            Assert.Equal(new[] { "Карточный счёт", "Текущий счёт" }, home.ViewModel.VisibleContracts[0].Select(c => c.Alias));
            Assert.Equal(new[] { "Пополнить накопительный", "Телефон мамы" }, home.ViewModel.Templates.Select(t => t.Name));
            Assert.Equal(2, home.ViewModel.NotifyCount);
            Assert.Equal("chat_new.png", home.ViewModel.ChatImage);
            Assert.Contains("[Все]", run.Screen());

            // Tapping a favourite template is expected to open the operation form prefilled from
            // it, with the target contract's reference and a sum with two decimals.
            await run.Tap(Find<VButton>(home, b => (string)b.Text == "Пополнить накопительный"));
            var form = await Form(run);
            Assert.Equal("C-1002", Value(form, "contractTo"));
            Assert.Equal("5000.00", Value(form, "sum"));
        }

        [Fact]
        public async Task HomeRefusesStaleFavouriteTemplate()
        {
            // Template 7002 is marked inactive in the stub before sign-in, so home still lists it,
            // but the tap must be refused with an alert and no navigation.
            await using var run = await AppRun.SignedInAsync(s => s.State.Templates.Single(t => t.Id == 7002).IsActive = false);
            var home = await Home(run);

            await run.Tap(Find<VButton>(home, b => (string)b.Text == "Телефон мамы"));

            await run.Alert("Шаблон платежа устарел!");
            Assert.IsType<HomeView>(run.Phone.TopPage);
        }

        [Fact]
        public async Task HomeExpandsAccountCardsAndPullFetchesFreshData()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await Home(run);
            var list = Find<ListView>(home);
            // Card rows show their own alias, so an expanded account shows its cards between the
            // account rows.
            string[] Rows() => home.ViewModel.VisibleContracts[0].Select(c => c.IsCard ? c.CardAlias : c.Alias).ToArray();

            // The arrow comes from a row built from the list's template and bound to the first
            // item; its tap reaches the same view model item, which toggles that account's cards.
            var arrow = await run.Run(() => Find<Button>(Row(list, home.ViewModel.VisibleContracts[0][0])));
            await run.Tap(arrow);
            Assert.Equal(new[] { "Карточный счёт", "Для покупок", "Основная", "Текущий счёт" }, Rows());
            await run.Tap(arrow);
            Assert.Equal(new[] { "Карточный счёт", "Текущий счёт" }, Rows());

            // The stub's rest is changed behind the app's back, so only a real fetch by the
            // refresh command can bring 90000 into the first group.
            Contract(run, 1001).Rest = 90000m;
            await run.Execute(list.RefreshCommand);
            await run.Until(() => home.ViewModel.VisibleContracts.Count > 0 && home.ViewModel.VisibleContracts[0].Single(c => c.Data.Id == 1001).SumActual == 90000m);
        }

        [Fact]
        public async Task HiddenAccountLeavesHomeAndComesBackWithShowClosed()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await Home(run);

            var current = await Open<CurrentContractView>(run, home, "Текущий счёт");
            // Turning the switch next to the label off is expected to hide the account both in the
            // view model and in the stub's state.
            await run.Tap(Near<GalbelixSwitch>(current, "Отображать"));
            await run.Until(() => current.ViewModel.ElData.Data.Hidden);
            Assert.True(Contract(run, 1001).Hidden);
            await run.Phone.Back();
            await run.WaitPage<HomeView>();
            Assert.DoesNotContain(home.ViewModel.VisibleContracts[0], c => c.Data.Id == 1001);

            // The click goes through IButtonController to open InfoView, where the switch for
            // closed and hidden accounts lives.
            await run.Run(() => ((IButtonController)Find<ImageButton>(home)).SendClicked());
            var info = await run.WaitPage<InfoView>();
            await run.Tap(Near<GalbelixSwitch>(info, "Показывать закрытые и скрытые счета и карты"));
            await run.Until(() => home.ViewModel.VisibleContracts.Count > 0 && home.ViewModel.VisibleContracts[0].Any(c => c.Data.Id == 1001));
            await run.Phone.Back();
            await run.WaitPage<HomeView>();

            current = await Open<CurrentContractView>(run, home, "Текущий счёт");
            // The account is still hidden in the stub, so the screen's IsVisible is false, and
            // switching again makes it shown.
            Assert.False(current.ViewModel.IsVisible);
            await run.Tap(Near<GalbelixSwitch>(current, "Отображать"));
            await run.Until(() => !Contract(run, 1001).Hidden);
        }

        [Fact]
        public async Task RenameAccountSavesAliasAndCancelKeepsIt()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await Home(run);
            var current = await Open<CurrentContractView>(run, home, "Текущий счёт");

            // Alias taps the edit icon, types the new alias and ends with the button bound to the
            // given command.
            await Alias(run, current, "Зарплатный", current.ViewModel.AliasSaveCommand);
            await run.Until(() => current.ViewModel.Alias == "Зарплатный" && current.ViewModel.AliasViewMode);
            Assert.Equal("Зарплатный", Contract(run, 1001).Alias);
            Assert.Contains(home.ViewModel.VisibleContracts[0], c => c.Alias == "Зарплатный");

            await Alias(run, current, "Другой", current.ViewModel.AliasCancelCommand);
            // Cancel drops the typed alias: TempAlias returns to the saved one and the stub keeps
            // it.
            Assert.Equal("Зарплатный", current.ViewModel.TempAlias);
            Assert.True(current.ViewModel.AliasViewMode);
            Assert.Equal("Зарплатный", Contract(run, 1001).Alias);
        }

        /// <summary>
        /// Blanks, and an alias equal to the current one once trimmed ("Текущий счёт " with its
        /// trailing space), are each refused with their own alert, and the stub's alias stays
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData("  ", "Псевдоним не может быть пустым.")]
        [InlineData("Текущий счёт ", "Псевдоним не был изменён.")]
        public async Task RenameAccountRefusesEmptyOrSameAlias(string alias, string message)
        {
            await using var run = await AppRun.SignedInAsync();
            var current = await Open<CurrentContractView>(run, await Home(run), "Текущий счёт");

            await Alias(run, current, alias, current.ViewModel.AliasSaveCommand);

            await run.Alert(message);
            Assert.Equal("Текущий счёт", Contract(run, 1001).Alias);
        }

        [Fact]
        public async Task CurrentAccountScreenAndItsInfo()
        {
            await using var run = await AppRun.SignedInAsync();
            var current = await Open<CurrentContractView>(run, await Home(run), "Текущий счёт");

            var screen = run.Screen();
            Assert.Contains("[Пополнить]", screen);
            Assert.Contains("[Оплатить]", screen);
            await run.Tap(Find<Button>(current, b => b.Text == "История"));
            // History loads operations and categories on demand, so both are awaited before the
            // first operation is tapped.
            await run.Until(() => current.ViewModel.Operations.Count > 0 && current.ViewModel.Categories.Count > 0);
            var operation = current.ViewModel.Operations[0].First();
            await run.TapItem(Find<ListView>(current), operation);
            // The statement page is expected to be bound to the tapped operation's view model,
            // which the test checks through its description.
            Assert.Equal(operation.Description, (await run.WaitPage<ELAccountStatementView>()).BindingContext is ELAccountStatementOperationViewModel o ? o.Description : null);
            await run.Phone.Back();
            await run.Tap(Find<Button>(await run.WaitPage<CurrentContractView>(), b => b.Text == "Информация"));
            await run.Tap(Find<FrameButton>(current, b => b.Title == "Информация"));
            await run.WaitPage<CurrentContractInfoView>();
            // Infos collects the visible title and text pairs of the top page with no-break spaces
            // made plain, so sums are written here with ordinary spaces.
            Assert.Contains(("Основной счёт", "40817810000000001001"), Infos(run));
            Assert.Contains(("Номер договора", "1001/2021"), Infos(run));
            Assert.Contains(("Состояние", "Открыт"), Infos(run));
            // 85 000,00 ₽ is the account's 85000 rest in Russian format; the top-up and payment
            // tests below start from the same 85000.
            Assert.Contains(("Доступно", "85 000,00 ₽"), Infos(run));
        }

        [Fact]
        public async Task DepositScreenItsInfoAndRequisites()
        {
            await using var run = await AppRun.SignedInAsync();
            var deposit = await Open<DepositContractView>(run, await Home(run), "Накопительный");

            await run.Tap(Find<FrameButton>(deposit, b => b.Title == "Информация"));
            await run.WaitPage<DepositContractInfoView>();
            Assert.Contains(("Процентная ставка", "12,00 %"), Infos(run));
            Assert.Contains(("Остаток", "150 000,00 ₽"), Infos(run));
            await run.Phone.Back();

            await run.Tap(Find<FrameButton>(await run.WaitPage<DepositContractView>(), b => b.Title == "Реквизиты"));
            var detail = await run.WaitPage<AccountDetailView>();
            // The requisites arrive from the server after the page opens, so the account number is
            // awaited before the rows are read.
            await run.Until(() => detail.ViewModel.Rs == "42301810000000001002");
            Assert.Contains(("БИК", "044525999"), Infos(run));
        }

        [Fact]
        public async Task TimeDepositScreenItsInfoAndYieldForecast()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await Home(run);
            // HomeSum reads the sum label that is actually shown in the row, because the row's
            // template holds sum labels that may be hidden.
            Assert.Equal("300 000,00 ₽", await HomeSum(run, home, "Вклад «Доходный»"));
            var time = await Open<TimeContractView>(run, home, "Вклад «Доходный»");

            await run.Tap(Find<FrameButton>(time, b => b.Title == "Информация"));
            await run.WaitPage<TimeContractInfoView>();
            Assert.Contains(("Неснижаемый остаток", "10 000,00 ₽"), Infos(run));
            Assert.Contains(("Дата запланированного окончания", "01.03.2029"), Infos(run));
            await run.Phone.Back();

            await run.Tap(Find<FrameButton>(await run.WaitPage<TimeContractView>(), b => b.Title == "Прогноз доходности"));
            var forecast = await run.WaitPage<ContractForecastView>();
            await run.Until(() => forecast.ViewModel.ForecastStatement.Count > 0);
            // Every forecast line is expected to carry positive interest.
            Assert.All(forecast.ViewModel.ForecastStatement, f => Assert.True(f.DigitPercentsSum > 0));
        }

        [Fact]
        public async Task CreditScreenInfoScheduleAndItsEntry()
        {
            await using var run = await AppRun.SignedInAsync();
            var credit = await Open<CreditContractView>(run, await Home(run), "Кредит");

            await run.Tap(Find<FrameButton>(credit, b => b.Title == "Информация"));
            await run.WaitPage<CreditContractInfoView>();
            Assert.Contains(("Ставка по кредиту", "14,90 %"), Infos(run));
            Assert.Contains(("Связанный счёт для погашения", "40817810000000001001"), Infos(run));
            // The expected debt comes from the stub's own schedule, as the main rest after the
            // last paid entry; it is then formatted for ru-RU and made plain to match the row.
            var debt = CreditSchedule.Of(Contract(run, 1004)).Last(r => r.Paid).MainRest;
            Assert.Contains(("Остаток кредита", Plain(debt.ToString("#,0.00", new System.Globalization.CultureInfo("ru-RU"))) + " ₽"), Infos(run));
            Assert.Contains(("Остаток на связанном счете для погашения", "85 000,00 ₽"), Infos(run));
            await run.Phone.Back();

            await run.Tap(Find<FrameButton>(await run.WaitPage<CreditContractView>(), b => b.Title == "График платежей"));
            var schedule = await run.WaitPage<CreditScheduleView>();
            await run.Until(() => schedule.ViewModel.ScheduleStatement.Count > 0);
            var first = schedule.ViewModel.ScheduleStatement[0];
            await run.TapItem(Find<ListView>(schedule), first);
            var entry = await run.WaitPage<CreditScheduleDetailView>();
            // The detail page is expected to take the tapped schedule entry itself as its view
            // model.
            Assert.Same(first, entry.ViewModel);
            Assert.Contains(first.Date.ToString("dd.MM.yyyy"), run.Screen());
            // As the expected string shows, run.Screen puts a value indented on the line under its
            // title.
            Assert.Contains("Статус платежа\n  Погашен", run.Screen());
        }

        [Fact]
        public async Task StatementForChosenPeriodIsSavedAsPdf()
        {
            await using var run = await AppRun.SignedInAsync();
            var statement = await Statement(run);
            // The default period's operation count is kept so the test can check that a quarter
            // brings more.
            var month = statement.ViewModel.Operations.Sum(g => g.Count());

            await run.Tap(Find<Label>(statement, l => l.Text == "Период..."));
            (await run.Phone.WaitForDialog(d => d.Kind == "actionsheet")).Choose("За квартал");
            await run.Until(() => statement.ViewModel.Operations.Sum(g => g.Count()) > month);
            // The quarter is expected to start three months before today.
            Assert.Equal(DateTime.Today.AddMonths(-3), statement.ViewModel.DateBegin.Date);

            // Phone.Shared keeps growing through the whole run, so the test notes its size and
            // waits for a new entry rather than checking that it is non-empty.
            var shared = Phone.Shared.Count;
            await run.Execute(statement.ViewModel.SaveCommand);
            await run.Until(() => Phone.Shared.Count > shared);
            var file = Phone.Shared.Last();
            Assert.Equal("Statement.pdf", Path.GetFileName(file));
            Assert.StartsWith("%PDF", File.ReadAllText(file));
            var operation = statement.ViewModel.Operations.SelectMany(g => g).First();
            // Each PDF text line sits in parentheses; the sum is right-aligned to 12 characters
            // with two decimals, so 10000 becomes "    10000.00" after two spaces following the
            // date.
            Assert.Contains($"({operation.RegDate:dd.MM.yyyy}  {operation.SumSum,12:0.00}  ", File.ReadAllText(file));
        }

        [Fact]
        public async Task RequisitesFromHomeRowMenuAreShared()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await Home(run);
            var row = home.ViewModel.VisibleContracts[0].Single(c => c.Data.Id == 1001);

            // The row's "Реквизиты" context action is reached through a cell built from the list's
            // template and activated as a menu item, as a long press would do.
            await run.Run(() => ((IMenuItemController)((ViewCell)Row(Find<ListView>(home), row).Parent).ContextActions.Single(m => m.Text == "Реквизиты")).Activate());
            var detail = await run.WaitPage<AccountDetailView>();
            await run.Until(() => detail.ViewModel.Rs == "40817810000000001001");
            var shared = Phone.Shared.Count;
            // The detail page's button is expected to share the requisites as text, which the
            // phone records in Shared.
            await run.Tap(Find<Button>(detail));
            await run.Until(() => Phone.Shared.Count > shared);
            Assert.Contains("Счёт: 40817810000000001001", Phone.Shared.Last());
            Assert.Contains("БИК: 044525999", Phone.Shared.Last());
        }

        [Fact]
        public async Task StatementOperationShowsDetailsReceiptRepeatAndTemplate()
        {
            await using var run = await AppRun.SignedInAsync();
            var statement = await Statement(run);
            // The operation is picked by its reference, so the test does not depend on sort order.
            var item = statement.ViewModel.Operations.SelectMany(g => g).Single(o => o.Reference == "OP-000001");

            await run.TapItem(Find<ListView>(statement), item);
            await run.WaitPage<ELAccountStatementView>();
            // The menu and receipt flags come after the page opens, so the test waits for them
            // before looking for the buttons.
            await run.Until(() => item.IsEnMenu && item.IsViReceipt);
            // Buttons are matched by their exact text, including the line break, and by visibility
            // on the current top page.
            VButton Menu(string text) => Find<VButton>(run.Phone.TopPage, b => (string)b.Text == text && b.IsVisible);

            await run.Tap(Menu("Получить \nчек"));
            var receipt = await run.WaitPage<OperationReceiptView>();
            await run.Until(() => !string.IsNullOrEmpty(receipt.Text));
            await run.Phone.Back();
            await run.WaitPage<ELAccountStatementView>();
            await run.Tap(Menu("Повторить"));
            var repeat = await run.WaitPage<OperationView>();
            await run.Until(() => repeat.ViewModel.InitComplete && !repeat.ViewModel.IsVisibleIndicator);
            // Repeating is expected to reopen the operation form with the original sum of
            // 10000.00.
            Assert.Contains(repeat.ViewModel.Properties, p => p.Declaration.Name == "sum" && p.GetProperty() == "10000.00");
            await run.Phone.Back();
            await run.WaitPage<ELAccountStatementView>();
            await run.Tap(Menu("Сохранить \nшаблон"));
            await run.WaitPage<TemplateView>();
        }

        [Fact]
        public async Task TopUpFromAccountScreenOpensTransferToItAndExecutes()
        {
            await using var run = await AppRun.SignedInAsync();
            var current = await Open<CurrentContractView>(run, await Home(run), "Текущий счёт");

            await run.Tap(Find<Button>(current, b => b.Text == "Пополнить"));
            var form = await Form(run);
            Assert.Equal("C-1001", Value(form, "contractTo"));
            await Fill(run, form, "contract", "C-1005");
            await Fill(run, form, "sum", "1000");
            await Execute(run, form);

            // Moving 1000 from C-1005 gives 85000 + 1000 = 86000 on the current account; the
            // source account is expected to end at 41350.75.
            Assert.Equal(86000m, Contract(run, 1001).Rest);
            Assert.Equal(41350.75m, Contract(run, 1005).Rest);
        }

        [Fact]
        public async Task PayFromAccountScreenOpensPaymentsWithTheAccount()
        {
            await using var run = await AppRun.SignedInAsync();
            var current = await Open<CurrentContractView>(run, await Home(run), "Текущий счёт");

            await run.Tap(Find<Button>(current, b => b.Text == "Оплатить"));
            var payments = await run.WaitPage<PaymentsView>();
            await run.Until(() => payments.ViewModel.Catalogs.Count > 0);
            // The catalog tile is matched through its view model's caption, because a Frame has no
            // text of its own.
            await run.Tap(Find<Frame>(payments, f => f.BindingContext is ELCatalogViewModel c && c.Caption == "Мобильная связь"));
            var form = await Form(run);
            Assert.Equal("C-1001", Value(form, "contract"));
            await Fill(run, form, "operator", "mts");
            await Fill(run, form, "phone", "9001112233");
            await Fill(run, form, "sum", "300");
            await Execute(run, form);

            // 85000 - 300 = 84700, so the payment is charged to the account preselected on the
            // form.
            Assert.Equal(84700m, Contract(run, 1001).Rest);
        }

        [Fact]
        public async Task CloseDepositFromItsScreenMovesRestAndClosesIt()
        {
            await using var run = await AppRun.SignedInAsync();
            var deposit = await Open<DepositContractView>(run, await Home(run), "Накопительный");

            await run.Tap(Find<FrameButton>(deposit, b => b.Title == "Закрыть договор"));
            var form = await Form(run);
            Assert.Equal("C-1002", Value(form, "contract"));
            await Fill(run, form, "contractTo", "C-1001");
            await Execute(run, form);

            Assert.NotNull(Contract(run, 1002).DateClose);
            // The deposit's 150 000 rest moves to the current account: 85000 + 150000 = 235000.
            Assert.Equal(235000m, Contract(run, 1001).Rest);
        }

        [Fact]
        public async Task TopUpFromCreditScreenOpensTransferToLinkedAccountForPayment()
        {
            await using var run = await AppRun.SignedInAsync();
            var credit = await Open<CreditContractView>(run, await Home(run), "Кредит");

            await run.Tap(Find<Button>(credit, b => b.Text == "Пополнить"));
            var form = await Form(run);
            Assert.Equal("C-1001", Value(form, "contractTo"));
            // The form's sum is expected to be the credit's SumPaySum; it is parsed with the
            // invariant culture because the form holds a dot decimal, as in "5000.00".
            Assert.Equal(credit.ViewModel.ElData.SumPaySum, decimal.Parse(Value(form, "sum"), System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public async Task TopUpFromCreditScreenWithoutLinkedAccountSaysSo()
        {
            // The credit is pointed at an account number that the user's listed contracts are not
            // expected to have, so the top-up finds no linked account.
            await using var run = await AppRun.SignedInAsync(s => s.State.Contracts.Single(c => c.Id == 1004).LinkedDepositAccountNum = "40817810000000009999");
            var credit = await Open<CreditContractView>(run, await Home(run), "Кредит");

            await run.Tap(Find<Button>(credit, b => b.Text == "Пополнить"));

            await run.Alert("Не найден текущий счёт для пополнения!");
            Assert.IsType<CreditContractView>(run.Phone.TopPage);
        }

        /// <summary>The operation form once it is filled in.</summary>
        private static async Task<OperationView> Form(AppRun run)
        {
            // The form is used only after init has finished and the loading indicator is hidden,
            // since its values may still be filling in until then.
            var form = await run.WaitPage<OperationView>();
            await run.Until(() => form.ViewModel.InitComplete && !form.ViewModel.IsVisibleIndicator);
            return form;
        }


        /// <summary>Executes the form, confirms it with the SMS code and waits for the executed state.</summary>
        private static async Task Execute(AppRun run, OperationView form)
        {
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));
            var confirm = await run.WaitPage<OperationConfirmView>();
            // The stub keeps the last SMS code it sent, and the test types that code as the user
            // would.
            await run.Type(Find<Entry>(confirm), run.Server.LastCode);
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));
            var state = await run.WaitPage<OperationStateView>();
            // IsEnData marks that the state page has loaded the operation's result, so
            // StateOperation can be read.
            await run.Until(() => state.ViewModel.IsEnData);
            Assert.Equal("Исполнено", state.ViewModel.StateOperation);
        }

        /// <summary>Opens the current account's statement from its screen and waits for its operations.</summary>
        private static async Task<AccountStatementView> Statement(AppRun run)
        {
            var current = await Open<CurrentContractView>(run, await Home(run), "Текущий счёт");
            await run.Tap(Find<FrameButton>(current, b => b.Title == "Выписка"));
            var statement = await run.WaitPage<AccountStatementView>();
            await run.Until(() => statement.ViewModel.Operations.Count > 0 && !statement.ViewModel.IsVisibleIndicator);
            return statement;
        }

        /// <summary>The titles and texts of the info rows on the screen.</summary>
        private static (string, string)[] Infos(AppRun run) => run.Run(() =>
        {
            // This runs on the app's looper and blocks on Result. The walk skips an invisible
            // element together with all its children, so hidden info rows are not read.
            var rows = new System.Collections.Generic.List<(string, string)>();
            void Walk(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                    return;
                if (e is InfoWithTitle info)
                    rows.Add((info.Title, Plain(info.Text)));
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Walk(child);
            }
            Walk(run.Phone.TopPage);
            return rows.ToArray();
        }).Result;

        /// <summary>The text with the no-break spaces of sums as plain spaces.</summary>
        private static string Plain(string text) => text?.Replace('\u00A0', ' ').Replace('\u202F', ' ');

        /// <summary>The sum that the account's row on the home tab shows (its shown sum label).</summary>
        private static Task<string> HomeSum(AppRun run, HomeView home, string alias) => run.Run(() =>
        {
            // An element counts as shown when it and every ancestor up to the root is either
            // visible or not a VisualElement.
            bool Shown(Element e) => e == null || (!(e is VisualElement v) || v.IsVisible) && Shown(e.Parent);
            // The row is rebuilt from the template for the first contract row with that alias;
            // card rows are skipped by IsContract.
            var row = Row(Find<ListView>(home), home.ViewModel.VisibleContracts.SelectMany(g => g).First(c => c.IsContract && c.Alias == alias));
            return Plain(Find<SumLabel>(row, Shown).Label.FormattedText.ToString());
        });

        /// <summary>The home tab once its accounts are loaded.</summary>
        private static async Task<HomeView> Home(AppRun run)
        {
            var home = await run.WaitPage<HomeView>();
            // Three groups mean that accounts, credits and deposits have all loaded.
            await run.Until(() => home.ViewModel.VisibleContracts.Count == 3 && !home.ViewModel.IsViIndicator);
            return home;
        }

        /// <summary>Taps the account's row on the home tab and waits for its screen.</summary>
        private static async Task<T> Open<T>(AppRun run, HomeView home, string alias) where T : Page
        {
            // The first match wins, so the tests rely on aliases being unique among contract rows.
            var row = home.ViewModel.VisibleContracts.SelectMany(g => g).First(c => c.IsContract && c.Alias == alias);
            await run.TapItem(Find<ListView>(home), row);
            return await run.WaitPage<T>();
        }

        /// <summary>Edits the alias on a contract screen and ends with the save or cancel button.</summary>
        private static async Task Alias(AppRun run, Page page, string alias, System.Windows.Input.ICommand end)
        {
            // The edit icon is found by its image file, and the closing button by the command it
            // is bound to.
            await run.Run(() => ((IButtonController)Find<ImageButton>(page, b => b.Source is FileImageSource f && f.File == "edit.png")).SendClicked());
            await run.Type(Find<Entry>(Find<RoundedEntry>(page)), alias);
            await run.Run(() => ((IButtonController)Find<ImageButton>(page, b => b.Command == end)).SendClicked());
        }

        /// <summary>
        /// This reads the stub's live state, so assertions see what the bank holds rather than what
        /// the app shows.
        /// </summary>
        private static Contract Contract(AppRun run, int id) => run.Server.State.Contracts.Single(c => c.Id == id);

        /// <summary>The row's view as the list shows it for the item.</summary>
        private static View Row(ListView list, object item)
        {
            // A fresh cell is built from the list's template and bound to the item. It has the
            // same bindings as the shown row but is not the shown row. Its Parent is set so that
            // lookups up the tree reach the list.
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.Parent = list;
            cell.BindingContext = item;
            return cell.View;
        }

        /// <summary>The T in the same layout as the label with this text.</summary>
        private static T Near<T>(Element root, string text) where T : Element
        {
            // The search starts at the label and climbs one parent at a time, searching each for a
            // T. The first ancestor that holds one gives the result, and the result is null once
            // the search passes the root.
            Element layout = Find<Label>(root, l => l.Text == text);
            T found = null;
            while (found == null && layout != null)
            {
                layout = layout.Parent;
                found = Find<T>(layout);
            }
            return found;
        }
    }
}
