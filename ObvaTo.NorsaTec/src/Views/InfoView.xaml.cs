/*
 * Settings page code-behind. It binds the page to a new InfoViewModel, refreshes that model on
 * login, logout, refresh and connection-change messages, and routes each button tap to a pushed
 * subpage. The PIN and biometric switches enforce their rules before SettingService.SaveSettings
 * persists them. The flag _blockShowSetPinCodeForm tells the PIN handler whether a Toggled event
 * comes from a tap, which opens PinCodeView, or from a programmatic change, which must not. The
 * SBP bank list and the C2B bindings are fetched behind the view model's busy indicator and shown
 * in a PickerExtSelectPage whose accept callback does the follow-up work.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;

using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using System.Collections.ObjectModel;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// While true, the next Toggled call that sees UsePinCode on only clears this flag instead
        /// of opening PinCodeView; OnAppearing also clears it.
        /// </summary>
        private bool _blockShowSetPinCodeForm;

        public InfoViewModel ViewModel { get; private set; }

        public InfoView()
        {
            // Raised around binding setup so that a stored UsePinCode of true, applied to the
            // switch here, cannot push PinCodeView during construction.
            _blockShowSetPinCodeForm = true;

            InitializeComponent();

            Title = "Настройки";

            // The view model receives this page, so it can reach the page from its own code.
            ViewModel = new InfoViewModel(this);
            BindingContext = ViewModel;

            _blockShowSetPinCodeForm = false;

            Subscribe();

            SetupFontSize();
        }

        private void SetupFontSize()
        {
            // MainDisplayInfo.Width is in pixels; screens 520 pixels wide or narrower get the
            // small named button font on the SBP default-bank button's label.
            if (DeviceDisplay.MainDisplayInfo.Width <= 520)
            {
                SBP_DefaultButton.LabelFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
            }
        }

        private void Subscribe()
        {
            // All four messages lead to the same Refresh, and the Page type argument means a
            // message sent by any page is received.
            MessagingCenter.Subscribe<Page>(this, "OnLogin", (sender) =>
            {
                ViewModel.Refresh();
            });

            MessagingCenter.Subscribe<Page>(this, "OnInternetConnectionChanged", (sender) =>
            {
                ViewModel.Refresh();
            });

            MessagingCenter.Subscribe<Page>(this, "OnRefresh", (sender) =>
            {
                ViewModel.Refresh();
            });

            MessagingCenter.Subscribe<Page>(this, "OnLogout", (sender) =>
            {
                ViewModel.Refresh();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-raises UsePinCode on return from PinCodeView so the switch reflects the value
            // that page may have set. The switch raises Toggled only for a tap, never for this
            // re-raise, so the guard flag still raised from the push is cleared here either way.
            if(ViewModel.UsePinCode)
            {
                ViewModel.OnPropertyChanged(nameof(ViewModel.UsePinCode));
            }
            _blockShowSetPinCodeForm = false;
        }

        private void ShowClosedContracts_Toggled(object sender, EventArgs e)
        {
            // Other pages are told to reload their contract lists with the new filter, and then
            // the setting is persisted.
            MessagingCenter.Send((Page)this, "OnRefreshContracts");
            SettingService.SaveSettings();
        }

        private async void UsePinCode_Toggled(object sender, EventArgs e)
        {
            // The switch is two-way bound, so UsePinCode already holds the new state here.
            if (ViewModel.UsePinCode)
            {
                if (_blockShowSetPinCodeForm)
                {
                    _blockShowSetPinCodeForm = false;
                }
                else
                {
                    // The switch goes back off until PinCodeView enables it. This assignment
                    // raises Toggled again with UsePinCode false, so the else branch clears
                    // biometrics and saves before the flag is raised.
                    ViewModel.UsePinCode = false;

                    _blockShowSetPinCodeForm = true;
                    // PushAsync completes once the page is shown, not when it closes, so the save
                    // below runs with UsePinCode still false.
                    await Navigation.PushAsync(new PinCodeView(this), false);
                }
            }
            else
            {
                // Biometric sign-in depends on a PIN, so turning the PIN off also turns biometrics
                // off.
                ViewModel.UseBiometricId = false;
            }

            // Runs on every path, including the nested call triggered by resetting UsePinCode.
            SettingService.SaveSettings();
        }

        private async void UseBiometricId_Toggled(object sender, EventArgs e)
        {
            if (ViewModel.UseBiometricId)
            {
                // Biometrics cannot be enabled without a PIN; the switch is reset only after the
                // alert is dismissed.
                if (!ViewModel.UsePinCode)
                {
                    await DisplayAlert(null, "Для использования биометрической авторизации необходимо установить ПИН-код.", "OK");
                    ViewModel.UseBiometricId = false;
                }
                else
                {
                    BiometricIdStatus status = PlatformService.BiometricGetStatus();
                    // Only Active keeps the switch on; NoDeviceSecuirity and every other status
                    // show a message and turn it off.
                    switch (status)
                    {
                        case BiometricIdStatus.NoDeviceSecuirity:
                            await DisplayAlert(null, "Для использования биометрической авторизации необходимо настроить безопасность устройства.", "OK");
                            ViewModel.UseBiometricId = false;
                            break;

                        case BiometricIdStatus.Active:
                            break;

                        default:
                            await DisplayAlert(null, "Для использования биометрической авторизации необходимо разрешить приложению использовать биометрические сканеры.", "OK");
                            ViewModel.UseBiometricId = false;
                            break;
                    }
                }
            }

            SettingService.SaveSettings();
        }

        private async void Passw_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChangePasswordView(ViewModel), false);
        }

        private async void ChangeLogin_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChangeLoginView(this), false);
        }

        private async void ChatClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NotifyView(), false);
        }

        private async void EnterHistory_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AuthorizationsHistoryView(), false);
        }

        private async void About_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutView(), false);
        }

        private async void Exit_Clicked(object sender, EventArgs e)
        {
            BankClientService.OnLogout();
        }

        private async void SetPushNotification_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PushSetsView(ViewModel), false);
        }

        private async void SetSbpDefaultBank_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SbpSetDefaultBankView(ViewModel.MobileTel), false);
        }

        private async void SetSbpAcceptedPullBanks_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The finally block hides the indicator on every path, including failures.
                ViewModel.IsVisibleIndicator = true;

                var response = await BankClientService.GetSbpAcceptedPullBanksAsync();
                ObservableCollection<ELKeyValueViewModel> vms = new ObservableCollection<ELKeyValueViewModel>();
                // Banks whose Me2MeAcceptedBank value sorts highest come first, then by name. For
                // example, B("0"), A("1"), C("1") gives A, C, B.
                foreach (var item in response.ListObjects.OrderByDescending(b => b["Me2MeAcceptedBank"]).ThenBy(b => b["BankName"]))
                {
                    // The key is the BankId, and banks already flagged "1" start out selected.
                    vms.Add(new ELKeyValueViewModel(item["BankId"], item["BankName"])
                    {
                        IsSelected = item["Me2MeAcceptedBank"] == "1"
                    });
                }

                var bankSelectPage = new PickerExtSelectPage("Выберите банки", true, false, "sbp_logo_descr.png", true, vms);

                // On accept, only the keys (BankIds) of the selected items are sent to the server.
                bankSelectPage.AcceptCallback = async (list) =>
                {
                    await BankClientService.SetSbpAcceptedPullBanksAsync(list.Select(l => l.Key).ToArray(), false);
                };

                // The indicator is hidden as soon as the picker is pushed, not when it closes.
                await Navigation.PushAsync(bankSelectPage, false);
            }
            catch (Exception e1)
            {
                _ = e1;
                await DisplayAlert(null, "Не удалось запросить список банков для запроса средств.", "OK");
            }
            finally
            {
                ViewModel.IsVisibleIndicator = false;
            }
        }

        private async void SetSbpEnable_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SbpSetEnableView(ViewModel, ViewModel.IsSbpEnableIn, ViewModel.IsSbpEnableOut), false);
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void SetDefaultInAccount_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SetDefaultAccountView(ViewModel, true), false);
        }

        private async void SetDefaultOutAccount_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SetDefaultAccountView(ViewModel, false), false);
        }

        private async void GetSbpC2BBindings_Clicked(object sender, EventArgs e)
        {
            try
            {
                ViewModel.IsVisibleIndicator = true;

                var list = await BankClientService.C2BBindings.GetC2BBindings();
                // For an empty result, the alert is shown and the method returns; finally still
                // hides the indicator.
                if (!list.Any())
                {
                    await DisplayAlert(null, "Нет ни одной привязки счета.", "OK");
                    return;
                }

                // Keys are list positions such as "0" and "1"; the binding object itself travels
                // in Data for the detail page.
                var vms = new ObservableCollection<ELKeyValueViewModel>(list.Select((b, i) => 
                    new ELKeyValueViewModel(i.ToString(), b.Name)
                    {
                        Data = b
                    }));


                // The picker is made non-closable; the detail page receives both this page and the
                // collection.
                var bindingListPage = new PickerExtSelectPage("Выберите привязку счета", true, true, "sbp_logo_descr.png", false, vms)
                {
                    IsClosable = false
                };

                bindingListPage.AcceptCallback = async (data) =>
                {
                    // Only the first accepted item is opened.
                    var bindingDetailPage = new SbpC2BBindingsDetailView(bindingListPage, vms, data.First());
                    await Navigation.PushAsync(bindingDetailPage, false);
                };

                await Navigation.PushAsync(bindingListPage, false);
            }
            catch (Exception e1)
            {
                _ = e1;
                await DisplayAlert(null, "Не удалось запросить список привязок C2B.", "OK");
            }
            finally
            {
                ViewModel.IsVisibleIndicator = false;
            }
        }

        private async void ChangeAvatar_Clicked(object sender, EventArgs e)
        {
            // Taps are ignored while the indicator is visible.
            if (ViewModel.IsVisibleIndicator)
            {
                return;
            }

            MediaFile file = null;
            try
            {
                bool failed = false;
                try
                {
                    // If picking photos is not supported, nothing happens and no message is shown.
                    if (CrossMedia.Current.IsPickPhotoSupported)
                    {
                        file = await CrossMedia.Current.PickPhotoAsync();
                        // A null file means the user cancelled; the return still passes through
                        // the outer finally.
                        if (file == null)
                        {
                            return;
                        }

                        await ViewModel.ChangeAvatar(file);
                    }
                }
                catch (Exception)
                {
                    // Exceptions from both picking and ChangeAvatar end up here.
                    failed = true;
                }

                // The alert appears only while the session is authorized.
                if (failed && BankClientService.Session.HasAuth)
                {
                    await DisplayAlert(null, "Не удалось подключиться к альбому", "OK");
                }
            }
            finally
            {
                // The picked file is released after an upload, a failure or a cancel; on cancel it
                // is null.
                file?.Dispose();
            }
        }
    }
}
