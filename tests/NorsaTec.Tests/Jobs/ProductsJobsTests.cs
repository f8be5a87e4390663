using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using ObvaTo.NorsaTec.Views;
using Stubs.Bank;
using Xamarin.Forms;
using Xunit;
using ExpensesAnalysisView = ObvaTo.NorsaTec.ExpensesAnalysis.ExpensesAnalysis;
using static NorsaTec.Tests.Jobs.AppRun;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// New products (a deposit chosen in the carousel, its terms, opened through the operation form; the
    /// product catalog), the offer links of Home's carousel and the expenses analysis of a contract's
    /// history (the month picked, a category chosen in the chart).
    /// </summary>
    [Collection("Device")]
    public class ProductsJobsTests
    {
        [Fact]
        public async Task NewDepositOpensWithMoneyFromAccount()
        {
            // Await using disposes the run even when an assertion throws, so the activity is
            // finished and the server stopped before the next test.
            await using var run = await AppRun.SignedInAsync();
            var products = await OpenNewProducts(run);
            // The first frame carrying a tap gesture is the tappable product group; the test
            // expects it to open ProductsView.
            await run.Tap(Find<Frame>(products, f => f.GestureRecognizers.Count > 0));

            var deposits = await run.WaitPage<ProductsView>();
            Assert.Equal(2, deposits.ViewModel.Products.Count);
            // The screen text shows the position dots (○● for the second item) above the caption,
            // so it proves which deposit the swipe made current.
            await Swipe(run, Find<CarouselView>(deposits), 1);
            Assert.Contains("○●\n  [arrow_back.png ↻180°]\n  Пополняемый", run.Screen());
            await Swipe(run, Find<CarouselView>(deposits), 0);
            Assert.Contains("●○\n  [arrow_back.png ↻180°]\n  Надёжный", run.Screen());
            // The term with the highest rate is shown first; the rates arrive as "7.5" and "8.0".
            Assert.Contains("Процентная ставка 8.0%", run.Screen());
            var term12 = deposits.ViewModel.CurrencyDeposits.Single(k => k.Term == "12");
            // The term's frame is found by its BindingContext being the 12-month term and having a
            // gesture; the rate still reads 8.0% afterwards, so that term is expected to carry
            // that rate.
            await run.Tap(Find<Frame>(deposits, f => f.BindingContext == term12 && f.GestureRecognizers.Count > 0));
            Assert.Contains("Процентная ставка 8.0%", run.Screen());
            await run.Tap(Find<Button>(deposits, b => b.Text == "Подробные условия"));

            var info = await run.WaitPage<ProductInfoView>();
            var terms = run.Screen();
            Assert.Contains("Вид вклада\n  Срочный вклад", terms);
            Assert.Contains("Процентная ставка\n  8.0%", terms);
            await run.Tap(Find<Button>(info, b => b.Text == "Открыть вклад"));

            var form = await run.WaitPage<OperationView>();
            await run.Until(() => form.ViewModel.InitComplete);
            var vm = form.ViewModel;
            // The contract and sum are set on the view model on the UI thread instead of through
            // the fields: account C-1001 and a sum of 15000.
            await run.Run(() =>
            {
                var contract = vm.Properties.Single(p => p.Declaration.Name == "contract");
                contract.SelectedValue = contract.Values.Single(v => v.Key == "C-1001");
                vm.Properties.Single(p => p.Declaration.Name == "sum").TextValue = "15000";
            });
            await run.Tap(Find<Button>(form, b => b.Text == "Выполнить"));

            var confirm = await run.WaitPage<OperationConfirmView>();
            // The server records the last confirmation code it issued, so the test types that into
            // the page's first entry.
            await run.Run(() => Find<Entry>(confirm).Text = run.Server.LastCode);
            await run.Tap(confirm.FindByName<Button>("ConfirmButton"));
            await run.WaitPage<OperationStateView>();
            Assert.Contains("Исполнено", run.Screen());

            // The new deposit must hold the 15000 at 8.0%, and account 1001 must be left at 70000
            // after paying it.
            var opened = run.Server.State.Contracts.Single(k => k.DepositName == "Надёжный");
            Assert.Equal(15000, opened.Rest);
            Assert.Equal(8.0m, opened.PercentRate);
            Assert.Equal(70000, run.Server.State.Contracts.Single(k => k.Id == 1001).Rest);
            // Four Back presses unwind the pages pushed since Home; the next line waits until
            // HomeView is on top again.
            for (var page = 0; page < 4; page++)
                await run.Phone.Back();
            var home = await run.WaitPage<HomeView>();
            ObvaTo.NorsaTec.ViewModels.ELContractViewModel row = null;
            // The new contract may not be in Home's grouped list at once, so the condition keeps
            // searching and captures the row once it appears.
            await run.Until(() => (row = home.ViewModel.VisibleContracts.SelectMany(g => g).FirstOrDefault(c => c.IsContract && c.Data.Id == opened.Id)) != null);
            await run.TapItem(home.FindByName<ListView>("ContrList"), row);
            await run.WaitPage<TimeContractView>();
            // No-break and narrow no-break spaces are turned into plain spaces, since the grouped
            // ruble amount may use either, so "15 000,00 ₽" matches in both cases.
            var deposit = run.Screen().Replace('\u00A0', ' ').Replace('\u202F', ' ');
            Assert.Contains("15 000,00 ₽", deposit);
            Assert.Contains("Прогноз доходности", deposit);
        }

        [Fact]
        public async Task DepositWithoutOpeningOperationIsNotOpened()
        {
            await using var run = await AppRun.SignedInAsync(s =>
            {
                // Each deposit kind loses its operId, and products.json is rewritten from the
                // edited State.Products so the served file matches; opening the deposit then shows
                // the unavailable alert and stays on ProductInfoView.
                foreach (var kind in CatalogForms.DepositKinds(s.State))
                    kind.Remove("operId");
                s.State.Files["products.json"] = Encoding.UTF8.GetBytes(s.State.Products.ToString());
            });
            var products = await OpenNewProducts(run);
            await run.Tap(Find<Frame>(products, f => f.GestureRecognizers.Count > 0));
            await run.Tap(Find<Button>(await run.WaitPage<ProductsView>(), b => b.Text == "Подробные условия"));
            await run.Tap(Find<Button>(await run.WaitPage<ProductInfoView>(), b => b.Text == "Открыть вклад"));

            await run.Alert("Операция временно не доступна");
            Assert.IsType<ProductInfoView>(run.Phone.TopPage);
        }

        [Fact]
        public async Task NewProductCategoryOpensItsCatalog()
        {
            await using var run = await AppRun.SignedInAsync(s =>
            {
                s.State.Products.SelectTokens("$..Properties").Single(p => (string)p["type"] == "category")["picture"] = "files/deposits.png";
                s.State.Files["products.json"] = Encoding.UTF8.GetBytes(s.State.Products.ToString());
            });
            var products = await OpenNewProducts(run);

            var category = products.ViewModel.Products.Single(p => p.Caption == "Вклады и карты");
            Assert.Equal(run.Server.BaseUrl + "files/deposits.png", category.Picture);
            await run.TapItem(Find<ListView>(products), category);

            var folder = await run.WaitPage<CatalogFolderView>();
            // The folder's catalogs arrive after the page opens, so the test waits for the deposit
            // entry before checking the screen.
            await run.Until(() => folder.ViewModel.Catalogs.Any(c => c.Caption == "Открыть вклад"));
            Assert.Contains("Вклады и карты", run.Screen());
        }

        [Fact]
        public async Task HomeOfferOpensItsLink()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await run.WaitPage<HomeView>();
            await run.Until(() => home.ViewModel.Products.Any(p => !string.IsNullOrEmpty(p.Url)));

            var carousel = home.FindByName<CarouselView>("AdCarousel");
            var offer = home.ViewModel.Products.Single(p => !string.IsNullOrEmpty(p.Url));
            // A tile is built from the carousel's template for the one offer with a Url and its
            // ImageButton clicked directly; success is the phone recording the offer's URL as
            // opened.
            await run.Run(() => ((IButtonController)Find<ImageButton>(Tile(carousel, offer))).SendClicked());

            await run.Until(() => run.Phone.OpenedUrls.Contains("https://bank.example/offers/transfers"));
        }

        [Fact]
        public async Task ExpensesOfChosenMonthOpenCategoryOperations()
        {
            await using var run = await AppRun.SignedInAsync();
            var home = await run.WaitPage<HomeView>();
            // Home is expected to show three contract groups, the current account sitting in the
            // first.
            await run.Until(() => home.ViewModel.VisibleContracts.Count == 3);
            var account = home.ViewModel.VisibleContracts[0].Single(c => c.Alias == "Текущий счёт");
            await run.TapItem(home.FindByName<ListView>("ContrList"), account);
            var page = await run.WaitPage<CurrentContractView>();
            // IsViIndicator going false marks the end of loading, both after the page opens and
            // after History is tapped.
            await run.Until(() => !page.ViewModel.IsViIndicator);
            await run.Tap(Find<Button>(page, b => b.Text == "История"));
            await run.Until(() => !page.ViewModel.IsViIndicator);
            var analysis = Find<ExpensesAnalysisView>(page);

            // Two months back: always a whole month of the seed statement, whatever today is.
            var month = DateTime.Today.AddMonths(-2);
            await run.Tap(Find<MonthPicker>(analysis));
            await run.Until(() => run.Phone.TopPage is ContentPage modal && Find<MonthPickerDialog>(modal) != null);
            var dialog = Find<MonthPickerDialog>(run.Phone.TopPage);
            await run.Run(() =>
            {
                // The dialog's horizontal StackLayout holds the two carousels: index 0 picks the
                // month, index 1 the year, each matched by its Key as a number string.
                var carousels = Find<StackLayout>(dialog, l => l.Orientation == StackOrientation.Horizontal).Children.OfType<CarouselView>().ToList();
                carousels[1].CurrentItem = dialog.Years.Single(y => y.Key == month.Year.ToString());
                carousels[0].CurrentItem = dialog.Months.Single(m => m.Key == month.Month.ToString());
            });
            await run.Tap(Find<Button>(dialog, b => b.Text == "Ок"));

            // The expected categories are contract 1001's debits (negative sums) in the chosen
            // month, grouped by MCCName and sorted by name; expected[0], the alphabetically first,
            // is the one tapped later.
            var expected = run.Server.State.Statement
                .Where(e => e.ContractId == 1001 && e.Sum < 0 && e.Date.Year == month.Year && e.Date.Month == month.Month)
                .GroupBy(e => e.MCCName).OrderBy(g => g.Key).ToList();
            // DateBegin equal to the first day of the chosen month shows the pick was applied.
            await run.Until(() => page.ViewModel.DateBegin == new DateTime(month.Year, month.Month, 1) && !page.ViewModel.IsViIndicator);
            // Both sides are sorted by name, so the page's own category order does not matter.
            Assert.Equal(expected.Select(g => g.Key), page.ViewModel.Categories.Select(c => c.Name).OrderBy(n => n));
            Assert.Contains(expected[0].Key, run.Screen());

            await run.Tap(Find<CustomPlotView>(analysis));
            await run.Until(() => run.Phone.TopPage is ContentPage modal && Find<SelectCategoryDialog>(modal) != null);
            var categories = Find<ListView>(Find<SelectCategoryDialog>(run.Phone.TopPage));
            await run.TapItem(categories, categories.ItemsSource.Cast<ICategory>().Single(c => c.Name == expected[0].Key));

            var operations = await run.WaitPage<ContractOperationsView>();
            Assert.Equal(expected[0].Key, operations.ViewModel.Title);
            // The operations must list the category's descriptions in the same order as the
            // server's statement.
            Assert.Equal(expected[0].Select(e => e.Description), operations.ViewModel.Operations.SelectMany(g => g).Select(o => o.Description));
        }

        /// <summary>Taps "+ Новый продукт" on the home tab; returns the new products page with its products loaded.</summary>
        private static async Task<NewProductsView> OpenNewProducts(AppRun run)
        {
            var home = await run.WaitPage<HomeView>();
            // The button lives in the list's Footer, which is cast to View so Find can walk it.
            await run.Tap(Find<Button>((View)home.FindByName<ListView>("ContrList").Footer, b => b.Text == "+ Новый продукт"));
            var products = await run.WaitPage<NewProductsView>();
            // IsDepositsVisible turning true is the sign that the products have loaded.
            await run.Until(() => products.ViewModel.IsDepositsVisible);
            return products;
        }

        /// <summary>Swipes the carousel to the item at position, as its renderer reports a swipe.</summary>
        private static Task Swipe(AppRun run, CarouselView carousel, int position) => run.Run(() =>
        {
            // Setting both Position and CurrentItem mirrors what a renderer reports on a swipe;
            // position indexes ItemsSource, so 0 is the first item.
            carousel.Position = position;
            carousel.CurrentItem = carousel.ItemsSource.Cast<object>().ElementAt(position);
        });

        /// <summary>The carousel's tile for the item, as the carousel shows it.</summary>
        private static View Tile(CarouselView carousel, object item)
        {
            // CreateContent makes a fresh view outside the carousel; giving it the item as
            // BindingContext makes its bindings and commands act on that item.
            var tile = (View)carousel.ItemTemplate.CreateContent();
            tile.BindingContext = item;
            return tile;
        }
    }
}
