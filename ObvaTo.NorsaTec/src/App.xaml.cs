/*
 * Sets up the bank client service (endpoint, cache lifetimes, decimal formatting and a
 * server-command callback), shows the login page inside a navigation page, and ties server-command
 * processing and the sending of stored pushes to the app lifecycle. Static helpers check the
 * server's API state against the app's own version numbers and the stored acceptance-files
 * version, and build the device description that is sent to the server. An incoming app link is
 * kept in AppLinkUri and is run right away only when the session is authorized; otherwise it stays
 * stored until ExecuteAppLinkOperation is called. Server commands of type Me2MeAcceptDraft open a
 * draft view, and the method waits for the user's answer before returning it.
 */
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Db;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    public partial class App : Application
    {
        /// <summary>
        /// Custom URI scheme for incoming links; ExecuteAppLinkOperation matches it both as a
        /// string prefix and as Uri.Scheme.
        /// </summary>
        public const string SbpCustomUrlScheme = "bank100000000198";

        /// <summary>
        /// Callback that IsPushEnabled invokes; when it is unset, push is reported as disabled.
        /// </summary>
        public OnBackLoginPressedEvent OnBackLoginPressed { get; set; }
        public OnIsPushEnabledEvent OnIsPushEnabled { get; set; }

        public App()
        {
            InitializeComponent();
            SettingService.Init(this);
            BankClientService.Init();
            BankClientService.BaseURL = "https://online.samplebank.example/SampleBank/";
            // Cache lifetimes for the contract list, person, respondent, account detail and card
            // limits, passed to BankClientService as they are.
            BankClientService.CacheListContractsLifeTime = 120;
            BankClientService.CachePersonInfoTime = 3600;
            BankClientService.CacheRespondentInfoTime = 3600;
            BankClientService.CacheAccountDetailTime = 3600;
            BankClientService.CacheCardLimits = 120;
            // Decimal input uses a comma separator and at most 12 characters.
            BankClientService.DecimalSeparator = ",";
            BankClientService.DecimalMaxLength = 12;
            // Commands from the server are handled by OnServerCommand below.
            BankClientService.OnServerCommand = OnServerCommand;

            var loginPage = new Views.LoginView();
            var navPage = new NavigationPage(loginPage);
            // The "GalbelixDarkBlue" resource must be present and must be a Color, or the cast
            // throws at startup.
            var navbarColor = Xamarin.Forms.Application.Current.Resources["GalbelixDarkBlue"];
            navPage.BarBackgroundColor = (Color)navbarColor;
            MainPage = navPage;

            //для просмотра информации о неперехваченной ошибке
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // Only logs the exception; this handler does not stop the process from
                // terminating.
                System.Console.WriteLine(args.ExceptionObject as Exception);
            };
        }

        protected override void OnStart()
        {
            // Not awaited, so start-up goes on while stored pushes are sent.
            DbStorage.Database.SendAllReceivedPushsAsync();
        }

        protected override void OnSleep()
        {
            // Server-command processing stops while the app sleeps and is restarted in OnResume.
            BankClientService.StopWorkServerCommands();
        }

        protected override void OnResume()
        {
            DbStorage.Database.SendAllReceivedPushsAsync();
            BankClientService.StartWorkServerCommands();
        }

        public static string LastIF
        {
            get
            {
                // Returns the words after the first one: "X Y Z" gives "Y Z", "X Y" gives "Y", a
                // single word is returned as is, and blank input gives an empty string.
                var fio = SettingService.LastFIO;
                if (string.IsNullOrWhiteSpace(fio))
                    return string.Empty;
                var parts = fio.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 1)
                    return parts[0] + "";
                if (parts.Length > 2)
                    return parts[1] + " " + parts[2];
                if (parts.Length > 1)
                    return parts[1] ?? "";

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string when everything is fine, otherwise a message for the user; a
        /// failed sync gives the no-connection message and State 0 gives the maintenance message.
        /// </summary>
        public static async Task<string> CheckApiData()
        {
            try
            {
                await BankClientService.SyncApiState();

                if (BankClientService.ApiState.State == 0)
                {
                    return "Технические работы на сервере. Приносим извинения за неудобства.";
                }
            }
            catch
            {
                return "Нет подключения.";
            }
            // A local version of 0 turns the check off; for example, a local Android version of 5
            // against a server value of 6 reports the app as outdated.
            if (((ApiVersion_Android > 0) && (BankClientService.ApiState.Version_Android > ApiVersion_Android))
                || ((ApiVersion_iOS > 0) && (BankClientService.ApiState.Version_iOS > ApiVersion_iOS)))
            {
                return "Версия приложения устарела. Пожалуйста обновитесь.";
            }


            if (!string.IsNullOrWhiteSpace(BankClientService.ApiState.AcceptFilesVersion))
            {
                // On first sight the stored value is empty, so it differs from the server's value
                // and NotUseAccept is also reset to false; a later change of version resets it
                // again.
                var lastAcceptFilesVersion = SettingService.AcceptFilesVersion;
                if (string.IsNullOrWhiteSpace(lastAcceptFilesVersion))
                    SettingService.AcceptFilesVersion = BankClientService.ApiState.AcceptFilesVersion;
                if (lastAcceptFilesVersion != BankClientService.ApiState.AcceptFilesVersion)
                {
                    SettingService.NotUseAccept = false;
                    SettingService.AcceptFilesVersion = BankClientService.ApiState.AcceptFilesVersion;
                }
            }

            return string.Empty;
        }

        public static bool IsPushEnabled()
        {
            var me = Current as App;
            if (me.OnIsPushEnabled == null)
                return false;
            return me.OnIsPushEnabled.Invoke();
        }

        static async void _CheckApiAndSendClientDeviceInfo()
        {
            try
            {
                // Device info is still sent after AutorizationError is raised for a failed check;
                // any exception is swallowed.
                var checkApiData = await CheckApiData();
                if (!string.IsNullOrWhiteSpace(checkApiData))
                {
                    BankClientService.AutorizationError();
                }
                await BankClientService.SendClientDeviceInfoAsync(ClientDeviceInfo);
			}
			catch (Exception)
            {
				// ignored
            }
        }

        public static void CheckApiAndSendClientDeviceInfo()
        {
            // Fire-and-forget: returns before the check and the send have finished.
            _CheckApiAndSendClientDeviceInfo();
        }

        public static ClientDeviceInfo ClientDeviceInfo
        {
            get
            {
                // Builds a new object on every access, so the push state and token are read fresh
                // each time.
                var pushEnabled = IsPushEnabled();
                return new ClientDeviceInfo()
                {
                    DeviceId = SettingService.DeviceID,
                    OS = Device.RuntimePlatform,
                    AppVersion = VersionTracking.CurrentVersion,
                    Model = DeviceInfoExt.GetModelDevice(),
                    PushToken = SettingService.PushToken,
                    PushEnabled = pushEnabled,
                };
            }
        }

        #region Sbp

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            OnAppLinkReceived(uri);
        }

        public async void OnAppLinkReceived(Uri uri)
        {
            // The link is stored first, so an unauthorized session leaves it for a later
            // ExecuteAppLinkOperation call.
            AppLinkUri = uri;
            if (AppLinkUri == null)
                return;

            await BankClientService.SessionPingTask();
            if (BankClientService.Session.HasAuth)
                ExecuteAppLinkOperation();
        }

        public async void ExecuteAppLinkOperation()
        {
            var _uri = AppLinkUri;
            // Cleared before processing so that each link is handled only once.
            AppLinkUri = null;
            if (_uri == null)
                return;

            var sUri = _uri.ToString();
            if (sUri.StartsWith(SbpCustomUrlScheme + "://me2mepull.nspk.ru/confirmation?id=bank"))
            {
                // Takes the text after the first '=' and drops the leading "bank"; for
                // "...id=bank123" the id is "123".
                var bankId = sUri.Split(new char[] { '=' })[1].Substring(4);
                ShowMe2MeAcceptBank(bankId, string.Empty);
            }

            //ссылка СБП
            if (_uri.Scheme == "https" || _uri.Scheme == SbpCustomUrlScheme)
            {
                var success = await BankClientService.C2B.TryProcessPayload<SbpGetUidInfoView, SbpGetUidInfoViewModel>(
                    MainPage.Navigation,
                    _uri,
                    new SbpGetUidInfoViewModel(),
                    (catalogId, c2bData, initData) => new OperationView(catalogId, 0, 0, c2bData.Caption, c2bData.BigImage, initData),
                    (initData) => new SbpC2BBindingsAccountBindingView(initData),
                    (name, merchantName, merchantInfo) => new SbpC2BBindingsFinalView(
                        null, name, merchantName, merchantInfo, SbpC2BBindingsFinalView.State.DuplicateAccepted)
                );
                if (success)
                    return;
            }

            if (sUri.StartsWith(SbpCustomUrlScheme + "://sbpay/tokenIntent/"))
            {
                // For a path "/tokenIntent/X" the segments are "/", "tokenIntent/", "X", so index
                // 2 is the token part.
                await MainPage.Navigation.PushAsync(new SBPayTokenRegistrationView(_uri.Segments[2]), false);
            }
        }

        /// <summary>
        /// Only Me2MeAcceptDraft is handled; any other command, or null, returns an empty string.
        /// </summary>
        private async Task<string> OnServerCommand(ServerCommandData sc)
        {
            if (sc == null)
                return string.Empty;
            if (sc.TypeCommand != "Me2MeAcceptDraft")
                return string.Empty;

            var sbpAcceptDraft = new SbpMe2MeAcceptDraftView(sc);
            await MainPage.Navigation.PushAsync(sbpAcceptDraft, false);
            // Waits until the draft view completes its Waiting task; any answer other than
            // "Cancel" opens the accept-bank view marked as following an accepted draft.
            var resultAcceptDraft = await sbpAcceptDraft.Waiting.Task;
            if (resultAcceptDraft != "Cancel")
                ShowMe2MeAcceptBank(sbpAcceptDraft.ViewModel.BankId, sbpAcceptDraft.ViewModel.BankName, true);

            return resultAcceptDraft;
        }


        private async void ShowMe2MeAcceptBank(string bankId, string bankName, bool isAfterAcceptedDraft = false)
        {
            // Pushed without animation; the caller does not wait for the push to finish.
            await MainPage.Navigation.PushAsync(new SbpMe2MeAcceptBankView(bankId, bankName, isAfterAcceptedDraft), false);
        }



        #endregion


    }
}
