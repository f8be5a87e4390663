/*
 * Tests the payment side of BankClientService against an in-process BankServer, signing in again
 * for each test in InitializeAsync. DisposeAsync stops the server-command worker before it
 * disposes the server. Operations are built by FormAsync from the catalog declaration, prepared,
 * and executed with the code read from the server's LastCode. Balances are then read straight from
 * the server's State under its lock. The nested Navigation collects pushed pages in a list, so the
 * C2B test can see which page a link opens without any screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Exceptions;
using ObvaTo.VelneLin.Services;
using ObvaTo.VelneLin.ViewModels;
using Stubs.Bank;
using Xamarin.Forms;
using Xunit;

namespace NorsaTec.Tests.Service
{
    /// <summary>
    /// BankClientService against the bank server replacement started in-process: catalog operations,
    /// templates, server commands and SBP C2B links, signed in as the seed's client "ivanov".
    /// </summary>
    [Collection("Device")]
    public class PaymentsTests : IAsyncLifetime
    {
        private BankServer _server;

        public async Task InitializeAsync()
        {
            _server = await BankServer.StartAsync();
            BankClientService.Init();
            BankClientService.BaseURL = _server.BaseUrl;
            await BankClientService.SyncApiState();
            await BankClientService.LoginAsync(new Auth { Login = "ivanov", Password = "Ivanov2024", DevId = "payments-tests" });
        }

        public async Task DisposeAsync()
        {
            BankClientService.StopWorkServerCommands();
            await _server.DisposeAsync();
        }

        [Fact]
        public async Task TransferBetweenOwnAccountsIsExecutedWithItsCode()
        {
            // Moving 1000.00 from C-1001 (85000) to C-1002 leaves 84000 and 151000. The
            // operation's Sum is −1000, counted from the paying side.
            var (response, operation) = await TransferAsync("C-1001", "C-1002", "1000.00");

            Assert.Equal(RequestsStates.Executed, response.RequestState);
            Assert.Equal(-1000m, operation.Sum);
            Assert.Equal(84000m, Rest("C-1001"));
            Assert.Equal(151000m, Rest("C-1002"));
            // The history for today alone must already contain the new operation.
            var history = await BankClientService.GetOperationsAsync(100, 0, DateTime.Today, DateTime.Today);
            Assert.Contains(history, o => o.Id == operation.Id && o.Description.StartsWith("Перевод между своими счетами"));
        }

        [Fact]
        public async Task WrongFieldComesBackAsTheError()
        {
            // 999999 exceeds the funds on C-1001. The error is thrown at prepare, before any code,
            // so LastCode stays null.
            var request = await FormAsync(101, ("contract", "C-1001"), ("contractTo", "C-1002"), ("sum", "999999"));

            var error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.PrepareOperationSendAsync(request));

            Assert.Equal("Недостаточно средств на счёте списания.", error.Message);
            Assert.Null(_server.LastCode);
        }

        [Fact]
        public async Task TemplateIsSavedEditedAndDeleted()
        {
            var (_, operation) = await TransferAsync("C-1001", "C-1002", "250.00");
            // Saving a template from an executed operation, with an empty string as the last
            // argument, needs no confirmation.
            var saved = await BankClientService.SaveTemplateByOperationAsync(operation.Id, new TemplateData { Name = "Копилка" }, string.Empty);
            Assert.False(saved.NeedConfirm);

            // As TemplateViewModel does: the template's operation is prepared, and its code confirms the change.
            var template = (await BankClientService.GetTemplatesAsync(1000)).Single(t => t.Name == "Копилка");
            var stored = await BankClientService.GetTemplateAsync(template.Id);
            // Rebuilds the form from the stored template. The catalog id is parsed from
            // RespondentCode, and the values come from its keys.
            var request = await FormAsync(int.Parse(stored.RespondentCode), stored.Keys.Select(k => (k, stored.GetPropertyValue(k))).ToArray());
            await BankClientService.PrepareOperationSendAsync(request);
            template.Name = "Копилка ежемесячно";
            template.Period = 3;
            template.NextDate = DateTime.Today.AddDays(3);
            // The first edit, without a code, asks for confirmation. The second, carrying
            // LastCode, applies the new name, period and next date.
            Assert.True((await BankClientService.EditTemplateAsync(template, request)).NeedConfirm);
            request.VerificationCode = _server.LastCode;
            await BankClientService.EditTemplateAsync(template, request);

            var edited = (await BankClientService.GetTemplatesAsync(1000)).Single(t => t.Id == template.Id);
            Assert.Equal(("Копилка ежемесячно", 3), (edited.Name, edited.Period));
            await BankClientService.DeleteTemplateAsync(template.Id);
            Assert.DoesNotContain(await BankClientService.GetTemplatesAsync(1000), t => t.Id == template.Id);
        }

        [Fact]
        public async Task ServerCommandIsAnswered()
        {
            // The handler answers "C-1001|1" to the server's 700 command. The answer must credit
            // C-1001, so 85000 + 700 − 1000? No: the seed rest of 85000 less 700 gives 84300.
            var command = _server.RaiseMe2MeAcceptDraft("ivanov", "100000000111", 700m);
            ServerCommandData received = null;
            BankClientService.OnServerCommand = sc =>
            {
                received = sc;
                return Task.FromResult("C-1001|1");
            };

            BankClientService.StartWorkServerCommands();
            // Polls up to 100 times at 100 ms, about 10 seconds, until the server has a response
            // for the command.
            for (var i = 0; i < 100 && _server.ResponseOf(command.Id) == null; i++)
                await Task.Delay(100);

            Assert.Equal(("Me2MeAcceptDraft", "Сбербанк"), (received?.TypeCommand, received?.Caption));
            Assert.Equal("C-1001|1", _server.ResponseOf(command.Id));
            Assert.Equal(84300m, Rest("C-1001"));
        }

        [Theory]
        [InlineData("https://qr.nspk.ru/AD10006M8KH9BHJS9N5R4KDCA5JT0CPS?type=02&bank=100000000111&sum=35000&cur=RUB", "payment:109:Кофейня «Зерно»:350.00")]
        [InlineData("bank100000000198://sub.nspk.ru/AS1000670LSS7DN18SJQDNP4B05KLJL2?type=03", "binding:Онлайн-кинотеатр «Кадр»")]
        [InlineData("https://sub.nspk.ru/AS2000D7B5L8G0KF1TQ0V8P3M2N6S4R1?type=03", "duplicate:Такси")]
        public async Task C2BPayloadOpensItsPage(string link, string expected)
        {
            var navigation = new Navigation();
            var viewModel = new LookupViewModel();

            // Each link must push exactly one page. Its Title shows which of the three factories
            // ran, payment, binding or duplicate, along with the values passed to it.
            var handled = await BankClientService.C2B.TryProcessPayload<LookupPage, LookupViewModel>(navigation, new Uri(link), viewModel,
                (catalogId, info, data) => new ContentPage { Title = $"payment:{catalogId}:{data["merchantName"]}:{data["sum"]}" },
                data => new ContentPage { Title = "binding:" + data["merchantName"] },
                (name, merchantName, merchantInfo) => new ContentPage { Title = "duplicate:" + name });

            Assert.True(handled);
            Assert.Equal(expected, Assert.Single(navigation.NavigationStack).Title);
        }

        private async Task<(OperationRequestData, OperationData)> TransferAsync(string from, string to, string sum)
        {
            // Catalog 101 takes contract, contractTo and sum. Prepare must ask for confirmation,
            // and then the request is executed with the returned OperationId and the server's last
            // code.
            var request = await FormAsync(101, ("contract", from), ("contractTo", to), ("sum", sum));
            var prepared = await BankClientService.PrepareOperationSendAsync(request);
            Assert.True(prepared.NeedConfirm);
            request.OperationId = prepared.OperationId;
            request.VerificationCode = _server.LastCode;
            return await BankClientService.ExecuteCatalogOperation(request);
        }

        /// <summary>
        /// The operation request as OperationViewModel builds it: every field of the form with its value
        /// </summary>
        private static async Task<OperationRequestData> FormAsync(int catalogId, params (string Name, string Value)[] values)
        {
            var declaration = await BankClientService.GetDeclarationAsync(catalogId);
            var request = new OperationRequestData { RespondentCode = declaration.Id.ToString() };
            foreach (var property in declaration.Properties)
                request.SetProperty(property.Name, values.FirstOrDefault(v => v.Name == property.Name).Value ?? string.Empty, property.Type);
            return request;
        }

        private decimal Rest(string contract)
        {
            // The rest is read under the same lock on State as the other server reads.
            lock (_server.State)
                return _server.State.Contracts.Single(c => c.ReferenceId == contract).Rest;
        }

        public class LookupPage : ContentPage
        {
        }

        /// <summary>
        /// Gives TryProcessPayload the page and view-model types it is generic over.
        /// </summary>
        public class LookupViewModel : SbpGetUidInfoBaseViewModel, IViewModel<LookupPage>
        {
            public LookupViewModel() : base("QR")
            {
            }
        }

        /// <summary>
        /// A navigation stack without a screen
        /// </summary>
        private class Navigation : INavigation
        {
            private readonly List<Page> _stack = new List<Page>();

            public IReadOnlyList<Page> NavigationStack => _stack;
            public IReadOnlyList<Page> ModalStack => new List<Page>();
            /// <summary>
            /// If before is not in the stack, IndexOf returns −1 and List.Insert throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public void InsertPageBefore(Page page, Page before) => _stack.Insert(_stack.IndexOf(before), page);
            public Task<Page> PopAsync() => PopAsync(false);
            public Task<Page> PopAsync(bool animated)
            {
                // Takes the last pushed page. On an empty stack, Last throws
                // InvalidOperationException.
                var page = _stack.Last();
                _stack.Remove(page);
                return Task.FromResult(page);
            }
            /// <summary>
            /// Modal navigation is not supported, and ModalStack is a new empty list on every read.
            /// </summary>
            public Task<Page> PopModalAsync() => throw new NotSupportedException();
            public Task<Page> PopModalAsync(bool animated) => throw new NotSupportedException();
            public Task PopToRootAsync() => throw new NotSupportedException();
            public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
            public Task PushAsync(Page page) => PushAsync(page, false);
            public Task PushAsync(Page page, bool animated)
            {
                _stack.Add(page);
                return Task.CompletedTask;
            }
            public Task PushModalAsync(Page page) => throw new NotSupportedException();
            public Task PushModalAsync(Page page, bool animated) => throw new NotSupportedException();
            public void RemovePage(Page page) => _stack.Remove(page);
        }
    }
}
