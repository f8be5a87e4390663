/*
 * Models one account contract as a flat set of public fields filled from a JSON object, and then
 * derives the Calc* balance figures. The JSON constructor reads each property with a fallback and
 * forces the nullable amounts to zero. It then parses an XML string of custom fields, may build
 * CreditRequestData from those fields, adds the cards and runs Calc last, so Calc only ever sees
 * non-null amounts. UpdateFrom copies another instance's values into this one, Calc results
 * included, and merges its cards by Id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class ContractData
    {
        public ContractData()
        {
            Cards = new List<CardData>();
            CustomFields = new List<CustomField>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Cards and CustomFields exist before
        /// fields are parsed and cards added. A null src returns with only those empty lists, and
        /// Calc never runs.
        /// </summary>
        public ContractData(JObject src) : this ()
        {
            if (src == null)
                return;
            // Each read names its own fallback: -1 for Id, string.Empty for text and 0M for most
            // amounts. Flags, dates, ContractType, PenaltyPercSum, SmsPacketId and
            // RestAcntPercents rely on GetOrDefault's own default.
            Id = src.GetOrDefault<int>("Id", -1);
            ReferenceId = src.GetOrDefault<string>("ReferenceId", string.Empty);
            Alias = src.GetOrDefault<string>("Alias", string.Empty);
            Number = src.GetOrDefault<string>("Number", string.Empty);
            MainAccount = src.GetOrDefault<string>("MainAccount", string.Empty);
            CanDeposit = src.GetOrDefault<bool>("CanDeposit");
            CanWithdraw = src.GetOrDefault<bool>("CanWithdraw");
            Capitalization = src.GetOrDefault<bool>("Capitalization");
            ContractTypeName = src.GetOrDefault<string>("ContractTypeName", string.Empty);
            DepositName = src.GetOrDefault<string>("DepositName", string.Empty);
            CurrencyCharCode = src.GetOrDefault<string>("CurrencyCharCode", string.Empty);
            // The raw integer is cast straight to ContractsTypes, so a number with no matching
            // enum member is kept as it is rather than rejected.
            ContractType = (ContractsTypes)src.GetOrDefault<int>("ContractType");
            DateOpen = src.GetOrDefault<DateTime?>("DateOpen");
            DateClose = src.GetOrDefault<DateTime?>("DateClose");
            DateEnd = src.GetOrDefault<DateTime?>("DateEnd");
            DisplayName = src.GetOrDefault<string>("DisplayName", string.Empty);
            Rest = src.GetOrDefault<decimal?>("Rest", 0M);
            PercentRate = src.GetOrDefault<decimal?>("PercentRate", 0M);
            RangeFrom = src.GetOrDefault<DateTime?>("RangeFrom");
            RangeTo = src.GetOrDefault<DateTime?>("RangeTo");
            FullLimit = src.GetOrDefault<decimal?>("FullLimit", 0M);
            UnusedLimit = src.GetOrDefault<decimal?>("UnusedLimit", 0M);
            NonExecDraftSum = src.GetOrDefault<decimal?>("NonExecDraftSum", 0M);
            ArrestSum = src.GetOrDefault<decimal?>("ArrestSum", 0M);
            MinPayDate = src.GetOrDefault<DateTime?>("MinPayDate");
            MinPaySum = src.GetOrDefault<decimal?>("MinPaySum", 0M);
            MinPaySumMain = src.GetOrDefault<decimal?>("MinPaySumMain", 0M);
            MinPaySumPercents = src.GetOrDefault<decimal?>("MinPaySumPercents", 0M);
            OutstandingSum = src.GetOrDefault<decimal?>("OutstandingSum", 0M);
            PenaltySum = src.GetOrDefault<decimal?>("PenaltySum", 0M);
            // Has no 0M fallback and is left out of the null-to-zero block below, so unlike the
            // other amounts it may stay null.
            PenaltyPercSum = src.GetOrDefault<decimal?>("PenaltyPercSum");
            DepositSum = src.GetOrDefault<decimal?>("DepositSum", 0M);
            CanEarlyRepay = src.GetOrDefault<bool>("CanEarlyRepay");
            OutstandingSumMain = src.GetOrDefault<decimal?>("OutstandingSumMain", 0M);
            OutstandingSumPrc = src.GetOrDefault<decimal?>("OutstandingSumPrc", 0M);
            DisposableLimit = src.GetOrDefault<decimal?>("DisposableLimit", 0M);
            DisposableLimitProc = src.GetOrDefault<decimal?>("DisposableLimitProc", 0M);
            GraceSum = src.GetOrDefault<decimal?>("GraceSum", 0M);
            GraceOutstandingDate = src.GetOrDefault<DateTime?>("GraceOutstandingDate");
            GraceRepaidSum = src.GetOrDefault<decimal?>("GraceRepaidSum", 0M);
            GraceEndDate = src.GetOrDefault<DateTime?>("GraceEndDate");
            MinPayRepaidSum = src.GetOrDefault<decimal?>("MinPayRepaidSum", 0M);
            PayPercentsPeriod = src.GetOrDefault<string>("PayPercentsPeriod", string.Empty);
            IncomeSum = src.GetOrDefault<decimal?>("IncomeSum", 0M);
            FutureIncomeSum = src.GetOrDefault<decimal?>("FutureIncomeSum", 0M);
            OverdraftOpenDate = src.GetOrDefault<DateTime?>("OverdraftOpenDate");
            OverdraftCloseDate = src.GetOrDefault<DateTime?>("OverdraftCloseDate");
            OverdraftEndLimitDate = src.GetOrDefault<DateTime?>("OverdraftEndLimitDate");
            OverdraftExpirationDate = src.GetOrDefault<DateTime?>("OverdraftExpirationDate");
            RemCanDeposit = src.GetOrDefault<string>("RemCanDeposit", string.Empty);
            RemCanWithdraw = src.GetOrDefault<string>("RemCanWithdraw", string.Empty);
            MinDepositRest = src.GetOrDefault<decimal?>("MinDepositRest", 0M);
            PercOnMainSum = src.GetOrDefault<decimal?>("PercOnMainSum", 0M);
            OutPercOnMainSum = src.GetOrDefault<decimal?>("OutPercOnMainSum", 0M);
            PercChargeDate = src.GetOrDefault<DateTime?>("PercChargeDate");
            LinkedDepositNum = src.GetOrDefault<string>("LinkedDepositNum", string.Empty);
            LinkedDepositAccountNum = src.GetOrDefault<string>("LinkedDepositAccountNum", string.Empty);
            Hidden = src.GetOrDefault<bool>("Hidden");
            Guarantor = src.GetOrDefault<string>("Guarantor", string.Empty);
            DateInsurance = src.GetOrDefault<DateTime?>("DateInsurance");
            AmountInsurance = src.GetOrDefault<decimal?>("AmountInsurance", 0M);
            SmsPacketId = src.GetOrDefault<int?>("SmsPacketId");
            DebitHold = src.GetOrDefault<decimal?>("DebitHold", 0M);
            Pledge = src.GetOrDefault<string>("Pledge", string.Empty);
            RestAcntPercents = src.GetOrDefault<decimal>("RestAcntPercents");
            // Every nullable amount read above except PenaltyPercSum is forced to zero here. Calc
            // dereferences Rest, FullLimit, UnusedLimit, NonExecDraftSum and DisposableLimit with
            // .Value and would throw InvalidOperationException on a null.
            if (Rest == null)
                Rest = 0.0M;
            if (PercentRate == null)
                PercentRate = 0;
            if (FullLimit == null)
                FullLimit = 0;
            if (UnusedLimit == null)
                UnusedLimit = 0;
            if (NonExecDraftSum == null)
                NonExecDraftSum = 0;
            if (ArrestSum == null)
                ArrestSum = 0;
            if (MinPaySum == null)
                MinPaySum = 0;
            if (MinPaySumMain == null)
                MinPaySumMain = 0;
            if (MinPaySumPercents == null)
                MinPaySumPercents = 0;
            if (OutstandingSum == null)
                OutstandingSum = 0;
            if (PenaltySum == null)
                PenaltySum = 0;
            if (DepositSum == null)
                DepositSum = 0;
            if (OutstandingSumMain == null)
                OutstandingSumMain = 0;
            if (OutstandingSumPrc == null)
                OutstandingSumPrc = 0;
            if (DisposableLimit == null)
                DisposableLimit = 0;
            if (DisposableLimitProc == null)
                DisposableLimitProc = 0;
            if (GraceSum == null)
                GraceSum = 0;
            if (GraceRepaidSum == null)
                GraceRepaidSum = 0.0M;
            if (MinPayRepaidSum == null)
                MinPayRepaidSum = 0;
            if (IncomeSum == null)
                IncomeSum = 0;
            if (FutureIncomeSum == null)
                FutureIncomeSum = 0;
            if (MinDepositRest == null)
                MinDepositRest = 0;
            if (PercOnMainSum == null)
                PercOnMainSum = 0;
            if (OutPercOnMainSum == null)
                OutPercOnMainSum = 0;
            if (AmountInsurance == null)
                AmountInsurance = 0;
            if (DebitHold == null)
                DebitHold = 0;
            // An empty or whitespace value skips XML parsing. Malformed XML makes XDocument.Parse
            // throw, which aborts the constructor.
            var customFieldsVal = src.GetOrDefault<string>("CustomFields", string.Empty);
            if(!string.IsNullOrWhiteSpace (customFieldsVal))
            {
                var xdoc = XDocument.Parse (customFieldsVal);
                // Only Field elements directly under a root named Fields are read, in document
                // order. A missing name, title or value attribute is passed as null, and fields
                // with duplicate names are all kept.
                foreach(var xfld in xdoc.Elements ("Fields").Elements ("Field"))
                    CustomFields.Add (new CustomField (xfld.Attribute ("name")?.Value, xfld.Attribute ("title")?.Value, xfld.Attribute ("value")?.Value));
            }
            // Must come after custom-field parsing, because CreditRequestData is built from the
            // CustomFields list. Only credit accounts without an opening date get one; otherwise
            // it stays null.
            if (DateOpen == null && ContractType == ContractsTypes.CreditAccount)
                CreditRequestData = new CreditRequestData(CustomFields);
            // When the Cards node is absent no cards are added, but Calc still runs.
            var jcards = src.SelectObjects("$.Cards");
            if (jcards != null)
                foreach(var jcard in jcards)
                    Cards.Add(new CardData(jcard));
            // Runs last so it sees the zero-normalized amounts. It changes DisposableLimit,
            // UnusedLimit and Rest in place, so the stored values can differ from the raw JSON.
            Calc();
        }

        /// <summary>
        /// Copies src field by field, including its already computed Calc* results, instead of
        /// re-running Calc. ActualDate, LinkedDepositOid, the Person* fields, RestDateTime and
        /// CreditRequestData are not copied and keep their current values. A null src changes
        /// nothing.
        /// </summary>
        public void UpdateFrom(ContractData src)
        {
            if (src == null)
                return;
            Id = src.Id;
            ReferenceId = src.ReferenceId;
            Alias = src.Alias;
            Number = src.Number;
            MainAccount = src.MainAccount;
            CanDeposit = src.CanDeposit;
            CanWithdraw = src.CanWithdraw;
            Capitalization = src.Capitalization;
            ContractTypeName = src.ContractTypeName;
            DepositName = src.DepositName;
            CurrencyCharCode = src.CurrencyCharCode;
            ContractType = src.ContractType;
            DateOpen = src.DateOpen;
            DateClose = src.DateClose;
            DateEnd = src.DateEnd;
            DisplayName = src.DisplayName;
            Rest = src.Rest;
            PercentRate = src.PercentRate;
            RangeFrom = src.RangeFrom;
            RangeTo = src.RangeTo;
            FullLimit = src.FullLimit;
            UnusedLimit = src.UnusedLimit;
            NonExecDraftSum = src.NonExecDraftSum;
            ArrestSum = src.ArrestSum;
            MinPayDate = src.MinPayDate;
            MinPaySum = src.MinPaySum;
            MinPaySumMain = src.MinPaySumMain;
            MinPaySumPercents = src.MinPaySumPercents;
            OutstandingSum = src.OutstandingSum;
            PenaltySum = src.PenaltySum;
            PenaltyPercSum = src.PenaltyPercSum;
            DepositSum = src.DepositSum;
            CanEarlyRepay = src.CanEarlyRepay;
            OutstandingSumMain = src.OutstandingSumMain;
            OutstandingSumPrc = src.OutstandingSumPrc;
            DisposableLimit = src.DisposableLimit;
            DisposableLimitProc = src.DisposableLimitProc;
            GraceSum = src.GraceSum;
            GraceOutstandingDate = src.GraceOutstandingDate;
            GraceRepaidSum = src.GraceRepaidSum;
            GraceEndDate = src.GraceEndDate;
            MinPayRepaidSum = src.MinPayRepaidSum;
            PayPercentsPeriod = src.PayPercentsPeriod;
            IncomeSum = src.IncomeSum;
            FutureIncomeSum = src.FutureIncomeSum;
            OverdraftOpenDate = src.OverdraftOpenDate;
            OverdraftCloseDate = src.OverdraftCloseDate;
            OverdraftEndLimitDate = src.OverdraftEndLimitDate;
            OverdraftExpirationDate = src.OverdraftExpirationDate;
            RemCanDeposit = src.RemCanDeposit;
            RemCanWithdraw = src.RemCanWithdraw;
            MinDepositRest = src.MinDepositRest;
            PercOnMainSum = src.PercOnMainSum;
            OutPercOnMainSum = src.OutPercOnMainSum;
            PercChargeDate = src.PercChargeDate;
            CalcEquity = src.CalcEquity;
            CalcUsedLimit = src.CalcUsedLimit;
            CalcCredit = src.CalcCredit;
            CalcLocked = src.CalcLocked;
            LinkedDepositNum = src.LinkedDepositNum;
            LinkedDepositAccountNum = src.LinkedDepositAccountNum;
            Hidden = src.Hidden;
            Guarantor = src.Guarantor;
            DateInsurance = src.DateInsurance;
            AmountInsurance = src.AmountInsurance;
            SmsPacketId = src.SmsPacketId;
            DebitHold = src.DebitHold;
            Pledge = src.Pledge;
            RestAcntPercents = src.RestAcntPercents;
            // Assigns the list reference, so afterwards both instances share one CustomFields
            // list.
            CustomFields = src.CustomFields;
            // A null or empty src.Cards leaves the current cards untouched, and this merge never
            // removes a card.
            if (src.Cards == null || src.Cards.Count == 0)
                return;
            foreach(var srcCard in src.Cards)
            {
                // Cards are matched by Id. A match gets only CardState and Alias updated; an
                // unmatched src card instance is added as it is and is then shared with src.
                // Example: current cards {1,2} and src cards {2,3} give {1,2,3}, with card 2
                // refreshed.
                var curCard = Cards.Find(x => x.Id == srcCard.Id);
                if (curCard != null)
                {
                    curCard.CardState = srcCard.CardState;
                    curCard.Alias = srcCard.Alias;
                }
                else
                    Cards.Add(srcCard);
            }
        }

        /// <summary>
        /// Recomputed on every read. For example, "usd" gives "$", an unknown code comes back
        /// uppercased and an empty code gives an empty string.
        /// </summary>
        public string CurrencySymbol => CurrencyCharCodeToSymbol(CurrencyCharCode);

        /// <summary>
        /// Linear scan that returns the first field whose Name equals name exactly
        /// (case-sensitive), or null when none matches. With duplicate names, later entries are
        /// never returned.
        /// </summary>
        public CustomField GetCustomField(string name)
        {
            foreach(var fld in CustomFields)
            {
                if (fld.Name == name)
                    return fld;
            }
            return null;
        }

        /// <summary>
        /// ActualDate, LinkedDepositOid, the Person* fields and RestDateTime are neither read from
        /// JSON nor copied by UpdateFrom.
        /// </summary>
        public string ActualDate;
        public string Alias;
        public bool CanDeposit;
        public string RemCanDeposit;
        public bool CanEarlyRepay;
        public bool CanWithdraw;
        public string RemCanWithdraw;
        public bool Capitalization;
        public List<CardData> Cards;
        public ContractsTypes ContractType;
        public string ContractTypeName;
        public string CurrencyCharCode;
        /// <summary>
        /// Exact, case-sensitive comparison with "RUR" alone: "RUB", "810", "rur" or an empty code
        /// all yield true.
        /// </summary>
        public bool CurrencyAccount => CurrencyCharCode != "RUR";
        public DateTime? DateClose;
        public DateTime? DateEnd;
        public DateTime? DateOpen;
        public string DepositName;
        public decimal? DepositSum;
        public string DisplayName;
        public decimal? DisposableLimit;
        public decimal? DisposableLimitProc;
        public decimal? FullLimit;
        public decimal? FutureIncomeSum;
        public DateTime? GraceEndDate;
        public DateTime? GraceOutstandingDate;
        public decimal? GraceRepaidSum;
        public decimal? GraceSum;
        public int? Id;
        public decimal? IncomeSum;
        public string LinkedDepositAccountNum;
        public string LinkedDepositNum;
        public string LinkedDepositOid;
        public string MainAccount;
        public DateTime? MinPayDate;
        public decimal? MinPayRepaidSum;
        public decimal? MinPaySum;
        public decimal? MinPaySumMain;
        public decimal? MinPaySumPercents;
        public decimal? NonExecDraftSum;
        public decimal? ArrestSum;
        public string Number;
        public decimal? OutstandingSum;
        public decimal? OutstandingSumMain;
        public decimal? OutstandingSumPrc;
        public DateTime? OverdraftCloseDate;
        public DateTime? OverdraftOpenDate;
        public DateTime? OverdraftEndLimitDate;
        public DateTime? OverdraftExpirationDate;
        public string PayPercentsPeriod;
        public decimal? PenaltySum;
        public decimal? PenaltyPercSum;
        public decimal? PercentRate;
        public int? PersonId;
        public string PersonName;
        public string PersonSecondname;
        public string PersonSurname;
        public DateTime? RangeFrom;
        public DateTime? RangeTo;
        public string ReferenceId;
        public decimal? Rest;
        public DateTime? RestDateTime;
        public decimal? UnusedLimit;
        public decimal? MinDepositRest; //минимальный остаток
        public decimal? PercOnMainSum; //начисленные проценты на основной сумме
        public decimal? OutPercOnMainSum; //начисленные срочные проценты на основной сумме
        public DateTime? PercChargeDate; //дата начисления процентов
        public bool Hidden;
        public string Guarantor;
        public DateTime? DateInsurance;
        public decimal? AmountInsurance;
        public int? SmsPacketId;
        public decimal? DebitHold;
        public string Pledge;
        public decimal RestAcntPercents;
        public List<CustomField> CustomFields;
        public CreditRequestData CreditRequestData;


        /// <summary>
        /// Set by Calc and copied by UpdateFrom; zero otherwise. Calc nets CalcEquity and
        /// CalcUsedLimit against each other, so at most one of them ends positive.
        /// </summary>
        public decimal CalcEquity;
        public decimal CalcCredit;
        public decimal CalcUsedLimit; // Используемый лимит
        public decimal CalcLocked; // Заблокированные средства

        /// <summary>
        /// Order matters: DisposableLimit is reduced first, then a negative Rest is moved into
        /// UnusedLimit, and only after that are equity, used limit, credit and locked amounts
        /// derived from the adjusted values.
        /// </summary>
        private void Calc()
        {
            // Card accounts take the smaller of DisposableLimit and DisposableLimitProc before
            // subtracting pending drafts: 1000 and 800 with NonExecDraftSum 50 give 750. Other
            // types just subtract, so 1000 - 50 = 950.
            if (ContractType == ContractsTypes.CardAccount)
                DisposableLimit = (DisposableLimit < DisposableLimitProc? DisposableLimit: DisposableLimitProc) - NonExecDraftSum.Value;
            else
                DisposableLimit -= NonExecDraftSum.Value;

            // A negative Rest counts as spent limit: Rest -200 with UnusedLimit 1000 leaves
            // UnusedLimit 800 and Rest 0. Rest is therefore never negative after Calc.
            if (Rest.Value < 0)
            {
                UnusedLimit += Rest.Value;
                Rest = 0;
            }

            // CalcEquity goes negative when pending drafts exceed Rest. CalcUsedLimit goes
            // negative when UnusedLimit exceeds FullLimit.
            CalcEquity = Rest.Value - NonExecDraftSum.Value;
            CalcUsedLimit = FullLimit.Value - UnusedLimit.Value;

            // Netting runs only when both values are positive. With Rest 300, FullLimit 1000 and
            // UnusedLimit 900, the used 100 is covered, giving CalcEquity 200 and CalcUsedLimit 0.
            // With UnusedLimit 500 instead, used 500 minus equity 300 gives CalcUsedLimit 200 and
            // CalcEquity 0. Equal values take the else branch and zero both.
            if(CalcUsedLimit > 0 && CalcEquity > 0)
            {
                if (CalcUsedLimit - CalcEquity < 0)
                {
                    CalcEquity -= CalcUsedLimit;
                    CalcUsedLimit = 0.0M;
                }
                else
                {
                    CalcUsedLimit -= CalcEquity;
                    CalcEquity = 0.0M;
                }
            }
            // Only the lower bound is clamped. FullLimit 1000 with UnusedLimit 1200 gives
            // CalcUsedLimit -200 and CalcCredit 1200.
            CalcCredit = FullLimit.Value - CalcUsedLimit;
            if (CalcCredit < 0)
                CalcCredit = 0;
            // Without a limit, the credit term is left out. Continuing the card example (Rest 0
            // after absorbing -200, FullLimit 1000, UnusedLimit 800): CalcUsedLimit is 200,
            // CalcCredit is 800, and CalcLocked = 0 + 800 - 750 = 50.
            if(FullLimit > 0)
                CalcLocked = Rest.Value + CalcCredit - DisposableLimit.Value;
            else
                CalcLocked = Rest.Value - DisposableLimit.Value;
        }

        /// <summary>
        /// Maps a letter code, ISO numeric code or entity text to one display symbol. Matching uses
        /// charCode.ToUpper(), which follows the current culture. Null or whitespace input returns
        /// an empty string, and any unlisted code is returned uppercased, so "gbp" gives "GBP".
        /// </summary>
        public static string CurrencyCharCodeToSymbol (string charCode)
        {
            string result = string.Empty;
            if(!string.IsNullOrWhiteSpace (charCode))
            {
                switch(charCode.ToUpper ())
                {
                    case "RUR":
                    case "RUB":
                    case "810":
                    case "&#8381;":
                        result = "₽";
                        break;
                    case "USD":
                    case "840":
                    case "$":
                        result = "$";
                        break;
                    case "EUR":
                    case "978":
                    case "&#8364;":
                        result = "€";
                        break;
                    case "CNY":
                    case "156":
                        result = "¥";
                        break;
                    case "756":
                    case "CHF":
                    case "&#8355;":
                        result = "₣";
                        break;
                    default:
                        result = charCode.ToUpper ();
                        break;
                }
            }
            return result;
        }
    }
}
