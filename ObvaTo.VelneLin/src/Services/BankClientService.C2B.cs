/*
 * Handles Faster Payments System (SBP) customer-to-business links and the account bindings behind
 * merchant subscriptions. TryProcessPayload accepts a link and pushes a lookup view model. That
 * model's Lookup callback asks the server about the link through LookupAsync and swaps itself for
 * a page chosen from the reply: a final page for an existing binding, a binding page for a
 * subscription link, or a payment operation page. C2BBindings lists, sets, updates and deletes
 * bindings. Its three changing calls share one operation code, and the added "action" property
 * tells the steps apart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.ViewModels;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// СБП C2B: оплата по QR-коду или ссылке и привязки счёта к подпискам магазинов
    /// </summary>
    public static partial class BankClientService
    {
        public static class C2B
        {
            /// <summary>
            /// Тип ссылки СБП для привязки счёта (подписки)
            /// </summary>
            public const string SubscriptionType = "03";

            /// <summary>
            /// Ссылка СБП (qr.nspk.ru, sub.nspk.ru) открывает страницу запроса сведений; по ответу
            /// сервера она сменяется оплатой, привязкой счёта или сообщением о существующей привязке.
            /// Любая другая ссылка не обрабатывается (false).
            /// </summary>
            public static async Task<bool> TryProcessPayload<TView, TVm>(INavigation navigation, Uri uri, TVm viewModel,
                Func<int, CatalogData, Dictionary<string, string>, Page> createOperationPage,
                Func<Dictionary<string, string>, Page> createBindingPage,
                Func<string, string, string, Page> createDuplicateFinalPage)
                where TView : Page, new()
                where TVm : SbpGetUidInfoBaseViewModel, IViewModel<TView>
            {
                // The host match ignores case. A null uri or any other host returns false before
                // anything is pushed.
                if (uri == null || !(uri.Host.Equals("qr.nspk.ru", StringComparison.OrdinalIgnoreCase) || uri.Host.Equals("sub.nspk.ru", StringComparison.OrdinalIgnoreCase)))
                    return false;

                // The service is rooted at the caller's navigation so that it can later remove the
                // lookup view model it pushes.
                var navigationService = new FsBaseNavigationService();
                navigationService.SetRoot(navigation);
                // The callback is only stored here, not run. TryProcessPayload returns true once
                // the view model is pushed, whatever the lookup later finds.
                viewModel.Lookup = async () =>
                {
                    var data = await LookupAsync(uri);
                    // A missing key leaves the value null, and that null matches neither "1" nor
                    // SubscriptionType.
                    data.TryGetValue("qrcType", out var type);
                    data.TryGetValue("bindingExists", out var bindingExists);
                    Page page;
                    // An existing binding is checked first, so a subscription link that is already
                    // bound goes to the final page instead of the binding page.
                    if (bindingExists == "1")
                    {
                        page = createDuplicateFinalPage(data["bindingName"], data["merchantName"], data["subscriptionComment"]);
                    }
                    else if (type == SubscriptionType)
                    {
                        page = createBindingPage(data);
                    }
                    else
                    {
                        // The SBP C2B code serves both as the numeric operation id and as the key
                        // for the respondent info, which is cached by GetRespondentInfoAsync.
                        var code = ApiState.OperationCodeOfSbpC2B;
                        page = createOperationPage(int.Parse(code), await GetRespondentInfoAsync(code), data);
                    }

                    // The result page is pushed before the lookup page is removed, so the result
                    // takes the lookup page's place on the stack.
                    await navigation.PushAsync(page, false);
                    navigationService.Remove(viewModel);
                };
                await navigationService.PushAsync(viewModel);
                return true;
            }

            /// <summary>
            /// Сведения сервера о платеже или подписке по ссылке: пересчёт формы C2B по полю qrcLink
            /// </summary>
            internal static async Task<Dictionary<string, string>> LookupAsync(Uri uri)
            {
                // AssignProperty names the changed field, so the server recalculates the C2B form
                // from the link alone.
                var request = new OperationRequestData { RespondentCode = ApiState.OperationCodeOfSbpC2B, AssignProperty = "qrcLink" };
                request.SetProperty("qrcLink", uri.ToString(), DeclarationPropertiesTypes.String);
                var response = await AssignOperationSendAsync(request);
                var data = new Dictionary<string, string>();
                // Keys and Values are parallel lists read by the same index. If a key repeats, the
                // later value overwrites the earlier one.
                for (int i = 0; i < response.Keys.Count; i++)
                    data[response.Keys[i]] = response.Values[i];
                return data;
            }
        }

        /// <summary>
        /// Привязка счёта к подписке магазина
        /// </summary>
        public class C2BBindingData
        {
            public string Binding;
            public string Name;
            public string MerchantName;
            public string MerchantInfo;
            public string Contract;
            public decimal? MaxSum;

            public C2BBindingData()
            {
            }

            /// <summary>
            /// Keys missing from src leave their fields null. MaxSum is set only when the text
            /// parses with the invariant culture: "1500.50" gives 1500.50, and "abc" leaves it
            /// null.
            /// </summary>
            public C2BBindingData(Dictionary<string, string> src)
            {
                src.TryGetValue("Binding", out Binding);
                src.TryGetValue("Name", out Name);
                src.TryGetValue("MerchantName", out MerchantName);
                src.TryGetValue("MerchantInfo", out MerchantInfo);
                src.TryGetValue("Contract", out Contract);
                if (src.TryGetValue("MaxSum", out var maxSum) && decimal.TryParse(maxSum, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                    MaxSum = value;
            }
        }

        public static class C2BBindings
        {
            public static async Task<IEnumerable<C2BBindingData>> GetC2BBindings()
            {
                // The request carries no properties. Each returned list object becomes one
                // binding.
                var result = await SendOperationAsync(ApiState.OperationCodeOfGetSbpC2BBindings, "execute", null);
                // ToList runs the conversion now, so the caller gets a fixed list.
                return result.ListObjects.Select(b => new C2BBindingData(b)).ToList();
            }

            /// <summary>
            /// Согласие (accept) или отказ по запросу привязки sbpOperationId
            /// </summary>
            public static async Task SetC2BBinding(string sbpOperationId, bool accept, bool enableSbpIn, decimal? maxSum, string contractRefId,
                string name, string merchantName, string merchantInfo, string legalName)
            {
                // Null arguments are sent as empty strings. maxSum is formatted with the invariant
                // culture, so 1500.5m is sent as "1500.5".
                await SendBindingAsync("set", new Dictionary<string, string>
                {
                    ["sbpID"] = sbpOperationId ?? string.Empty,
                    ["accept"] = ToFlag(accept),
                    ["enableSbpIn"] = ToFlag(enableSbpIn),
                    ["maxSum"] = maxSum?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                    ["contract"] = contractRefId ?? string.Empty,
                    ["name"] = name ?? string.Empty,
                    ["merchantName"] = merchantName ?? string.Empty,
                    ["merchantInfo"] = merchantInfo ?? string.Empty,
                    ["legalName"] = legalName ?? string.Empty,
                });
            }

            public static async Task UpdateC2BBinding(string binding, string contractRefId, string name, decimal? maxSum, string merchantInfo)
            {
                // Unlike the other fields, binding is sent without a null default.
                await SendBindingAsync("update", new Dictionary<string, string>
                {
                    ["binding"] = binding,
                    ["contract"] = contractRefId ?? string.Empty,
                    ["name"] = name ?? string.Empty,
                    ["maxSum"] = maxSum?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                    ["merchantInfo"] = merchantInfo ?? string.Empty,
                });
            }

            public static async Task DeleteC2BBinding(string binding)
            {
                await SendBindingAsync("delete", new Dictionary<string, string> { ["binding"] = binding });
            }

            private static Task<OperationRequestData> SendBindingAsync(string action, Dictionary<string, string> properties)
            {
                // The action is written into the caller's dictionary and replaces any "action" key
                // already there.
                properties["action"] = action;
                return SendOperationAsync(ApiState.OperationCodeOfSetSbpC2BBinding, "execute", properties);
            }
        }
    }
}
