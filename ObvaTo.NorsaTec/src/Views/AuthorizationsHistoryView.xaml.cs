/*
 * Code-behind for a page that shows a history list filtered by a date range. It creates and binds
 * its view model, then ties two date pickers and a preset menu to the view model's Refresh.
 * Picking a date reloads at once. Choosing a preset sets both bounds, raises their change notices
 * and then reloads once. Alerts and the title are exposed to the view model through
 * IBaseViewModelPage.
 */
using ObvaTo.VelneLin;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizationsHistoryView : ContentPage, IBaseViewModelPage
    {
        public AuthorizationsHistoryViewModel ViewModel { get; private set; } = null;

        public AuthorizationsHistoryView()
        {
            InitializeComponent();
            // The view model receives this page, which implements IBaseViewModelPage, as its
            // handle for alerts and the title.
            ViewModel = new AuthorizationsHistoryViewModel(this);
            BindingContext = ViewModel;

            // Both pickers accept dates from 1 January 1990 up to today, with today fixed when the
            // page is built.
            DP_Begin.MinimumDate = new DateTime(1990, 1, 1);
            DP_Begin.MaximumDate = DateTime.Today;
            DP_Begin.DateSelected += OnChangePeriod;

            DP_End.MinimumDate = new DateTime(1990, 1, 1);
            DP_End.MaximumDate = DateTime.Today;
            DP_End.DateSelected += OnChangePeriod;
        }

        private void OnChangePeriod(object sender, DateChangedEventArgs e)
        {
            ViewModel.Refresh();
        }

        /// <summary>
        /// Clearing the selection after each tap keeps rows from staying selected.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Period_Clicked(object sender, EventArgs e)
        {
            string period = await this.DisplayActionSheet("Выбор периода", null,
                "Отмена", "За текущий месяц", "За месяц", "За вчера и сегодня", "За неделю", "За квартал", "За год");
            // A reply that matches no case leaves the dates unchanged but still reloads.
            if (period == "Отмена")
                return;

            // The handlers are detached while the bounds change, so picker date changes during the
            // update do not each start a Refresh. A single Refresh runs at the end instead.
            DP_Begin.DateSelected -= OnChangePeriod;
            DP_End.DateSelected -= OnChangePeriod;

            switch (period)
            {
                case "За текущий месяц":
                    ViewModel.DateBegin = DateTime.Now.GetBeginingMonth();
                    ViewModel.DateEnd = DateTime.Now;
                    break;
                case "За месяц":
                    // Each preset counts back from the current time. For example, on 31 March,
                    // AddMonths(-1) clamps to the last day of February.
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

            // The notices are raised before the handlers are reattached, so any picker updates
            // they cause stay silent.
            ViewModel.OnPropertyChanged("DateBegin");
            ViewModel.OnPropertyChanged("DateEnd");

            DP_Begin.DateSelected += OnChangePeriod;
            DP_End.DateSelected += OnChangePeriod;
            ViewModel.Refresh();
        }

        /// <summary>
        /// These explicit implementations route the interface calls to the page's own DisplayAlert
        /// overloads.
        /// </summary>
        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return this.DisplayAlert(title, message, cancel);
        }

        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return this.DisplayAlert(title, message, accept, cancel);
        }

        string IBaseViewModelPage.Title { get => Title; set => Title = value; }
    }
}
