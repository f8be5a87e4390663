/*
 * The home page binds a new HomeViewModel to itself, subscribes to MessagingCenter messages that
 * trigger view-model refreshes, and moves an ad carousel forward every five seconds. When it
 * appears with an authenticated session, it fills the carousel once, loads notifications to choose
 * the chat icon, and offers login-option setup a single time based on a stored setting. Tap and
 * click handlers read the bound item from the sender's BindingContext and push the matching page.
 * Contract taps are split by platform: a ListView ItemTapped handler serves non-iOS, and per-row
 * tap recognizers serve iOS.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage, IBaseViewModelPage
    {
        public HomeViewModel ViewModel { get; private set; }
        /// <summary>
        /// Starts true, so the carousel's ItemsSource is assigned only on the first authenticated
        /// OnAppearing and not on later ones.
        /// </summary>
        bool _isAdCarouselEmpty = true;

        public HomeView()
        {
            InitializeComponent();

            ViewModel = new HomeViewModel(this);
            BindingContext = ViewModel;


            Subscribe();

            // Every branch returns true, so the timer keeps running; with no products it only
            // waits. With 3 products the position cycles 0, 1, 2, then wraps to 0.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (ViewModel.Products.Count <= 0)
                    return true;
                if (AdCarousel.Position + 1 < ViewModel.Products.Count)
                    AdCarousel.Position = AdCarousel.Position + 1;
                else
                    AdCarousel.Position = 0;
                return true;
            });
        }


        void Subscribe()
        {
            // The contracts, connection-change, refresh, avatar and templates messages all call
            // the same full RefreshVoid. Only visible contracts, logout and card alias go to
            // narrower methods.
            MessagingCenter.Subscribe<Page>(this, "OnRefreshContracts", (sender) =>
            {
                ViewModel.RefreshVoid();
            });

            MessagingCenter.Subscribe<Page>(this, "OnRefreshVisibleContracts", (sender) =>
            {
                ViewModel.RefreshVisibleContracts();
            });

            MessagingCenter.Subscribe<Page>(this, "OnLogin", async (sender) =>
            {
                // Refresh is awaited first, so a pending app link is executed only after the data
                // reload has finished.
                await ViewModel.Refresh();
                App app = Xamarin.Forms.Application.Current as App;
                if (App.AppLinkUri != null)
                {
                    app.ExecuteAppLinkOperation();
                }
            });

            MessagingCenter.Subscribe<Page>(this, "OnInternetConnectionChanged", (sender) =>
            {
                ViewModel.RefreshVoid();
            });

            MessagingCenter.Subscribe<Page>(this, "OnRefresh", (sender) =>
            {
                ViewModel.RefreshVoid();
            });


            MessagingCenter.Subscribe<Page>(this, "OnRefreshAvatar", (sender) =>
            {
                ViewModel.RefreshVoid();
            });

            MessagingCenter.Subscribe<Page>(this, "OnLogout", (sender) =>
            {
                ViewModel.OnLogout();
            });

            MessagingCenter.Subscribe<Page>(this, "OnRefreshTemplates", (sender) =>
            {
                ViewModel.RefreshVoid();
            });

            // This message carries an int id, which is passed on to RefreshCardAlias.
            MessagingCenter.Subscribe<Page, int>(this, "RefreshCardAlias", (sender, id) =>
            {
                ViewModel.RefreshCardAlias(id);
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();


            // Without an authenticated session nothing below runs: no carousel binding, no
            // notification load and no login-options prompt.
            if (!BankClientService.Session.HasAuth)
                return;

            // Sets the default icon before the asynchronous notification load, which may replace
            // it.
            ViewModel.ChatImage = "chat.png";

            if (_isAdCarouselEmpty)
            {
                AdCarousel.ItemsSource = ViewModel.Products;
                _isAdCarouselEmpty = false;
            }


            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Notifications with State 2 are left out of the count. The count picks the
                    // icon: 0 gives chat.png, 1 to 9 give chat_new.png, and 10 or more give
                    // chat_new_many.png. Any exception is swallowed, leaving the default icon set
                    // above.
                    List<NotifyData> notifies = (await BankClientService.GetNotifies()).Where(n => n.State != 2).ToList();
                    ViewModel.NotifyCount = notifies.Count;
                    if (ViewModel.NotifyCount == 0)
                        ViewModel.ChatImage = "chat.png";
                    else if (ViewModel.NotifyCount < 10)
                        ViewModel.ChatImage = "chat_new.png";
                    else
                        ViewModel.ChatImage = "chat_new_many.png";
                }
                catch (Exception) { }

            });


            const string notOfferSetLoginOptions = "NotOfferSetLoginOptions";
            
            string checkNotOfferSetLoginOptions = SettingService.GetSetting(notOfferSetLoginOptions);
            // The prompt shows unless the stored value is exactly the string "true".
            if(!checkNotOfferSetLoginOptions.Equals("true"))
            {
                bool doSetLoginOptions = await DisplayAlert(title: null, "Для быстрого и удобного использования приложения предлагаем установить логин, активировать вход по PIN-коду и/или биометрии(Touch ID/Face ID)", "Согласен", "Не согласен");
                // The flag is saved right after the answer, whichever button is pressed, so the
                // offer appears only once.
                SettingService.SetSetting(notOfferSetLoginOptions, "true");
                if (doSetLoginOptions)
                {
                    var infoView = new InfoView();
                    // IsSettings is set before the push; the profile button pushes an InfoView
                    // without it.
                    infoView.ViewModel.IsSettings = true;
                    await Navigation.PushAsync(infoView, false);
                }
            }
        }


        /// <summary>
        /// Bound as ItemTapped, but it returns on iOS because iOS rows get their own recognizer in
        /// OnElementBindingContextChanged. Each tap therefore reaches ShowContractByItem through
        /// exactly one handler.
        /// </summary>
        public void ContractsList_TappedAndroid(object sender, ItemTappedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return;

            ShowContractByItem(e.Item as ELContractViewModel);
        }

        public void ContractsList_TappedIOS(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;

            // On iOS the sender is the tapped row layout, and the contract is read from that
            // layout's BindingContext.
            BindableObject bindable = sender as BindableObject;
            if (bindable == null)
                return;

            ShowContractByItem(bindable.BindingContext as ELContractViewModel);

        }


        /// <summary>
        /// Chooses the detail page by contract type. A card account with a linked Card opens
        /// CardView; without one it opens CardContractView. Unlisted types do nothing. The pushes
        /// are not awaited.
        /// </summary>
        void ShowContractByItem(ELContractViewModel item)
        {
            if (item == null)
                return;

            switch (item.Data.ContractType)
            {
                case ContractsTypes.CurrentAccount:
                    Navigation.PushAsync(new CurrentContractView(item), false);
                    break;
                case ContractsTypes.DepositAccounts:
                    Navigation.PushAsync(new DepositContractView(item), false);
                    break;
                case ContractsTypes.TimeAccounts:
                    Navigation.PushAsync(new TimeContractView(item), false);
                    break;
                case ContractsTypes.CardAccount:
                    {
                        if (item.Card == null)
                            Navigation.PushAsync(new CardContractView(item), false);
                        else
                            Navigation.PushAsync(new CardView(new ELCardViewModel(item.Card, item), item, null), false);
                    }
                    break;
                case ContractsTypes.CreditAccount:
                    Navigation.PushAsync(new CreditContractView(item), false);
                    break;
                default:
                    break;
            }
        }


        void HideShowContractChilds_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            // Expects the button to sit in a StackLayout whose first child is a Label; that
            // label's text names the contract group passed to HideShowContractChilds.
            var stack = button.Parent as StackLayout;
            if (stack == null)
                return;

            Label label = stack.Children[0] as Label;
            if (label == null)
                return;

            // The button's rotation encodes the group state: 180 degrees is read as visible, and
            // any other angle as hidden.
            bool isVisible = button.Rotation == 180;

            ViewModel.HideShowContractChilds(label.Text, isVisible);

            // The visible list is rebuilt right after the group flag changes, so the toggle shows
            // up on screen.
            ViewModel.RefreshVisibleContracts();
        }



        void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;
            StackLayout layout = sender as StackLayout;

            // A recognizer is added only when the layout has none, so repeated binding-context
            // changes on a reused row do not stack extra Tapped handlers.
            if (Device.RuntimePlatform == Device.iOS && layout.GestureRecognizers.Count == 0)
            {
                var tapRecognizer = new TapGestureRecognizer();
                tapRecognizer.Tapped += ContractsList_TappedIOS;
                layout.GestureRecognizers.Add(tapRecognizer);
            }
        }

        async void AccountDetails_Clicked(object sender, EventArgs e)
        {
            MenuItem button = sender as MenuItem;
            if (button == null)
                return;

            // The contract comes from the context-menu item's binding, not from the list
            // selection.
            ELContractViewModel item = button.BindingContext as ELContractViewModel;

            if (item == null)
                return;

            await Navigation.PushAsync(new AccountDetailView(item.Data), false);
        }

        async void ChatClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NotifyView(), false);
        }

        async void ProfileClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new InfoView(), false);
        }

        async void Template_Clicked(object sender, EventArgs e)
        {
            VButton button = sender as VButton;
            if (button == null)
                return;

            ELTemplatesViewModel item = button.BindingContext as ELTemplatesViewModel;

            if (item == null)
                return;
            // An inactive template shows an alert and returns without opening the operation page.
            if (!item.IsActive)
            {
                await DisplayAlert(title: null, "Шаблон платежа устарел!", "OK");
                return;
            }

            // Opens the operation page from the template, passing its Id, Name and BigImage image.
            await Navigation.PushAsync(new OperationView(0, item.Id, 0, item.Name, item.Template.BigImage, null, ""), false);
        }

        async void Templates_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TemplatesView(), false);
        }

        async void OpenProduct_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NewProductsView(), false);
        }


        async void Products_Clicked(object sender, EventArgs e)
        {
            ImageButton button = sender as ImageButton;
            if (button == null)
                return;
            ELProductsViewModel item = button.BindingContext as ELProductsViewModel;

            if (item == null)
                return;

            // A product with a blank Url does nothing; otherwise the Url is handed to the system
            // launcher.
            if (string.IsNullOrWhiteSpace(item.Url))
                return;
            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(item.Url));

        }


        async void FindInCatalog_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CatalogFolderView(-1, string.Empty, string.Empty, null), false);
        }

        /// <summary>
        /// Pull-to-refresh stays enabled only near the top of the list. For example, ScrollY 30
        /// keeps it on and 80 turns it off. Other platforms are left unchanged.
        /// </summary>
        void ContrList_OnScrolled(object sender, ScrolledEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // при начале скролла списка счетов, движок начинает подгружать pull to refresh, если пользователь не вернул обратно список - автообновление вызывается
                ContrList.IsPullToRefreshEnabled = e.ScrollY < 50;
            }
        }
    }
}
