/*
 * Tests BankClientService directly, without any UI, against an in-process BankServer. For every
 * test, InitializeAsync starts a new server, initializes the static service, points BaseURL at it,
 * syncs the API state and signs in, in that order. DisposeAsync resets the contracts cache
 * lifetime and the authorization callback that the tests change, because BankClientService is
 * static and later tests share it. Tests change the server through its State under a lock and take
 * one-time codes from LastCode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Exceptions;
using ObvaTo.VelneLin.Services;
using Stubs.Bank;
using Xunit;

namespace NorsaTec.Tests.Service
{
    /// <summary>
    /// BankClientService against the bank server replacement started in-process, signed in as the
    /// seed's client "ivanov": the contracts cache, changes that stay, a statement, a card's block
    /// and the end of the session.
    /// </summary>
    [Collection("Device")]
    public class AccountsTests : IAsyncLifetime
    {
        private BankServer _server;

        public async Task InitializeAsync()
        {
            _server = await BankServer.StartAsync();
            BankClientService.Init();
            BankClientService.BaseURL = _server.BaseUrl;
            await BankClientService.SyncApiState();
            await SignInAsync();
        }

        public async Task DisposeAsync()
        {
            // Sets the cache lifetime to 0 and clears AutorizationError, which the caching test
            // and the logout test change.
            BankClientService.CacheListContractsLifeTime = 0;
            BankClientService.AutorizationError = null;
            await _server.DisposeAsync();
        }

        private static Task SignInAsync() => BankClientService.LoginAsync(new Auth { DevId = "device-1", Login = "ivanov", Password = "Ivanov2024" });

        /// <summary>
        /// 0000 gives 1111, and any other code gives 0000, so the result never equals the input.
        /// </summary>
        private static string OtherThan(string code) => code == "0000" ? "1111" : "0000";

        /// <summary>
        /// Expects exactly one card contract, and exactly one card with that id on it. Single
        /// throws otherwise.
        /// </summary>
        private static async Task<CardData> CardAsync(int id) =>
            (await BankClientService.GetContractsAsync(ContractsFilters.TypeCard)).Single().Cards.Single(c => c.Id == id);

        [Fact]
        public async Task ContractsAreCachedUntilTheCacheIsReset()
        {
            // With a 120 cache lifetime, the server-side change of Rest from 85000 to 90000 is not
            // seen. The All filter returns the same cached object, still at 85000, and only after
            // ClearCacheListContracts does that same instance read 90000.
            BankClientService.CacheListContractsLifeTime = 120;
            var current = (await BankClientService.GetContractsAsync(ContractsFilters.TypeCurrent)).Single();
            Assert.Equal(85000m, current.Rest);

            lock (_server.State)
                _server.State.Contracts.Single(c => c.Id == 1001).Rest = 90000m;
            Assert.Same(current, (await BankClientService.GetContractsAsync(ContractsFilters.All)).Single(c => c.Id == 1001));
            Assert.Equal(85000m, current.Rest);

            // The screens keep the objects they were given, so a fresh list updates them in place.
            BankClientService.ClearCacheListContracts();
            Assert.Same(current, (await BankClientService.GetContractsAsync(ContractsFilters.TypeCurrent)).Single());
            Assert.Equal(90000m, current.Rest);
        }

        [Fact]
        public async Task RenamedAndHiddenStaySoAfterSigningInAgain()
        {
            // The alias and the hidden flags of a contract and of a card must survive OnLogout and
            // a new sign-in.
            await BankClientService.EditContractAlias(1001, "Зарплатный");
            await BankClientService.SetContractVisibility(1002, true);
            await BankClientService.SetCardVisibility(502, true);

            BankClientService.OnLogout();
            await SignInAsync();

            var contracts = await BankClientService.GetContractsAsync(ContractsFilters.All);
            Assert.Equal("Зарплатный", contracts.Single(c => c.Id == 1001).Alias);
            Assert.True(contracts.Single(c => c.Id == 1002).Hidden);
            Assert.True(contracts.Single(c => c.Id == 1005).Cards.Single(c => c.Id == 502).Hidden);
        }

        [Fact]
        public async Task StatementForAPeriodHasItsOperationsAndRests()
        {
            // The period runs from 40 days to 10 days ago. The five operations must add up to
            // EndRest minus BeginRest: 115000 − 100068.74 = 14931.26.
            var begin = DateTime.Today.AddDays(-40);
            var end = DateTime.Today.AddDays(-10);

            var statement = await BankClientService.GetAccountStatement(1001, 1000, 0, PeriodAccountStatementTypes.WithCustomDateTimePeriod, begin, end);

            Assert.Equal(5, statement.Operations.Count);
            Assert.All(statement.Operations, o => Assert.InRange(o.RegDate.Date, begin, end));
            Assert.Equal(115000m, statement.EndRest);
            Assert.Equal(100068.74m, statement.BeginRest);
            Assert.Equal(statement.EndRest - statement.BeginRest, statement.Operations.Sum(o => o.Sum));
        }

        [Fact]
        public async Task CardIsBlockedAndUnblockedWithItsCode()
        {
            // The block needs confirmation. A wrong code gets the invalid-code error, while the
            // right one executes the block, after which the card reads back as CardsStates.Issued
            // and a second block is refused at the prepare step.
            var prepared = await BankClientService.BlockUnblockCardPrepareOperationSendAsync("C-1005", "K-501", true);
            Assert.True(prepared.NeedConfirm);
            var error = await Assert.ThrowsAsync<ServerException>(() =>
                BankClientService.BlockUnblockCardExecuteOperationSendAsync("C-1005", "K-501", true, prepared.OperationId, OtherThan(_server.LastCode)));
            Assert.Equal("Неверный код подтверждения.", error.Message);

            var done = await BankClientService.BlockUnblockCardExecuteOperationSendAsync("C-1005", "K-501", true, prepared.OperationId, _server.LastCode);
            Assert.Equal(RequestsStates.Executed, done.RequestState);
            Assert.Equal(CardsStates.Issued, (await CardAsync(501)).CardState);
            error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.BlockUnblockCardPrepareOperationSendAsync("C-1005", "K-501", true));
            Assert.Equal("Карта уже заблокирована.", error.Message);

            // Unblocking goes through the same prepare and execute steps with false, and the card
            // returns to Active.
            prepared = await BankClientService.BlockUnblockCardPrepareOperationSendAsync("C-1005", "K-501", false);
            await BankClientService.BlockUnblockCardExecuteOperationSendAsync("C-1005", "K-501", false, prepared.OperationId, _server.LastCode);
            Assert.Equal(CardsStates.Active, (await CardAsync(501)).CardState);
        }

        [Fact]
        public async Task TooManyWrongCodesEndTheSessionAndBlockTheSignIn()
        {
            // Sends the same wrong code three times on one operation and keeps only the last
            // error. That error reports code guessing, the session loses its authorization, and a
            // new sign-in is refused.
            var prepared = await BankClientService.BlockUnblockCardPrepareOperationSendAsync("C-1005", "K-502", true);
            var wrong = OtherThan(_server.LastCode);
            ServerException error = null;
            for (int i = 0; i < 3; i++)
                error = await Assert.ThrowsAsync<ServerException>(() => BankClientService.BlockUnblockCardExecuteOperationSendAsync("C-1005", "K-502", true, prepared.OperationId, wrong));

            Assert.StartsWith("Зафиксирован подбор кода подтверждения", error.Message);
            Assert.False(BankClientService.Session.HasAuth);
            error = await Assert.ThrowsAsync<ServerException>(SignInAsync);
            Assert.StartsWith("Вход в приложение временно заблокирован", error.Message);
        }

        [Fact]
        public async Task LogoutAndASessionEndedByTheServerTakeTheAuthorizationAway()
        {
            // raised counts AutorizationError calls. It is 1 after OnLogout, and 2 after
            // GetPersonInfoAsync runs into the session that the server ended.
            var raised = 0;
            BankClientService.AutorizationError = () => raised++;

            BankClientService.OnLogout();
            Assert.False(BankClientService.Session.HasAuth);
            Assert.Equal(1, raised);

            await SignInAsync();
            _server.EndSessions("ivanov");
            var error = await Assert.ThrowsAsync<ServerException>(BankClientService.GetPersonInfoAsync);
            Assert.Equal("Сессия завершена. Выполните вход заново.", error.Message);
            Assert.False(BankClientService.Session.HasAuth);
            Assert.Equal(2, raised);
        }
    }
}
