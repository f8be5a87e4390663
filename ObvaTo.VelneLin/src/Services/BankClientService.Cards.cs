using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Карты: видимость, псевдоним, выписка, блокировка и ПИН-код
    /// </summary>
    public static partial class BankClientService
    {
        /// <summary>
        /// Скрытие карты (hidden — новое значение CardData.Hidden)
        /// </summary>
        public static async Task SetCardVisibility(int cardId, bool hidden)
        {
            await SendOperationAsync(ApiState.OperationCodeOfSetCardVisibility, "execute", new Dictionary<string, string>
            {
                ["cardId"] = cardId.ToString(),
                ["hidden"] = hidden ? "1" : "0",
            });
            ClearCacheListContracts();
        }

        /// <summary>
        /// Псевдоним карты
        /// </summary>
        public static async Task EditCardAlias(int cardId, string alias)
        {
            await PostAsync("api/card/alias", new JObject { ["Id"] = cardId, ["Alias"] = alias });
            ClearCacheListContracts();
        }

        /// <summary>
        /// Выписка по карте за период (sortType 1 — новые первыми)
        /// </summary>
        public static async Task<CardStatementData> GetCardStatement(int take, int skip, int sortType, DateTime begin, DateTime end, int cardId)
        {
            return new CardStatementData(await PostAsync("api/card/statement", new JObject
            {
                ["CardId"] = cardId,
                ["Take"] = take,
                ["Skip"] = skip,
                ["SortType"] = sortType,
                ["DateBegin"] = begin,
                ["DateEnd"] = end,
            }));
        }

        /// <summary>
        /// Выписка по карте за период файлом PDF
        /// </summary>
        public static async Task<PdfData> GetCardStatementFileAsync(int cardId, DateTime begin, DateTime end)
        {
            return new PdfData(await PostAsync("api/card/statement/file", new JObject { ["CardId"] = cardId, ["DateBegin"] = begin, ["DateEnd"] = end }));
        }

        /// <summary>
        /// Блокировка (block) или разблокировка карты, шаг 1: сервер отправляет код подтверждения
        /// </summary>
        public static Task<OperationRequestData> BlockUnblockCardPrepareOperationSendAsync(string contractReferenceId, string cardReferenceId, bool block)
        {
            return SendOperationAsync(ApiState.OperationCodeOfBlockUnblockCard, "prepare", BlockProperties(contractReferenceId, cardReferenceId, block));
        }

        /// <summary>
        /// Блокировка или разблокировка карты, шаг 2: с кодом подтверждения
        /// </summary>
        public static async Task<OperationRequestData> BlockUnblockCardExecuteOperationSendAsync(string contractReferenceId, string cardReferenceId, bool block, int operationId, string code)
        {
            var result = await SendOperationAsync(ApiState.OperationCodeOfBlockUnblockCard, "execute", BlockProperties(contractReferenceId, cardReferenceId, block), operationId, code);
            ClearCacheListContracts();
            return result;
        }

        private static Dictionary<string, string> BlockProperties(string contractReferenceId, string cardReferenceId, bool block) => new Dictionary<string, string>
        {
            ["contract"] = contractReferenceId,
            ["card"] = cardReferenceId,
            ["block"] = block ? "1" : "0",
        };

        /// <summary>
        /// Смена ПИН-кода карты: без operationId — шаг 1 (код подтверждения и "operationReferenceId"
        /// в ответе), с ним — шаг 2 с кодом и тем же operationReferenceId
        /// </summary>
        public static Task<OperationRequestData> SetCardPinCodeOperationSendAsync(string cardReferenceId, string currentPin, string newPin, int operationId = 0,
            string phone = null, string code = null, string operationReferenceId = null)
        {
            return SendOperationAsync(ApiState.OperationCodeOfChangeCardPin, operationId == 0 ? "prepare" : "execute", new Dictionary<string, string>
            {
                ["card"] = cardReferenceId,
                ["currentPin"] = currentPin,
                ["newPin"] = newPin,
                ["phone"] = phone,
                ["operationReferenceId"] = operationReferenceId,
            }, operationId, code);
        }
    }
}
