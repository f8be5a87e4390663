using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.StandIn;
using AndroidDevice;
using ObvaTo.NorsaTec;
using ObvaTo.NorsaTec.Droid;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.NorsaTec.Views;
using ObvaTo.VelneLin.Services;
using Stubs.Bank;
using Xamarin.Forms;

namespace NorsaTec.Tests.Jobs
{
    /// <summary>
    /// One run of the app as a user has it: the bank server replacement in-process on a free port, the
    /// phone stand-in pointed at it through BANK_BASE_URL, and MainActivity launched on the phone.
    /// The helpers act on the screen the way a user does: type into fields, tap buttons and rows,
    /// answer alerts. Runs share the phone, so the job tests are in the "Device" collection.
    /// </summary>
    internal sealed class AppRun : IAsyncDisposable
    {
        public const string Login = "ivanov";
        public const string Password = "Ivanov2024";

        private MainActivity _activity;
        private int _dialogsBefore;

        public BankServer Server { get; private set; }

        public Handset Phone { get; private set; }

        /// <summary>
        /// Starts the server (changed first by prepare, if given) and the app, freshly installed unless
        /// keepData; the app opens LoginView and gets the server's state.
        /// </summary>
        public static async Task<AppRun> StartAsync(Action<BankServer> prepare = null, bool keepData = false)
        {
            var run = new AppRun { Server = await BankServer.StartAsync() };
            prepare?.Invoke(run.Server);
            Environment.SetEnvironmentVariable("BANK_BASE_URL", run.Server.BaseUrl);
            run.Phone = Handset.Start(Path.Combine(Path.GetTempPath(), "norsatec-device-" + Guid.NewGuid().ToString("N")));
            run.Phone.Output = TextWriter.Null;
            run._dialogsBefore = run.Phone.ShownDialogs.Count;
            // A freshly installed app has no saved settings.
            if (!keepData)
                File.Delete(Path.Combine(Android.StandIn.Phone.AppDataDirectory, "PropertyStore.forms"));
            run._activity = await run.Phone.Launch<MainActivity>();
            await run.WaitPage<LoginView>();
            // The app asks the server for its state (operation codes, the rules' links) as it opens; a job starts once it has the answer.
            await run.Until(() => BankClientService.ApiStateFailed || !string.IsNullOrEmpty(BankClientService.ApiState.RulesFile));
            return run;
        }

        /// <summary>
        /// Starts the app and signs in with the password, answering the offer to set up the sign-in
        /// options (declined unless told); returns on MainView's home tab.
        /// </summary>
        public static async Task<AppRun> SignedInAsync(Action<BankServer> prepare = null, string offer = "Не согласен")
        {
            var run = await StartAsync(prepare);
            var login = await run.WaitPage<LoginView>();
            await run.Type(login.FindByName<Entry>("eLogin"), Login);
            await run.Type(login.FindByName<Entry>("ePassw"), Password);
            await run.Tap(login.FindByName<Button>("ConfirmButton"));
            await run.WaitPage<HomeView>(TimeSpan.FromSeconds(20));
            await run.Alert("предлагаем установить логин", offer);
            return run;
        }

        /// <summary>Waits until the page on top is a T and returns it.</summary>
        public async Task<T> WaitPage<T>(TimeSpan? timeout = null) where T : Page
        {
            await Phone.WaitUntil(() => Phone.TopPage is T, timeout);
            return (T)await Phone.RunAsync(() => Phone.TopPage);
        }

        public Task Until(Func<bool> condition, TimeSpan? timeout = null) => Phone.WaitUntil(condition, timeout);

        public Task<T> Run<T>(Func<T> func) => Phone.RunAsync(func);

        public Task Run(Action action) => Phone.RunAsync(action);

        public Task Type(Entry entry, string text) => Phone.Type(entry, text);

        /// <summary>Taps a button, or a view through its tap gestures.</summary>
        public Task Tap(View view) => Phone.Tap(view);

        public Task Execute(ICommand command, object parameter = null) => Phone.RunAsync(() => command.Execute(parameter));

        /// <summary>Taps the item's row in the list, as a user does.</summary>
        public Task TapItem(ListView list, object item) => Phone.TapItem(list, item);

        /// <summary>Waits for an alert whose message contains the text and answers it with its button.</summary>
        public async Task<PhoneDialog> Alert(string containing, string button = null)
        {
            // Only this run's dialogs count: an earlier run's app may still show one.
            var dialog = await Phone.WaitForDialog(d => Phone.ShownDialogs.Skip(_dialogsBefore).Contains(d)
                && ((d.Message ?? string.Empty).Contains(containing) || (d.Title ?? string.Empty).Contains(containing)));
            dialog.Choose(button ?? dialog.Buttons.Last());
            return dialog;
        }

        /// <summary>The alerts this run has shown so far, answered or not.</summary>
        public string[] Alerts => Phone.ShownDialogs.Skip(_dialogsBefore).Where(d => d.Kind == "alert").Select(d => d.Message).ToArray();

        /// <summary>The first element under root, in the order the screen lists them, that is a T and matches.</summary>
        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T found && (match == null || match(found)))
                    return found;
                var inner = Find(child, match);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        public static ViewOperationProperty Field(OperationView form, string name) =>
            Find<ViewOperationProperty>(form, v => v.BindingContext is OperationPropertyViewModel p && p.Declaration.Name == name);

        public static string Value(OperationView form, string name) =>
            form.ViewModel.Properties.Single(p => p.Declaration.Name == name).GetProperty();

        /// <summary>Types into the form's field, or picks the list item with this key, and waits for the form.</summary>
        public static async Task Fill(AppRun run, OperationView form, string name, string value)
        {
            await run.Run(() =>
            {
                var field = Field(form, name);
                if (Find<Picker>(field) is Picker picker)
                    picker.SelectedItem = picker.ItemsSource.Cast<ELKeyValueViewModel>().Single(v => v.Key == value);
                else
                {
                    var entry = Find<Entry>(field);
                    entry.Text = value;
                    entry.SendCompleted();
                }
            });
            await run.Until(() => !form.ViewModel.IsVisibleIndicator);
        }

        public string Screen() => Phone.RunAsync(Phone.DescribeScreen).Result;

        public async ValueTask DisposeAsync()
        {
            await Phone.RunAsync(() =>
            {
                BankClientService.StopWorkServerCommands();
                _activity.Finish();
            });
            // The app goes to sleep and saves its settings while the activity closes; wait for that, so
            // the next run starts clean.
            await Phone.WaitUntil(() => !Android.StandIn.Phone.Activities.Contains(_activity));
            await Phone.RunAsync(() => { });
            lock (Android.StandIn.Phone.Dialogs)
                foreach (var open in Android.StandIn.Phone.Dialogs.Where(d => !d.IsAnswered).ToList())
                    open.Choose(open.Buttons.LastOrDefault());
            Phone.Answer = null;
            Environment.SetEnvironmentVariable("BANK_BASE_URL", null);
            await Server.DisposeAsync();
        }
    }
}
