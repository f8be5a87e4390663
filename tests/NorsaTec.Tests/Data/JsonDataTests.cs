/*
 * Checks the data layer's JSON helpers against hand-written server replies. It covers
 * GetOrDefault's fallbacks and conversions, path lookups with SelectObject and SelectObjects, and
 * the ContractData constructor that reads a whole contract. Json.NET's JObject.Parse accepts the
 * single-quoted literals used here.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Data;
using Xunit;

namespace NorsaTec.Tests.Data
{
    /// <summary>
    /// The rules the data layer rests on: reading server JSON through GetOrDefault/SelectObject(s).
    /// </summary>
    public class JsonDataTests
    {
        [Fact]
        public void GetOrDefault_MissingNullAndConvertedValues()
        {
            var src = JObject.Parse("{ 'Rest': null, 'Id': 7, 'Alias': 'Зарплатный', 'SuggestPushPeriod': 30, 'Count': 'abc' }");

            // The six assertions pin down these rules: a missing key gives the default. A JSON
            // null gives null when the requested type is nullable, and the default otherwise. A
            // number requested as a string gives its text. A string that cannot be converted gives
            // the default instead of throwing.
            Assert.Equal(-1, src.GetOrDefault("Missing", -1));
            Assert.Null(src.GetOrDefault<decimal?>("Rest", 5m));
            Assert.Equal(5m, src.GetOrDefault("Rest", 5m));
            Assert.Equal("30", src.GetOrDefault("SuggestPushPeriod", string.Empty));
            Assert.Equal(7, src.GetOrDefault("Id", 0));
            Assert.Equal(3, src.GetOrDefault("Count", 3));
        }

        [Fact]
        public void SelectObject_FollowsDottedPathsAndNumberedChildren()
        {
            var src = JObject.Parse(@"{ 'Data': { 'InnerData': { 'Data': {
                '0': { 'Properties': { 'Name': 'first' } },
                '1': { 'Properties': { 'Name': 'second' } },
                '3': { 'Properties': { 'Name': 'after a gap' } } } } } }");

            // A leading "$." is accepted. Numbers in the path name object keys rather than array
            // indexes, so 1 finds the key '1'.
            Assert.Equal("second", src.SelectObject("$.Data.InnerData.Data.1.Properties").GetOrDefault("Name", string.Empty));
            // The keys jump from 1 to 3, so key 2 does not exist and the lookup gives null rather
            // than the next child.
            Assert.Null(src.SelectObject("Data.InnerData.Data.2.Properties"));
            // Name holds a string rather than an object, so a path that ends on it gives null.
            Assert.Null(src.SelectObject("Data.InnerData.Data.0.Properties.Name"));

            var children = src.SelectObjects("Data.InnerData.Data").ToList();
            // Three numbered children exist, but two are expected: the walk stops at the first
            // missing number, 2, so '3' after the gap is left out.
            Assert.Equal(2, children.Count);
            // A missing path gives null from SelectObjects rather than an empty sequence, so
            // callers must check the result before enumerating it.
            Assert.Null(src.SelectObjects("Data.Missing"));
        }

        [Fact]
        public void ContractData_ParsesCardsAndCustomFields()
        {
            var src = JObject.Parse(@"{
                'Id': 12, 'ReferenceId': 'C-12', 'Alias': 'Карта', 'ContractType': 4, 'CurrencyCharCode': 'RUR',
                'Rest': -200, 'FullLimit': 1000, 'UnusedLimit': 1000, 'NonExecDraftSum': null,
                'DisposableLimit': 1000, 'DisposableLimitProc': 800,
                'CustomFields': '<Fields><Field name=""Tariff"" title=""Тариф"" value=""Базовый""/></Fields>',
                'Cards': [ { 'Id': 5, 'Number': '220000******1234', 'State': 0, 'ReferenceId': 'K-5' },
                           { 'Id': 6, 'Number': '220000******5678', 'State': 0, 'ReferenceId': 'K-6' } ] }");

            var contract = new ContractData(src);

            // ContractType 4 in the input is expected to map to CardAccount.
            Assert.Equal(ContractsTypes.CardAccount, contract.ContractType);
            Assert.Equal(new[] { 5, 6 }, contract.Cards.Select(c => c.Id));
            Assert.Equal("Базовый", contract.CustomFields.Single(f => f.Name == "Tariff").Value);
            // A negative rest is spent credit: the unused limit shrinks and the rest becomes zero.
            Assert.Equal(0m, contract.Rest);
            // Rest -200 against UnusedLimit 1000 gives 1000 - 200 = 800. DisposableLimit 1000 is
            // expected to shrink to the same 800.
            Assert.Equal(800m, contract.UnusedLimit);
            Assert.Equal(800m, contract.DisposableLimit);
        }
    }
}
