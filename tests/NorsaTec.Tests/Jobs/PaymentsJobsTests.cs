/*
 * End-to-end tests of payments, transfers, history, receipts and templates, each driving the app
 * through an AppRun: sign in, move between pages with taps, typing and direct property changes,
 * wait with run.Until, then assert on view models, on the screen text and on the stub server's
 * state in run.Server.State. The private helpers chain together: Tab switches the main page's tab,
 * Operation opens a catalog item and hands over to Form, and Confirm finishes the SMS step that
 * every executed operation passes through. Form and Confirm both wait for loading to end before
 * returning, because the tests read field values and result data straight after them. The Device
 * collection keeps xUnit from running these tests in parallel with each other.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.Views;
using Xamarin.Forms;
using Xunit;
using static NorsaTec.Tests.Jobs.AppRun;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// Payments and transfers: the Payments tab, the catalog, the operation form with its SMS code and
    /// result, the history, receipts and templates, each run from the start as the user does it.
    /// </summary>
    [Collection("Device")]
    public class PaymentsJobsTests
    {
        /// <summary>
        /// Index 1 of the main page's children is the Payments tab, the same index Operation and
        /// Templates use.
        /// </summary>
        [Fact]
        public async Task PaymentsTabShowsCatalogsTemplatesAndNoticesBadge()
        {
            await using var run = await AppRun.SignedInAsync();

            var payments = await Tab<PaymentsView>(run, 1);

            // The screen is read only after both the catalog and the templates report visible, so
            // every text checked is already on it.
            await run.Until(() => payments.ViewModel.IsPaymentsCatalogVisible && payments.ViewModel.IsAnyTemplates);
            var screen = run.Screen();
            foreach (var text in new[] { "Между своими счетами", "Клиенту банка по телефону", "Мобильная связь", "Открыть вклад", "[Оплата по QR-коду]" })
                Assert.Contains(text, screen);
            // The order of the names is asserted, not just their presence.
            Assert.Equal(new[] { "Пополнить накопительный", "Телефон мамы" }, payments.ViewModel.Templates.Select(t => t.Name));
            // Two notices, the same count the Home badge starts from in the notices test.
            Assert.Equal(2, payments.ViewModel.NotifyCount);
        }

        [Fact]
        public async Task QrButtonScansReceiptFromGalleryAndPaysItForAPeriod()
        {
            await using var run = await AppRun.SignedInAsync();
            // Phone is reached without run, so the permission set outlives this run; each test
            // that depends on the camera sets or removes the permission itself.
            Phone.GrantedPermissions.Add(Android.Manifest.Permission.Camera);
            var payments = await Tab<PaymentsView>(run, 1);
            await run.Until(() => payments.ViewModel.IsViCanQrScan);

            await run.Tap(Find<Button>(payments, b => b.Text == "Оплата по QR-коду"));
            // The scanner is an Android activity, not a Forms page, so the wait checks the top
            // activity's type name instead of using WaitPage.
            await run.Until(() => run.Phone.TopActivity?.GetType().Name == "BarActivity");
            // Choosing from the gallery instead of the camera lets the picker dialog supply the
            // receipt image, whose contents fill the form below.
            await run.Phone.Click(ObvaTo.FsBasicPersonalBank.Droid.Resource.Id.selectImage);
            (await run.Phone.WaitForDialog(d => d.Kind == "picker")).Choose("qr.png");

            var form = await Form(run);
            Assert.Equal("ООО Ромашка", Value(form, "receiverName"));
            Assert.Equal("40702810900000000001", Value(form, "receiverAccount"));
            // Sums appear in the form with a point and two decimals, so 1500 is read back as
            // "1500.00".
            Assert.Equal("1500.00", Value(form, "sum"));

            var period = DateTime.Today.AddMonths(-1);
            // The period goes straight into the date picker, since the form has no tap path for
            // it; the result page shows it as dd.MM.yyyy, with a two-digit day and month and a
            // four-digit year.
            await run.Run(() => Find<CysalinDatePicker>(Field(form, "paymPeriod")).Date = period);
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));
            var state = await Confirm(run);
            Assert.Contains(state.ViewModel.Details, d => d.Key == "Период оплаты" && d.Value == period.ToString("dd.MM.yyyy"));
        }

        [Fact]
        public async Task QrButtonWithoutCameraPermissionAsksForIt()
        {
            await using var run = await AppRun.SignedInAsync();
            // With the camera permission removed, the tap must lead to the system permission
            // dialog; refusing it leaves the user on the Payments page with an alert.
            Phone.GrantedPermissions.Remove(Android.Manifest.Permission.Camera);
            var payments = await Tab<PaymentsView>(run, 1);
            await run.Until(() => payments.ViewModel.IsViCanQrScan);

            await run.Tap(Find<Button>(payments, b => b.Text == "Оплата по QR-коду"));

            (await run.Phone.WaitForDialog(d => d.Kind == "permission")).Choose("Запретить");
            await run.Alert("Требуется разрешение на использование камеры.");
            Assert.IsType<PaymentsView>(run.Phone.TopPage);
        }

        [Fact]
        public async Task HomeSearchBoxFindsOperationsInTheCatalogAndOpensOne()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = (HomeView)run.Phone.TopPage;

            // The search box on Home is a tappable frame recognised by its gesture recognizer and
            // its inner label.
            await run.Tap(Find<Frame>(home, f => f.GestureRecognizers.Count > 0 && Find<Label>(f, l => l.Text == "Поиск") != null));
            var search = await run.WaitPage<CatalogFolderView>();
            var entry = Find<Entry>(search);
            // Until three characters are typed the page shows a hint instead of results.
            await run.Until(() => search.ViewModel.EmptyFoundText?.StartsWith("Введите не менее 3 символов") == true);
            await run.Type(entry, "кредит");
            // Six characters are enough to search, but nothing in the catalog matches.
            await run.Until(() => search.ViewModel.EmptyFoundText == "Ничего не найдено");
            await run.Type(entry, "вклад");
            // Both deposit operations match the query, in the order asserted on the next line.
            await run.Until(() => search.ViewModel.Catalogs.Count == 2);
            Assert.Equal(new[] { "Открыть вклад", "Закрыть вклад" }, search.ViewModel.Catalogs.Select(c => c.Caption));

            await run.TapItem(Find<ListView>(search), search.ViewModel.Catalogs[0]);
            var form = await Form(run);
            Assert.Equal("Открыть вклад", form.ViewModel.Caption);
            // The deposit list of the opened form already holds the offered deposit, so the form
            // was filled from the server.
            Assert.Contains(form.ViewModel.Properties.Single(p => p.Declaration.Name == "depositID").Values, v => v.Value == "Надёжный, 12 мес., 8.0%");
        }

        [Fact]
        public async Task TransferBetweenOwnAccountsConfirmedBySmsCodeMovesMoneyAndIsRepeatedOrSavedAsTemplate()
        {
            await using var run = await AppRun.SignedInAsync();
            var form = await Operation(run, "Между своими счетами");

            await Fill(run, form, "contract", "C-1001");
            await Fill(run, form, "contractTo", "C-1002");
            await Fill(run, form, "sum", "1000");
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));

            var confirm = await run.WaitPage<OperationConfirmView>();
            // The confirm page shows the sum typed as "1000" with a comma, two decimals and the
            // currency sign.
            Assert.Contains("1000,00 ₽", run.Screen());
            // The old code is kept so the wait below can tell when a new one has been issued.
            var first = run.Server.LastCode;
            await run.Run(confirm.ReCreateVerifyCode);
            // Waiting for both a changed code and a hidden indicator means the code typed next is
            // the fresh one.
            await run.Until(() => run.Server.LastCode != first && !confirm.ViewModel.IsVisibleIndicator);
            await run.Type(Find<Entry>(confirm), run.Server.LastCode);
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));

            var state = await run.WaitPage<OperationStateView>();
            await run.Until(() => state.ViewModel.IsEnData);
            Assert.Equal("Исполнено", state.ViewModel.StateOperation);
            // C-1001 starts at 85000, as the failed payment test shows, so 85000 − 1000 = 84000;
            // C-1002 at 151000 fits the same start of 150000 as the 155000 in the template test.
            Assert.Equal(84000m, run.Server.State.Contracts.Single(c => c.ReferenceId == "C-1001").Rest);
            Assert.Equal(151000m, run.Server.State.Contracts.Single(c => c.ReferenceId == "C-1002").Rest);

            // Only the visible Repeat button is tapped; the page may hold hidden ones.
            await run.Tap(Find<VButton>(state, b => (string)b.Text == "Повторить" && b.IsVisible));
            Assert.Equal("C-1002", Value(await Form(run), "contractTo"));
            // Going back returns to the same result page, where the save button opens the template
            // page.
            await run.Phone.Back();
            await run.Tap(Find<VButton>(await run.WaitPage<OperationStateView>(), b => ((string)b.Text).StartsWith("Сохранить") && b.IsVisible));
            await run.WaitPage<TemplateView>();
        }

        [Fact]
        public async Task TransferByPhoneToContactFromPhoneBook()
        {
            // Пётр Петров has the number that Борис Петров has in the phone's contacts.
            await using var run = await AppRun.SignedInAsync(s => s.State.Persons.Single(p => p.Id == 2).MobileTel = "+79231112233");
            Phone.GrantedPermissions.Add(Android.Manifest.Permission.ReadContacts);
            var form = await Operation(run, "Клиенту банка по телефону");

            // The image button inside the phone field opens the phone book, which needs the
            // ReadContacts permission granted above.
            await run.Run(() => ((IButtonController)Find<ImageButton>(Field(form, "phone"))).SendClicked());
            var contacts = await run.WaitPage<PhoneListView>();
            // Contacts are grouped, so the groups are flattened before picking the one number.
            await run.TapItem(Find<ListView>(contacts), contacts.Contacts.SelectMany(g => g).Single(c => c.Number == "+79231112233"));
            await run.WaitPage<OperationView>();
            // The receiver's name is looked up from the chosen number and shown in short form.
            await run.Until(() => Value(form, "receiverName") == "Пётр Петрович П.");
            await Fill(run, form, "sum", "500");
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));

            var confirm = await run.WaitPage<OperationConfirmView>();
            // A wrong code first: the alert appears and the confirm page stays, so Confirm can
            // then type the right code on it.
            await run.Type(Find<Entry>(confirm), "0000");
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));
            await run.Alert("Неверный код подтверждения.");
            var state = await Confirm(run);
            Assert.Equal("Исполнено", state.ViewModel.StateOperation);
            // The balance check shows the transfer was carried out after the wrong code had been
            // rejected.
            Assert.Equal(12500m, run.Server.State.Contracts.Single(c => c.ReferenceId == "C-2001").Rest);
        }

        [Fact]
        public async Task FormReportsEmptyFieldAndTheServersErrorForAWrongOne()
        {
            await using var run = await AppRun.SignedInAsync();
            var form = await Operation(run, "Мобильная связь");

            await Fill(run, form, "operator", "beeline");
            await Fill(run, form, "phone", "+7(900)123-45-67");
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));
            // The empty sum is reported before anything is sent to the server.
            await run.Alert("Сумма - обязательно");

            await Fill(run, form, "sum", "100000");
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));
            // A sum larger than the balance is refused by the server, and the form stays open.
            await run.Alert("Недостаточно средств на счёте списания.");
            Assert.IsType<OperationView>(run.Phone.TopPage);
            // The debit balance remains 85000, so nothing was taken.
            Assert.Equal(85000m, run.Server.State.Contracts.Single(c => c.ReferenceId == "C-1001").Rest);
        }

        [Fact]
        public async Task HistoryShowsOperationsAndCardOperationsByDateAndRepeatsOne()
        {
            await using var run = await AppRun.SignedInAsync();
            // Index 2 is the History tab.
            var history = await Tab<OperationsView>(run, 2);

            await run.Tap(Find<Button>(history, b => b.Text == "По картам"));
            await run.Until(() => history.ViewModel.Cards.Count == 2);
            // Choosing the first of the two cards starts loading its operations.
            await run.Run(() => Find<Picker>(history).SelectedIndex = 0);
            await run.Until(() => history.ViewModel.CardOperations.Count > 0 && !history.ViewModel.IsVisibleIndicator);
            // Card operations are grouped; the first item of the first group is the one asserted.
            var coffee = history.ViewModel.CardOperations.SelectMany(g => g).First();
            Assert.Equal("Кофейня «Зерно»", coffee.Description);
            await run.TapItem(history.FindByName<ListView>("LVCards"), coffee);
            await run.WaitPage<ELCardStatementView>();
            // Back returns to History for the operations part of the test.
            await run.Phone.Back();

            // The period first: each change starts a load of its own, and the last to answer would win.
            await run.Run(() => history.FindByName<CysalinDatePicker>("DP_Begin").Date = DateTime.Today.AddDays(-90));
            await run.Tap(Find<Button>(history, b => b.Text == "Операции"));
            // With the period widened to 90 days there are three groups, each holding one
            // operation, so Single works on each.
            await run.Until(() => history.ViewModel.Operations.Count == 3);
            var transfer = history.ViewModel.Operations[1].Single();
            Assert.Equal("Перевод между своими счетами", transfer.Description);
            Assert.Equal("Оплата мобильной связи +79001112233", history.ViewModel.Operations[2].Single().Description);
            await run.TapItem(history.FindByName<ListView>("LV"), transfer);
            var state = await run.WaitPage<OperationStateView>();
            await run.Until(() => state.ViewModel.IsEnData);
            Assert.Equal("Исполнено", state.ViewModel.StateOperation);
            await run.Tap(Find<VButton>(state, b => (string)b.Text == "Повторить"));
            var form = await Form(run);
            // Repeating copies the transfer's receiver contract and sum into a new form.
            Assert.Equal("C-1005", Value(form, "contractTo"));
            Assert.Equal("10000.00", Value(form, "sum"));
        }

        [Fact]
        public async Task ReceiptOfOperationIsShownAndSharedAsPdf()
        {
            await using var run = await AppRun.SignedInAsync();
            // HistoryOperation opens the transfer with the default period, where two groups are
            // listed.
            var state = await HistoryOperation(run);

            await run.Tap(Find<VButton>(state, b => ((string)b.Text).StartsWith("Получить")));
            var receipt = await run.WaitPage<OperationReceiptView>();
            // The receipt text is loaded after the page appears.
            await run.Until(() => !string.IsNullOrEmpty(receipt.Text));
            Assert.Contains("OP-000001", receipt.Text);
            await run.Tap(Find<Button>(receipt, b => b.Text == "Сохранить"));

            // Phone.Shared gathers the paths of shared files; the newest receipt is read below.
            await run.Until(() => Phone.Shared.Any(f => f.EndsWith("Receipt.pdf")));
            var pdf = System.IO.File.ReadAllText(Phone.Shared.Last(f => f.EndsWith("Receipt.pdf")));
            // The %PDF header marks the file as a PDF; the amount inside uses a space between
            // thousands, a comma and RUR.
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("10 000,00 RUR", pdf);
        }

        [Fact]
        public async Task TemplatesListOneOffAndPeriodicAndPayByOne()
        {
            await using var run = await AppRun.SignedInAsync();
            // Templates returns with the one-off list shown, holding a single template.
            var templates = await Templates(run);

            Assert.Equal(new[] { "Пополнить накопительный" }, templates.ViewModel.ListTemplates.Select(t => t.Name));
            await run.Tap(Find<Button>(templates, b => b.Text == "Периодические"));
            await run.Until(() => templates.ViewModel.ListTemplates.Any(t => t.Name == "Телефон мамы"));
            await run.Tap(Find<Button>(templates, b => b.Text == "Разовые"));
            // Switching back must show only the one-off template again, with IsPeriod false.
            await run.Until(() => templates.ViewModel.ListTemplates.Count == 1 && !templates.ViewModel.ListTemplates[0].IsPeriod);

            // Tapping the one-off template opens a form already filled with its receiver and sum.
            await run.TapItem(Find<ListView>(templates), templates.ViewModel.ListTemplates[0]);
            var form = await Form(run);
            Assert.Equal("C-1002", Value(form, "contractTo"));
            Assert.Equal("5000.00", Value(form, "sum"));
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));
            await Confirm(run);
            // 150000 + 5000 = 155000 on the receiver contract.
            Assert.Equal(155000m, run.Server.State.Contracts.Single(c => c.ReferenceId == "C-1002").Rest);
        }

        [Fact]
        public async Task PeriodicTemplateIsEditedWithSmsCode()
        {
            await using var run = await AppRun.SignedInAsync();
            var templates = await Templates(run);
            await run.Tap(Find<Button>(templates, b => b.Text == "Периодические"));
            await run.Until(() => templates.ViewModel.ListTemplates.Count == 1 && templates.ViewModel.ListTemplates[0].IsPeriod);

            // The first image button in the first row opens the template for editing.
            await run.Run(() => ((IButtonController)Find<ImageButton>(Row(Find<ListView>(templates), 0))).SendClicked());
            var edit = await run.WaitPage<TemplateView>();
            // The save button is enabled only once the template has loaded.
            await run.Until(() => edit.ViewModel.IsButtonSaveEnabled);
            await run.Type(Find<Entry>(edit), "Телефон мамы, МТС");
            await run.Tap(Find<Button>(edit, b => b.Text == "Сохранить"));
            // Saving a periodic template asks for an SMS code inside the same page, in its
            // ConfirmCode control.
            await run.Until(() => edit.ViewModel.IsViConfirmCode);
            await run.Type(Find<Entry>(Find<ConfirmCode>(edit)), run.Server.LastCode);
            await run.Tap(edit.FindByName<Button>("ConfirmButton"));

            await run.WaitPage<TemplatesView>();
            // Template 7002 on the server carries the new name, so the edit was saved after the
            // code was confirmed.
            Assert.Equal("Телефон мамы, МТС", run.Server.State.Templates.Single(t => t.Id == 7002).Name);
        }

        [Fact]
        public async Task TemplateIsDeleted()
        {
            await using var run = await AppRun.SignedInAsync();
            var templates = await Templates(run);

            // In the row, the image button showing close.png is the delete button; the next line
            // confirms the question.
            await run.Run(() => ((IButtonController)Find<ImageButton>(Row(Find<ListView>(templates), 0), b => ((FileImageSource)b.Source).File == "close.png")).SendClicked());
            await run.Alert("Удалить шаблон?", "Да");

            // The only one-off template is gone, so the list reports no templates.
            await run.Until(() => templates.ViewModel.IsViTemplatesNull);
            Assert.DoesNotContain(run.Server.State.Templates, t => t.Id == 7001);
        }

        [Fact]
        public async Task PeriodicTemplateIsSavedFromExecutedOperation()
        {
            await using var run = await AppRun.SignedInAsync();
            var state = await HistoryOperation(run);

            await run.Tap(Find<VButton>(state, b => ((string)b.Text).StartsWith("Сохранить")));
            var template = await run.WaitPage<TemplateView>();
            await run.Type(Find<Entry>(template), "На карту");
            // Picker index 3 is stored as the template's Period of 3, as asserted below.
            await run.Run(() => Find<Picker>(template).SelectedIndex = 3);
            await run.Tap(Find<Button>(template, b => b.Text == "Сохранить"));
            await run.Until(() => template.ViewModel.IsViConfirmCode);
            await run.Type(Find<Entry>(Find<ConfirmCode>(template)), run.Server.LastCode);
            await run.Tap(template.FindByName<Button>("ConfirmButton"));

            await run.WaitPage<OperationStateView>();
            var saved = run.Server.State.Templates.Single(t => t.Name == "На карту");
            Assert.Equal(3, saved.Period);
            // Pending is false once the SMS code was confirmed.
            Assert.False(saved.Pending);
            Assert.Equal("C-1005", saved.Properties["contractTo"]);
        }

        /// <summary>Taps the tab of the main page and returns its page.</summary>
        private static async Task<T> Tab<T>(AppRun run, int index) where T : Page
        {
            // The top page sits inside the main tabbed page, whose children are the tabs.
            var main = (MainView)run.Phone.TopPage.Parent;
            await run.Run(() => main.CurrentPage = main.Children[index]);
            return await run.WaitPage<T>();
        }

        /// <summary>Opens the operation from the Payments tab and waits until its form is filled in.</summary>
        private static async Task<OperationView> Operation(AppRun run, string caption)
        {
            var payments = await Tab<PaymentsView>(run, 1);
            await run.Until(() => payments.ViewModel.Catalogs.Count > 0);
            // Catalog items are frames whose binding context is the catalog view model with the
            // caption sought.
            await run.Tap(Find<Frame>(payments, f => f.BindingContext is ELCatalogViewModel c && c.Caption == caption));
            return await Form(run);
        }

        /// <summary>Types the SMS code the server sent into the confirm page and confirms; returns the result page.</summary>
        private static async Task<OperationStateView> Confirm(AppRun run)
        {
            // The code typed is the last one the stub server issued, so it must be read after the
            // confirm page has appeared.
            var confirm = await run.WaitPage<OperationConfirmView>();
            await run.Type(Find<Entry>(confirm), run.Server.LastCode);
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));
            var state = await run.WaitPage<OperationStateView>();
            await run.Until(() => state.ViewModel.IsEnData);
            return state;
        }

        /// <summary>Opens the transfer of five days ago from the History tab (after today's payment from the card).</summary>
        private static async Task<OperationStateView> HistoryOperation(AppRun run)
        {
            var history = await Tab<OperationsView>(run, 2);
            // The default period lists two groups: index 0 is today's card payment, index 1 the
            // transfer.
            await run.Until(() => history.ViewModel.Operations.Count == 2);
            await run.TapItem(history.FindByName<ListView>("LV"), history.ViewModel.Operations[1].Single());
            var state = await run.WaitPage<OperationStateView>();
            await run.Until(() => state.ViewModel.IsEnData);
            return state;
        }

        /// <summary>Opens all templates from the Payments tab; returns with the one-off ones listed.</summary>
        private static async Task<TemplatesView> Templates(AppRun run)
        {
            var payments = await Tab<PaymentsView>(run, 1);
            await run.Until(() => payments.ViewModel.IsAnyTemplates);
            await run.Tap(Find<Label>(payments, l => l.Text == "Все"));
            var templates = await run.WaitPage<TemplatesView>();
            // One one-off template is listed when the page opens.
            await run.Until(() => templates.ViewModel.ListTemplates.Count == 1);
            return templates;
        }

        /// <summary>The row of the list as the list shows it.</summary>
        private static Element Row(ListView list, int index) => ((ITemplatedItemsView<Cell>)list).TemplatedItems[index];

        private static async Task<OperationView> Form(AppRun run)
        {
            var form = await run.WaitPage<OperationView>();
            // Values are read only after the form has finished loading its fields and hidden its
            // indicator.
            await run.Until(() => form.ViewModel.InitComplete && !form.ViewModel.IsVisibleIndicator);
            return form;
        }

    }
}
