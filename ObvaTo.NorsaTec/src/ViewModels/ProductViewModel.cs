/*
 * Wraps one DepositData product for display. Each deposit kind becomes a ProductKindViewModel in
 * Deposits, kinds whose key starts with RUB also go into CurrencyDeposits, and one kind is made
 * current. Most read-only properties forward to CurrentDeposit, formatting sums, the rate and the
 * term heading on the way, so each one reflects whatever kind is current when it is read. The
 * CurrentDeposit setter keeps the IsProductSelected flags consistent: it clears the flag on every
 * entry in Deposits and then marks the new kind.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using ObvaTo.VelneLin;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Xamarin.Forms;

    public class ProductViewModel : BaseViewModel
    {
        /// <summary>
        /// Deposits holds every kind in the order DepositKinds enumerates them. CurrencyDeposits
        /// holds only the RUB-keyed kinds, or the first kind alone when there are none.
        /// </summary>
        public ObservableCollection<ProductKindViewModel> Deposits;
        public ObservableCollection<ProductKindViewModel> CurrencyDeposits;
        private ProductKindViewModel _currentDeposit;
        public ProductKindViewModel CurrentDeposit
        {
            get => _currentDeposit;
            set
            {
                // Assigning the kind that is already current does nothing and touches no flags.
                if (value != _currentDeposit)
                {
                    _currentDeposit = value;
                    foreach (var item in Deposits)                   
                        item.IsProductSelected = false;         
                    _currentDeposit.IsProductSelected = true;
                }
            }
        }
        
        public Dictionary<string, string> InitData => CurrentDeposit.InitData;
        public string Name => CurrentDeposit.Name;
        public string Type => CurrentDeposit.Type;
        /// <summary>
        /// Sums are formatted with SumFormat(2, true). A missing sum, or a null result from
        /// formatting, gives an empty string rather than null, and MaxSum follows the same rule.
        /// </summary>
        public string MinSum => CurrentDeposit.MinSum.HasValue ? CurrentDeposit.MinSum.Value.SumFormat(2, true) ?? string.Empty : string.Empty;
        public string MaxSum => CurrentDeposit.MaxSum.HasValue ? CurrentDeposit.MaxSum.Value.SumFormat(2, true) ?? string.Empty : string.Empty;
        /// <summary>
        /// A percent sign is appended only when RateStr has text; for example, "7.5" becomes
        /// "7.5%".
        /// </summary>
        public string Rate => string.IsNullOrWhiteSpace(CurrentDeposit.RateStr) ? string.Empty : CurrentDeposit.RateStr + "%";
        public string PercenRate => CurrentDeposit.MinGuaranteedRate?.ToString() ?? string.Empty;
        public string Term => CurrentDeposit.Term;

        /// <summary>
        /// Chooses the term heading from TermKind, putting the unit in brackets for day, month or
        /// year. Any other kind gets the heading with no unit.
        /// </summary>
        public string TermTitleText
        {
            get
            {
                switch (CurrentDeposit.TermKind)
                {
                    case ProductTermTypes.Day:
                        return "Срок вклада (дни)";
                    case ProductTermTypes.Month:
                        return "Срок вклада (мес.)";
                    case ProductTermTypes.Year:
                        return "Срок вклада (год)";
                    default:
                        return "Срок вклада";
                }            
            }
        }

        public string Currency => CurrentDeposit.Currency;
        public string CurrencySymbol => CurrentDeposit.CurrencySymbol;
        public string DepReplenishment => CurrentDeposit.DepReplenishment;
        public string ExpOperations => CurrentDeposit.ExpOperations;
        public string InterestPayProc => CurrentDeposit.InterestPayProc;
        public string EarlyDissolution => CurrentDeposit.EarlyDissolution;
        public string EarlyReturnRate => CurrentDeposit.EarlyReturnRate;
        public string InformationExchange => CurrentDeposit.InformationExchange;
        public string OtherConditions => CurrentDeposit.OtherConditions;
        public string ExtendingTerm => CurrentDeposit.ExtendingTerm;
        /// <summary>
        /// The image path is passed through BankClientService.PrepareHttpLink before the view binds
        /// it.
        /// </summary>
        public string Image => BankClientService.PrepareHttpLink(CurrentDeposit.Image);

        public ProductViewModel(DepositData productData)
        {
            this.Deposits = new ObservableCollection<ProductKindViewModel>();
            this.CurrencyDeposits = new ObservableCollection<ProductKindViewModel>();
          
            foreach (var deposit in productData.DepositKinds)
            {
                ProductKindViewModel productKind = new ProductKindViewModel(deposit.Value);
                Deposits.Add(productKind);

                // Only RUB-keyed kinds compete for the initial selection, and the one with the
                // highest Rate wins. On a tie the earlier kind stays, because the comparison is
                // strict: RUB kinds with rates 5, 7, 7 select the second.
                if (deposit.Key.StartsWith("RUB"))
                {
                    CurrencyDeposits.Add(productKind);
                    if (CurrentDeposit == null || deposit.Value.Rate > CurrentDeposit.Rate)
                        this.CurrentDeposit = productKind;
                }
            }
            // With no RUB-keyed kind, the first kind overall becomes current and is the only entry
            // in CurrencyDeposits.
            if (CurrentDeposit == null)
            {
                CurrentDeposit = this.Deposits.FirstOrDefault();
                CurrencyDeposits.Add(CurrentDeposit);
            }

            CurrentDeposit.IsProductSelected = true;
        }
    }

}
