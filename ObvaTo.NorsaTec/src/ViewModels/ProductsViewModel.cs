/*
 * Drives a product list page: each DepositData becomes a ProductViewModel in Products, and the
 * first one becomes SelectedProduct. Most display properties read through
 * SelectedProduct.CurrentDeposit, and changing SelectedProduct raises only SelectedProduct itself.
 * SelectedProductChanged, run by SelectedProductChangedCommand, recomputes the RUB, USD and EUR
 * button colours and enabled flags. It then raises change notifications for the derived properties
 * so the view rereads them. Background colours come from application resources, and each font
 * colour is derived from its background, so setting a colour also raises its font-colour property.
 */
namespace ObvaTo.NorsaTec.ViewModels
{
    using ObvaTo.VelneLin;
    using ObvaTo.VelneLin.Data;
    using ObvaTo.VelneLin.Services;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class ProductsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the three currency buttons (enabled flags and background colours),
        /// all written by SelectedProductChanged.
        /// </summary>
        private ProductViewModel _selectedProduct;
        private bool _isRubButtonEnable;
        private bool _isUsdButtonEnable;
        private bool _isEurButtonEnable;
        private Color _rubColor;
        private Color _usdColor;
        private Color _eurColor;
        private Page _page { get; }

        /// <summary>
        /// Команда при выборе хедера продукта.
        /// </summary>
        public ICommand SelectedProductChangedCommand { get; protected set; }

        public ProductsViewModel(Page page, List<DepositData> productData)
        {
            this._page = page;
            this.Products = new ObservableCollection<ProductViewModel>();
            // SelectedProductChanged reads SelectedProduct as it stands when the command runs, so
            // SelectedProduct must already hold the new product by then.
            this.SelectedProductChangedCommand = new Command(this.SelectedProductChanged);

            foreach (var item in productData)
                this.Products.Add(new ProductViewModel(item));
            // The derived properties below dereference SelectedProduct, so they need at least one
            // entry in productData.
            this.SelectedProduct = this.Products.FirstOrDefault();
        }

        public ObservableCollection<ProductViewModel> Products { get; private set; }
        public ProductViewModel SelectedProduct
        {
            get => this._selectedProduct;
            set
            {
                if (this._selectedProduct != value)
                {
                    this._selectedProduct = value;
                    // Only SelectedProduct is raised here. Caption, MinSum and the other derived
                    // values are refreshed when SelectedProductChanged runs.
                    this.OnPropertyChanged(nameof(SelectedProduct));
                }
            }

        }
        /// <summary>
        /// These forward to SelectedProduct and are raised from SelectedProductChanged.
        /// CurrencyDeposits is the selected product's RUB-keyed list, or its single fallback kind.
        /// </summary>
        public string Caption => SelectedProduct.Name;
        public string MinSum => this.SelectedProduct.MinSum;
        public ObservableCollection<ProductKindViewModel> CurrencyDeposits => this.SelectedProduct.CurrencyDeposits;
        public string PercenRate => SelectedProduct.PercenRate;

