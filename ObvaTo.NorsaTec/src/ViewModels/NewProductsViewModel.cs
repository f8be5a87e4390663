/*
 * Loads the bank's product list once, when the view model is created, and splits it two ways. The
 * deposits of every "deposit" product are flattened into DepositsData, and every product that
 * carries catalog data becomes a catalog entry in Products. The indicator covers the whole load.
 * IsDepositsVisible is announced at the end because DepositsData is replaced without a
 * notification.
 */
using ObvaTo.NorsaTec.Views;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Новый продукт: вклады для открытия и продукты-операции из списка продуктов банка
    /// </summary>
    public class NewProductsViewModel : BaseViewModel
    {
        private readonly NewProductsView _page;
        private bool _isViIndicator;

        public NewProductsViewModel(NewProductsView page)
        {
            _page = page;
            Products = new ObservableCollection<ELCatalogViewModel>();
            DepositsData = new List<DepositData>();
            Refresh();
        }

        public ObservableCollection<ELCatalogViewModel> Products { get; }

        /// <summary>
        /// Вклады всех продуктов-вкладов
        /// </summary>
        public List<DepositData> DepositsData { get; private set; }

        public bool IsDepositsVisible => DepositsData.Count > 0;

        public bool IsViIndicator
        {
            get => _isViIndicator;
            set
            {
                if (_isViIndicator != value)
                {
                    _isViIndicator = value;
                    OnPropertyChanged(nameof(IsViIndicator));
                }
            }
        }

        private async void Refresh()
        {
            try
            {
                IsViIndicator = true;
                var products = (await BankClientService.GetProductsAsync()).ToList();
                // For example, two deposit products with three and two deposits give a list of
                // five. A deposit product with no catalog data still contributes its deposits.
                DepositsData = products.Where(p => p.Type == "deposit").SelectMany(p => p.DepositList).ToList();
                // Cleared only after the fetch has succeeded, so a failed load leaves the earlier
                // entries untouched.
                Products.Clear();
                foreach (var product in products.Where(p => p.CatalogData != null))
                {
                    // A respondent product is paid as an operation; a category opens its catalog folder.
                    if (product.Type == "respondent")
                        product.CatalogData.CatalogType = CatalogsTypes.Operation;
                    Products.Add(new ELCatalogViewModel(product.CatalogData));
                }
            }
            catch (Exception exp)
            {
                if (BankClientService.Session.HasAuth)
                    await _page.DisplayAlert(null, exp.GetBaseException().Message, "OK");
            }
            finally
            {
                IsViIndicator = false;
                // Announced even after a failure, in which case DepositsData keeps its earlier
                // list.
                OnPropertyChanged(nameof(IsDepositsVisible));
            }
        }
    }
}
