/*
 * Presents one credit contract, read from ElData.Data, to a bound view as formatted strings and as
 * raw nullable decimals. Many string properties format the same field that their Sum-prefixed twin
 * returns unformatted. Debt totals add the outstanding and penalty sums, with null read as zero.
 * UpdateView refreshes the base state and then raises change notifications so bindings read the
 * getters again. Every getter reads ElData on each call, so nothing is cached here.
 */
using System;
using ObvaTo.VelneLin;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class CreditContractViewModel : BaseContractViewModel
    {
        public CreditContractViewModel(IBaseViewModelPage page, ELContractViewModel data)
            : base(page, data)
        {
        }

        public bool IsViDebtForm
        {
            get
            {
                // The debt form applies only to an open contract, one with no close date, that
                // still owes a positive amount; a null outstanding sum counts as 0, so it yields
                // false.
                if ((ElData.Data.OutstandingSum ?? 0) > 0 && !ElData.Data.DateClose.HasValue)
                    return true;

                return false;
            }
        }

        public string DisplayName
        {
            get { return ElData.Data.DisplayName; }
        }

        public string DepositSum
        {
            get { return ElData.Data.DepositSum.SumFormat(); }
        }

        public decimal? SumDepositSum
        {
            get { return ElData.Data.DepositSum; }
        }

        public string PercentRate
        {
            get { return ElData.Data.PercentRate.SumFormat() + " %"; }
        }

        public string CreditPeriod
        {
            get
            {
                // If either date is missing, an empty string is returned, so the .Value read below
                // is reached only when both dates exist.
                if (!ElData.Data.DateEnd.HasValue || !ElData.Data.DateOpen.HasValue)
                    return string.Empty;

                TimeSpan? timeSpan = ElData.Data.DateEnd - ElData.Data.DateOpen;
                // Months are approximated as whole days divided by 30 using integer division; for
                // example, 365 days gives 12 and 59 days gives 1.
                return ((int)(timeSpan.Value.Days / 30)).ToString() + " мес.";
            }
        }

        public string EarlyRepayment
        {
            get
            {
                // The flag alone chooses between the two fixed Russian labels.
                if (ElData.Data.CanEarlyRepay)
                {
                    return "Возможно";
                }
                return "Невозможно";
            }
        }

        public string MinPaySum
        {
            get { return ElData.Data.MinPaySum.SumFormat(); }
        }

        public decimal? SumMinPaySum
        {
            get { return ElData.Data.MinPaySum; }
        }

        public string MinPayDate
        {
            get { return ElData.Data.MinPayDate.DtFormat(); }
        }

        public string LinkAccount
        {
            get { return ElData.Data.LinkedDepositAccountNum; }
        }

        public decimal? SumLinkRest
        {
            get { return ElData.Data.DepositSum; }
        }

        public decimal SumPaySum
        {
            get { return ElData.SumPaySum; }
        }

        public string Debt
        {
            // Outstanding and penalty are summed after replacing nulls with 0; for example, 1000
            // outstanding and a null penalty formats 1000.
            get { return ((ElData.Data.OutstandingSum ?? 0) + (ElData.Data.PenaltySum ?? 0)).SumFormat(); }
        }

        public decimal? SumDebt
        {
            // This is the same total as Debt but unformatted, and it is never null because both
            // operands are coalesced.
            get { return (ElData.Data.OutstandingSum ?? 0) + (ElData.Data.PenaltySum ?? 0); }
        }

        public string MainDebt
        {
            get { return ElData.Data.OutstandingSumMain.SumFormat(); }
        }

        public decimal? SumMainDebt
        {
            get { return ElData.Data.OutstandingSumMain; }
        }

        public string Percents
        {
            get { return ElData.Data.OutstandingSumPrc.SumFormat(); }
        }

        public decimal? SumPercents
        {
            get { return ElData.Data.OutstandingSumPrc; }
        }

        public string PenaltySum
        {
            get { return ElData.Data.PenaltySum.SumFormat(); }
        }

        public decimal? SumPenaltySum
        {
            get { return ElData.Data.PenaltySum; }
        }

        /// <summary>
        /// base.UpdateView runs first, and then PropertyChanged is raised for each name listed so
        /// bound controls re-query those getters.
        /// </summary>
        protected override void UpdateView()
        {
            base.UpdateView();
            OnPropertyChanged(nameof(IsViDebtForm));
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(DepositSum));
            OnPropertyChanged(nameof(SumDepositSum));
            OnPropertyChanged(nameof(PercentRate));
            OnPropertyChanged(nameof(CreditPeriod));
            OnPropertyChanged(nameof(EarlyRepayment));
            OnPropertyChanged(nameof(SumMinPaySum));
            OnPropertyChanged(nameof(SumDebt));
            OnPropertyChanged(nameof(SumMainDebt));
            OnPropertyChanged(nameof(SumPercents));
            OnPropertyChanged(nameof(SumPenaltySum));
            OnPropertyChanged(nameof(SumLinkRest));
            OnPropertyChanged(nameof(LinkAccount));
            OnPropertyChanged(nameof(SumPaySum));
        }

        /// <summary>
        /// These currency properties pass a raw sum to the base AddCurrencySymbol helper each time
        /// they are read.
        /// </summary>
        public string SumRestWithCurrence
        {
            get { return AddCurrencySymbol(SumRest); }
        }

        public string SumLinkRestWithCurrence
        {
            get { return AddCurrencySymbol(SumLinkRest); }
        }

        public string SumMinPaySumWithCurrence
        {
            get { return AddCurrencySymbol(SumMinPaySum); }
        }

        public string SumMainDebtWithCurrence
        {
            get { return AddCurrencySymbol(SumMainDebt); }
        }

        public string SumPercentsWithCurrence
        {
            get { return AddCurrencySymbol(SumPercents); }
        }

        public string SumPenaltySumWithCurrence
        {
            get { return AddCurrencySymbol(SumPenaltySum); }
        }

        public string SumPaySumCurrence
        {
            // SumPaySum is a non-nullable decimal taken from ElData itself rather than from
            // ElData.Data.
            get { return AddCurrencySymbol(SumPaySum); }
        }
    }
}
