/*
 * Shows an account statement for one contract through a view model that becomes the page's binding
 * context. Two date pickers start from the view model's begin and end dates. A date picked by the
 * user, or a preset chosen from the period menu, ends in the view model's Refresh. Tapping a
 * statement row opens a detail page for that operation.
 */
using ObvaTo.VelneLin;
using ObvaTo.VelneLin.Data;
using ObvaTo.NorsaTec.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountStatementView : ContentPage, IBaseViewModelPage
    {
        public AccountStatementViewModel ViewModel { get; private set; }
        public AccountStatementView(ContractData contract)
        {
            InitializeComponent();
            ViewModel = new AccountStatementViewModel(this, contract);
            BindingContext = ViewModel;
            // Both pickers accept dates from 1 January 1990 up to the day the page was built, and
            // that upper bound is not moved forward later.
            DP_Begin.MinimumDate = new DateTime(1990, 1, 1);
            DP_Begin.MaximumDate = DateTime.Today;
            DP_Begin.Date = ViewModel.DateBegin;
            // The handler is attached only after Date is set, so seeding the picker does not
            // trigger a Refresh.
            DP_Begin.DateSelected += OnChangePeriod;
            DP_End.MinimumDate = new DateTime(1990, 1, 1);
            DP_End.MaximumDate = DateTime.Today;
            DP_End.Date = ViewModel.DateEnd;
            DP_End.DateSelected += OnChangePeriod;
        }

        void OnChangePeriod(object sender, DateChangedEventArgs e)
        {
            // Both pickers share this handler, which reloads using whatever begin and end dates
            // the view model holds now.
            ViewModel.Refresh();
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as ELAccountStatementOperationViewModel;
            // The tapped row's view model is handed to the detail page, which is pushed without
            // animation.
            await Navigation.PushAsync(new ELAccountStatementView(item), false);
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Period_Clicked(object sender, EventArgs e)
        {
            var action = await DisplayActionSheet("Выбор периода", null, "Отмена", new string[]
            {
                "За текущий месяц",
                "За месяц",
                "За вчера и сегодня",
                "За неделю",
                "За квартал",
                "За год"
            });
            // The cancel label returns before any date is changed or any refresh runs.
            if (action == "Отмена") return;
            // The handlers are detached while the dates change, so picker updates in this step do
            // not each call Refresh; the single Refresh at the end covers the whole change.
            DP_Begin.DateSelected -= OnChangePeriod;
            DP_End.DateSelected -= OnChangePeriod;
            // Each preset ends at the current moment. AddMonths clamps the day, so "month" chosen
            // on 31 March begins on 28 or 29 February. A result that matches no case leaves both
            // dates unchanged but still refreshes.
            switch (action)
            {
                case "За текущий месяц":
                    ViewModel.DateBegin = DateTime.Now.GetBeginingMonth();
                    ViewModel.DateEnd = DateTime.Now;
                    break;
                case "За месяц":
                    ViewModel.DateBegin = DateTime.Now.AddMonths(-1);
                    ViewModel.DateEnd = DateTime.Now;
                    break;
                case "За вчера и сегодня":
                    ViewModel.DateBegin = DateTime.Now.AddDays(-1);
                    ViewModel.DateEnd = DateTime.Now;
                    break;
                case "За неделю":
                    ViewModel.DateBegin = DateTime.Now.AddDays(-7);
                    ViewModel.DateEnd = DateTime.Now;
                    break;
                case "За квартал":
                    ViewModel.DateBegin = DateTime.Now.AddMonths(-3);
                    ViewModel.DateEnd = DateTime.Now;
                    break;
                case "За год":
                    ViewModel.DateBegin = DateTime.Now.AddYears(-1);
                    ViewModel.DateEnd = DateTime.Now;
                    break;
            }
            // These notifications are raised by hand so that views observing the two properties
            // pick up the new dates.
            ViewModel.OnPropertyChanged("DateBegin");
            ViewModel.OnPropertyChanged("DateEnd");
            DP_Begin.DateSelected += OnChangePeriod;
            DP_End.DateSelected += OnChangePeriod;
            ViewModel.Refresh();
        }
    }
}
