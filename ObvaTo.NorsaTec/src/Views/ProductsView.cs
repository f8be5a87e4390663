/*
 * Shows deposit products in a Xamarin.Forms carousel, lets the user step through them, and picks a
 * currency and term for the product on show. The constructor builds the view model from the given
 * deposit data and binds it, so the later handlers read and change ViewModel and its
 * SelectedProduct. Each carousel position change redraws a dot indicator. Currency and term taps
 * set the selected product's current deposit, then call SelectedProductChanged so the view model
 * can refresh.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsView : ContentPage
    {
        public ProductsViewModel ViewModel { get; }

        public ProductsView(List<DepositData> productData)
        {
            InitializeComponent();
            // The view model gets this page as well as the data.
            ViewModel = new ProductsViewModel(this, productData);
            BindingContext = ViewModel;
        }


        async void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void Backward_Clicked(System.Object sender, System.EventArgs e)
        {
            // Keeps Position at zero or above, so a tap on the first item does nothing.
            if (Carousel.Position > 0)
            {
                Carousel.Position -= 1;
            }
        }

        async void Forward_Clicked(System.Object sender, System.EventArgs e)
        {
            // Moves only while a further item exists: with 3 products at Position 2, 3 > 3 fails
            // and the carousel stays on the last item.
            if (ViewModel.Products.Count > Carousel.Position + 1)
            {
                Carousel.Position += 1;
            }
        }

        async void CarouselElementChanged(System.Object sender, System.EventArgs e)
        {
            String correctString = String.Empty;
            if (ViewModel.Products.Count <= 4)
            {
                // Gives one dot per product, filled at Position. Position 1 of 3 pads to "○", then
                // "○●", then "○●○". PadRight leaves a string that is already long enough
                // unchanged.
                CarouselProgress.Text = correctString.PadRight(Carousel.Position, '○').PadRight(Carousel.Position + 1, '●').PadRight(ViewModel.Products.Count, '○');
                CarouselProgressMoreContainer.IsVisible = false;
            }
            else
            {
                CarouselProgressMoreContainer.IsVisible = true;
                // With more than four products, only four dots are drawn. Positions 0 to 3 light
                // their own dot and leave the "more" badge transparent. Position 4 and beyond
                // shows four hollow dots and fills the badge in the "GalbelixBlue" resource
                // colour.
                if (Carousel.Position < 4)
                {
                    CarouselProgress.Text = correctString.PadRight(Carousel.Position, '○').PadRight(Carousel.Position + 1, '●').PadRight(4, '○');
                    CarouselProgressMoreContainer.BackgroundColor = Color.Transparent;
                    CarouselProgressMoreText.TextColor = (Color)Application.Current.Resources["GalbelixBlue"];
                }
                else
                {
                    CarouselProgressMoreContainer.BackgroundColor = (Color)Application.Current.Resources["GalbelixBlue"];
                    CarouselProgressMoreText.TextColor = (Color)Application.Current.Resources["GalbelixWhite"];
                    CarouselProgress.Text = correctString.PadRight(4, '○');
                }
            }


        }

        async void OpenNewProduct_Clicked(System.Object sender, System.EventArgs e)
        {
            // The second argument turns off the push animation.
            await Navigation.PushAsync(new ProductInfoView(ViewModel.SelectedProduct), false);
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == "iOS")
            {
                // Uses the iOS safe-area insets as padding but zeroes the bottom inset, so content
                // reaches the bottom edge.
                var safeAreaInsets = Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                safeAreaInsets.Bottom = 0;
                Padding = safeAreaInsets;
            }

        }

        void Rub_Tapped(System.Object sender, System.EventArgs e)
        {
            // Ignored while the view model has the rouble button disabled.
            if (!ViewModel.IsRubButtonEnable)
            {
                return;
            }

            // Rebuilds CurrencyDeposits from Deposits, keeping entries whose Currency is "RUB".
            // Each match also becomes CurrentDeposit and triggers SelectedProductChanged. With
            // several matches, the last one stays current and the refresh runs once per match.
            // With none, the list stays empty and CurrentDeposit is unchanged.
            ViewModel.SelectedProduct.CurrencyDeposits.Clear();
            foreach (ProductKindViewModel item in ViewModel.SelectedProduct.Deposits)
            {
                if (item.Currency == "RUB")
                {
                    ViewModel.SelectedProduct.CurrencyDeposits.Add(item);
                    ViewModel.SelectedProduct.CurrentDeposit = item;
                    ViewModel.SelectedProductChanged();
                }

            }

        }

        void Usd_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!ViewModel.IsUsdButtonEnable)
            {
                return;
            }

            // Same filtering as the rouble handler, for "USD".
            ViewModel.SelectedProduct.CurrencyDeposits.Clear();
            foreach (ProductKindViewModel item in ViewModel.SelectedProduct.Deposits)
            {
                if (item.Currency == "USD")
                {
                    ViewModel.SelectedProduct.CurrencyDeposits.Add(item);
                    ViewModel.SelectedProduct.CurrentDeposit = item;
                    ViewModel.SelectedProductChanged();
                }

            }
        }

        void Eur_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!ViewModel.IsEurButtonEnable)
            {
                return;
            }

            // Same filtering as the rouble handler, for "EUR".
            ViewModel.SelectedProduct.CurrencyDeposits.Clear();
            foreach (ProductKindViewModel item in ViewModel.SelectedProduct.Deposits)
            {
                if (item.Currency == "EUR")
                {
                    ViewModel.SelectedProduct.CurrencyDeposits.Add(item);
                    ViewModel.SelectedProduct.CurrentDeposit = item;
                    ViewModel.SelectedProductChanged();
                }

            }

        }


        void Term_Clicked(System.Object sender, System.EventArgs e)
        {
            // The tapped Frame's binding context is expected to be a ProductKindViewModel; any
            // other sender or context is ignored.
            var selectedTermContainer = sender as Frame;

            if (!(selectedTermContainer is null))
            {
                var currentProduct = (selectedTermContainer.BindingContext as ProductKindViewModel);
                if (!(currentProduct is null))
                {
                    // Only the current deposit changes here; CurrencyDeposits keeps whatever the
                    // last currency tap filtered.
                    ViewModel.SelectedProduct.CurrentDeposit = currentProduct;
                    ViewModel.SelectedProductChanged();
                }
            }
        }
    }
}