        /// <summary>
        /// Uses the same day, month and year mapping as ProductViewModel.TermTitleText, applied to
        /// the selected product's current deposit.
        /// </summary>
        public string TermKindText
        {
            get 
            {
                switch (SelectedProduct.CurrentDeposit.TermKind)              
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

        /// <summary>
        /// Maps the current deposit's currency code to its symbol, and any code not listed gives an
        /// empty string. The symbol is computed here instead of being read from the deposit's own
        /// CurrencySymbol.
        /// </summary>
        public string CurrencySymbol
        {
            get 
            {
                switch (SelectedProduct.CurrentDeposit.Currency)
                {
                    case "RUB":
                        return "₽";
                    case "USD":
                        return "$";
                    case "EUR":
                        return "€";
                    default:
                        return string.Empty;
                }
            }
        }

        public bool IsRubButtonEnable
        {
            get { return _isRubButtonEnable; }

            set
            {
                if (_isRubButtonEnable != value)
                {
                    _isRubButtonEnable = value;
                    OnPropertyChanged("IsRubButtonEnable");
                }
            }
        }
        public bool IsUsdButtonEnable
        {
            get { return _isUsdButtonEnable; }

            set
            {
                if (_isUsdButtonEnable != value)
                {
                    _isUsdButtonEnable = value;
                    OnPropertyChanged("IsUsdButtonEnable");
                }
            }
        }
        public bool IsEurButtonEnable
        {
            get { return _isEurButtonEnable; }

            set
            {
                if (_isEurButtonEnable != value)
                {
                    _isEurButtonEnable = value;
                    OnPropertyChanged("IsEurButtonEnable");
                }
            }
        }
        /// <summary>
        /// Raising RubFontColor together with RubColor makes the text colour follow the background,
        /// since RubFontColor has no setter of its own. UsdColor and EurColor do the same for their
        /// font colours.
        /// </summary>
        public Color RubColor
        {
            get => _rubColor;
            set
            {
                if (_rubColor != value)
                {
                    _rubColor = value;
                    OnPropertyChanged("RubColor");
                    OnPropertyChanged("RubFontColor");

                }
            }
        }
        public Color UsdColor
        {
            get => _usdColor;
            set
            {
                if (_usdColor != value)
                {
                    _usdColor = value;
                    OnPropertyChanged("UsdColor");
                    OnPropertyChanged("UsdFontColor");
                }
            }
        }
        public Color EurColor
        {
            get => _eurColor;
            set
            {
                if (_eurColor != value)
                {
                    _eurColor = value;
                    OnPropertyChanged("EurColor");
                    OnPropertyChanged("EurFontColor");
                }
            }
        }
        /// <summary>
        /// Text is GalbelixWhite on the GalbelixBlue background of the current currency or the
        /// GalbelixMiddleGray background of an unavailable one. It is GalbelixBlue otherwise, which
        /// after SelectedProductChanged means on the SyroraDirtyLightBlue background of an
        /// available but unselected currency.
        /// </summary>
        public Color RubFontColor
        {
            get
            {
                if (RubColor == (Color)Application.Current.Resources["GalbelixBlue"] || RubColor == (Color)Application.Current.Resources["GalbelixMiddleGray"])
                    return (Color)Application.Current.Resources["GalbelixWhite"];
                else
                    return (Color)Application.Current.Resources["GalbelixBlue"];
            }
        }
        /// <summary>
        /// Same rule as RubFontColor, applied to the USD button.
        /// </summary>
        public Color UsdFontColor
        {
            get
            {
                if (UsdColor == (Color)Application.Current.Resources["GalbelixBlue"] || UsdColor == (Color)Application.Current.Resources["GalbelixMiddleGray"])
                    return (Color)Application.Current.Resources["GalbelixWhite"];
                else
                    return (Color)Application.Current.Resources["GalbelixBlue"];
            }
        }
        /// <summary>
        /// Same rule as RubFontColor, applied to the EUR button.
        /// </summary>
        public Color EurFontColor
        {
            get
            {
                if (EurColor == (Color)Application.Current.Resources["GalbelixBlue"] || EurColor == (Color)Application.Current.Resources["GalbelixMiddleGray"])
                    return (Color)Application.Current.Resources["GalbelixWhite"];
                else
                    return (Color)Application.Current.Resources["GalbelixBlue"];
            }
        }
        /// <summary>
        /// Chooses the check icon or the cross icon from the current deposit's replenishment flag.
        /// ExpOperationsImage and EarlyDissolutionImage follow the same pattern for their own
        /// flags.
        /// </summary>
        public string ReplenishmentImage
        {
            get
            {
                if (SelectedProduct.CurrentDeposit.IsReplenishment)
                    return "succes_black.png";
                else
                    return "close.png";
            }      
        }
        public string ExpOperationsImage
        {
            get
            {
                if (SelectedProduct.CurrentDeposit.IsExpOperations)
                 
                    return "succes_black.png";
                else
                    return "close.png";
            }
        }
        public string EarlyDissolutionImage
        {
            get
            {
                if (SelectedProduct.CurrentDeposit.IsEarlyDissolution)
                    return "succes_black.png";
                else
                    return "close.png";
            }
        }

        /// <summary>
        /// Rebuilds the button state in three passes. First it sets every button to
        /// GalbelixMiddleGray and disabled, then it enables and colours SyroraDirtyLightBlue each
        /// currency found among the product's Deposits, and last it colours the current deposit's
        /// currency GalbelixBlue. Example: a product with RUB and USD kinds and a current USD
        /// deposit ends with RUB light blue and enabled, USD blue and enabled, and EUR gray and
        /// disabled.
        /// </summary>
        public void SelectedProductChanged()
        {

            // The reset must come first, so that a currency missing from the new product does not
            // keep the state left by the previous one. The setters skip unchanged values, so only
            // real changes reach the view.
            RubColor = (Color)Application.Current.Resources["GalbelixMiddleGray"];
            EurColor = (Color)Application.Current.Resources["GalbelixMiddleGray"];
            UsdColor = (Color)Application.Current.Resources["GalbelixMiddleGray"];

            IsRubButtonEnable = false;
            IsUsdButtonEnable = false;
            IsEurButtonEnable = false;

            // Currencies other than RUB, USD and EUR are ignored here and leave every button
            // untouched.
            foreach (var item in SelectedProduct.Deposits)
            {
                switch (item.Currency)
                {
                    case "RUB":
                        RubColor = (Color)Application.Current.Resources["SyroraDirtyLightBlue"];
                        IsRubButtonEnable = true;
                        break;
                    case "USD":
                        UsdColor = (Color)Application.Current.Resources["SyroraDirtyLightBlue"];
                        IsUsdButtonEnable = true;
                        break;
                    case "EUR":
                        EurColor = (Color)Application.Current.Resources["SyroraDirtyLightBlue"];
                        IsEurButtonEnable = true;
                        break;
                }
            }

            // This step only recolours the button. ProductViewModel's constructor picks
            // CurrentDeposit from Deposits, so the loop above has already enabled this currency.
            switch (SelectedProduct.CurrentDeposit.Currency)
            {
                case "RUB":
                    RubColor = (Color)Application.Current.Resources["GalbelixBlue"];
                    break;
                case "USD":
                    UsdColor = (Color)Application.Current.Resources["GalbelixBlue"];
                    break;
                case "EUR":
                    EurColor = (Color)Application.Current.Resources["GalbelixBlue"];
                    break;
            }

            // The derived properties have no notifying setters, so the view rereads them only when
            // they are raised here. A derived property left out of this list keeps showing the
            // previous product's value.
            OnPropertyChanged("PercenRate");
            OnPropertyChanged("MinSum");
            OnPropertyChanged("Caption");
            OnPropertyChanged("CurrencySymbol");
            OnPropertyChanged("ReplenishmentImage");
            OnPropertyChanged("ExpOperationsImage");
            OnPropertyChanged("EarlyDissolutionImage");
            OnPropertyChanged("CurrencyDeposits");
            OnPropertyChanged("TermKindText");
        }

    }
}
