using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Договоры клиента: список, изменения, выписки, реквизиты, график кредита, прогноз вклада
    /// </summary>
    public static partial class BankClientService
    {
        private static List<ContractData> _contracts;
        private static DateTime _contractsTime;
        private static readonly Dictionary<int, (DateTime Time, AccountDetailData Data)> _accountDetails = new Dictionary<int, (DateTime, AccountDetailData)>();

        /// <summary>
        /// Договоры, подходящие под фильтр; список кешируется на CacheListContractsLifeTime секунд
        /// (forceUpdate — не ждать конца срока). Договоры, уже отданные экранам, обновляются на месте.
        /// </summary>
        public static async Task<List<ContractData>> GetContractsAsync(ContractsFilters filter, bool forceUpdate = false)
        {
            if (forceUpdate || _contracts == null || !IsFresh(_contractsTime, CacheListContractsLifeTime))
            {
                var result = await PostAsync("api/contracts", new JObject());
                var contracts = (result.SelectObjects("Items") ?? Enumerable.Empty<JObject>()).Select(c => new ContractData(c)).ToList();
                for (int i = 0; i < contracts.Count; i++)
                {
                    var known = _contracts?.Find(c => c.Id == contracts[i].Id);
                    if (known != null)
                    {
                        known.UpdateFrom(contracts[i]);
                        contracts[i] = known;
                    }
                }
                _contracts = contracts;
                _contractsTime = DateTime.Now;
            }

            return _contracts.Where(c => Matches(c, filter)).ToList();
        }

        /// <summary>
        /// Следующее чтение списка договоров возьмёт его с сервера
        /// </summary>
        public static void ClearCacheListContracts()
        {
            _contractsTime = DateTime.MinValue;
        }

        /// <summary>
        /// Within each group of the filter (type, state, currency, withdrawal, deposit) one of the set
        /// bits must match; a group with no bit set does not narrow the list.
        /// </summary>
        private static bool Matches(ContractData contract, ContractsFilters filter)
        {
            ContractsFilters type;
            switch (contract.ContractType)
            {
                case ContractsTypes.DepositAccounts: type = ContractsFilters.TypeDeposit; break;
                case ContractsTypes.TimeAccounts: type = ContractsFilters.TypeTime; break;
                case ContractsTypes.CurrentAccount: type = ContractsFilters.TypeCurrent; break;
                case ContractsTypes.CardAccount: type = ContractsFilters.TypeCard; break;
                case ContractsTypes.CreditAccount: type = ContractsFilters.TypeCredit; break;
                default: type = ContractsFilters.None; break;
            }

            ContractsFilters currency;
            switch (ContractData.CurrencyCharCodeToSymbol(contract.CurrencyCharCode))
            {
                case "₽": currency = ContractsFilters.CurrencyMain; break;
                case "$": currency = ContractsFilters.CurrencyUsd | ContractsFilters.CurrencyOthers; break;
                case "€": currency = ContractsFilters.CurrencyEur | ContractsFilters.CurrencyOthers; break;
                case "¥": currency = ContractsFilters.CurrencyCny | ContractsFilters.CurrencyOthers; break;
                case "₣": currency = ContractsFilters.CurrencyChf | ContractsFilters.CurrencyOthers; break;
                default: currency = ContractsFilters.CurrencyOthers; break;
            }

            return InGroup(filter, ContractsFilters.TypeAll, type)
                && InGroup(filter, ContractsFilters.StateAll, contract.DateClose.HasValue ? ContractsFilters.StateClosed : ContractsFilters.StateOpened)
                && InGroup(filter, ContractsFilters.CurrencyAll, currency)
                && InGroup(filter, ContractsFilters.WithdrawAll, contract.CanWithdraw ? ContractsFilters.WithdrawEnable : ContractsFilters.WithdrawDisable)
                && InGroup(filter, ContractsFilters.DepositAll, contract.CanDeposit ? ContractsFilters.DepositEnable : ContractsFilters.DepositDisable);
        }

        private static bool InGroup(ContractsFilters filter, ContractsFilters group, ContractsFilters value)
        {
            return (filter & group) == 0 || (filter & value) != 0;
        }

        /// <summary>
        /// Свежие данные договора с сервера — в тот же объект из списка договоров
        /// </summary>
        public static async Task UpdateContract(int contractId)
        {
            var contract = new ContractData(await PostAsync("api/contract", new JObject { ["Id"] = contractId }));
            _contracts?.Find(c => c.Id == contractId)?.UpdateFrom(contract);
        }

        /// <summary>
        /// Псевдоним договора
        /// </summary>
        public static async Task EditContractAlias(int contractId, string alias)
        {
            await PostAsync("api/contract/alias", new JObject { ["Id"] = contractId, ["Alias"] = alias });
            ClearCacheListContracts();
        }

        /// <summary>
        /// Скрытие договора (hidden — новое значение ContractData.Hidden)
        /// </summary>
        public static async Task SetContractVisibility(long contractId, bool hidden)
        {
            await SendOperationAsync(ApiState.OperationCodeOfSetContractVisibility, "execute", new Dictionary<string, string>
            {
                ["contractId"] = contractId.ToString(),
                ["hidden"] = hidden ? "1" : "0",
            });
            ClearCacheListContracts();
        }

        /// <summary>
        /// Выписка по счёту за период: операции от новых к старым и остатки на начало и конец
        /// </summary>
        public static async Task<AccountStatementData> GetAccountStatement(int contractId, int take, int skip, PeriodAccountStatementTypes periodType, DateTime begin, DateTime end)
        {
            return new AccountStatementData(await PostAsync("api/contract/statement", new JObject
            {
                ["ContractId"] = contractId,
                ["Take"] = take,
                ["Skip"] = skip,
                ["PeriodType"] = (int)periodType,
                ["DateBegin"] = begin,
                ["DateEnd"] = end,
            }));
        }

        /// <summary>
        /// Выписка по счёту за период файлом PDF
        /// </summary>
        public static async Task<PdfData> GetAccountStatementFileAsync(int contractId, DateTime begin, DateTime end)
        {
            return new PdfData(await PostAsync("api/contract/statement/file", new JObject { ["ContractId"] = contractId, ["DateBegin"] = begin, ["DateEnd"] = end }));
        }

        /// <summary>
        /// Реквизиты счёта; кешируются на CacheAccountDetailTime секунд
        /// </summary>
        public static async Task<AccountDetailData> GetAccountDetailAsync(int contractId)
        {
            if (_accountDetails.TryGetValue(contractId, out var cached) && IsFresh(cached.Time, CacheAccountDetailTime))
                return cached.Data;

            var detail = new AccountDetailData(await PostAsync("api/contract/details", new JObject { ["Id"] = contractId }));
            _accountDetails[contractId] = (DateTime.Now, detail);
            return detail;
        }

        /// <summary>
        /// График платежей по кредиту
        /// </summary>
        public static async Task<CreditScheduleData> GetCreditScheduleAsync(int contractId)
        {
            return new CreditScheduleData(await PostAsync("api/contract/schedule", new JObject { ["Id"] = contractId }));
        }

        /// <summary>
        /// Прогноз доходности вклада по месяцам
        /// </summary>
        public static async Task<ContractForecastData> GetContractForecastAsync(int contractId)
        {
            return new ContractForecastData(await PostAsync("api/contract/forecast", new JObject { ["Id"] = contractId }));
        }
    }
}
