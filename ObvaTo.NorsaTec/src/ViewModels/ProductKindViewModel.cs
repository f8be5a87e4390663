/*
 * Presents one deposit variant record to the view. Nearly every property reads through to
 * ProductKindData on each access, so nothing is cached here. The only state of its own is the
 * selection flag, which ProductViewModel sets and the two colour properties read.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using System;
    using Xamarin.Forms;
    using ObvaTo.VelneLin.Data;
    using System.Collections.Generic;

    /// <summary>
    /// Wraps one deposit variant for display and tracks whether it is the chosen one in its
    /// product's list.
    /// </summary>
    public class ProductKindViewModel : BaseViewModel
    {
        /// <summary>
        /// This is a public field rather than a property, so assigning a new record raises no
        /// change notification and bound views keep showing the old values.
        /// </summary>
        public DepositKindData ProductKindData;

        /// <summary>
        /// Starts false; ProductViewModel clears it on every variant before setting it on the
        /// current one, so at most one variant per product is true.
        /// </summary>
        private bool _isProductSelected;
        public bool IsProductSelected
        {
            get => _isProductSelected;
            set
            {
                // Both colour properties depend on the selection flag, so they are raised together
                // with it to refresh bound views.
                if (value != _isProductSelected)
                {
                    _isProductSelected = value;
                    OnPropertyChanged("IsProductSelected");
                    OnPropertyChanged("TermTextColor");
                    OnPropertyChanged("TermBackgroundColor");
                }
            }
        }


        public Color TermTextColor
        {
            get
            {
                // The colours come from application resources; a missing key makes this getter
                // throw when it is read.
                if (IsProductSelected)
                    return (Color)Application.Current.Resources["GalbelixWhite"];
                else
                    return (Color)Application.Current.Resources["GalbelixBlue"];
            }
        }
        /// <summary>
        /// Pairs the opposite way to TermTextColor: a selected variant gets a blue background with
        /// white text, an unselected one a light-blue background with blue text.
        /// </summary>
        public Color TermBackgroundColor
        {
            get
            {
                if (IsProductSelected)
                    return (Color)Application.Current.Resources["GalbelixBlue"];
                else
                    return (Color)Application.Current.Resources["SyroraDirtyLightBlue"];
            }
        }
        public Dictionary<string, string> InitData => ProductKindData.InitData;
        public string Image => ProductKindData.Image;
        public string Name => ProductKindData.Name;
        public string Type => ProductKindData.Type;
        public string ShortName => ProductKindData.ShortName;
        public string Currency => ProductKindData.Currency;
        /// <summary>
        /// Derived from Currency on each read, so it follows any change in the wrapped data.
        /// </summary>
        public string CurrencySymbol => ContractData.CurrencyCharCodeToSymbol(Currency);
        /// <summary>
        /// Nullable values such as OperId, Priority, MinSum and MaxSum pass through unchanged, so
        /// null reaches the caller; ProductViewModel turns a null sum into an empty string.
        /// </summary>
        public int? OperId => ProductKindData.OperId;
        public string InterestPayProc => ProductKindData.InterestPayProc;
        public string ExpOperations => ProductKindData.ExpOperations;
        public string DepReplenishment => ProductKindData.DepReplenishment;
        public string EarlyDissolution => ProductKindData.EarlyDissolution;
        public string OperKey => ProductKindData.OperKey;
        public string DepositID => ProductKindData.DepositID;
        public int? Priority => ProductKindData.Priority;
        public string Term => ProductKindData.Term;
        public ProductTermTypes TermKind => ProductKindData.TermKind;
        /// <summary>
        /// ProductViewModel compares this value to pick the highest-rate RUB variant as the current
        /// one.
        /// </summary>
        public decimal Rate => ProductKindData.Rate;
        public string RateStr => ProductKindData.RateStr;
        public decimal? MinSum => ProductKindData.MinSum;
        public decimal? MaxSum => ProductKindData.MaxSum;
        public string SpecialConditions => ProductKindData.SpecialConditions;
        public string MinGuaranteedRate => ProductKindData.MinGuaranteedRate;
        public string EarlyReturnRate => ProductKindData.EarlyReturnRate;
        public string ExtendingTerm => ProductKindData.ExtendingTerm;
        public string InformationExchange => ProductKindData.InformationExchange;
        public string OtherConditions => ProductKindData.OtherConditions;

        /// <summary>
        /// In ProductsViewModel, each of these flags chooses between two image files for
        /// replenishment, expense operations and early dissolution.
        /// </summary>
        public bool IsReplenishment => ProductKindData.IsReplenishment;
        public bool IsExpOperations => ProductKindData.IsExpOperations;
        public bool IsEarlyDissolution => ProductKindData.IsEarlyDissolution;

        /// <summary>
        /// The argument is stored without a null check; with null, every pass-through property
        /// throws when it is first read.
        /// </summary>
        public ProductKindViewModel(DepositKindData productKindData)
        {
            ProductKindData = productKindData;
        }

    }
}
