/*
 * Shows the device's contact phones as a searchable list grouped by contact name, and hands a
 * tapped entry back to the caller before leaving the page. The constructor loads and sorts the
 * phones once, optionally seeds the search text, and builds the first list through Filter. Text
 * edits are debounced: the change handler stamps the time and starts at most one DelayRefresh
 * loop, which calls Filter once typing pauses. Filter remembers the last applied text, so calls
 * with unchanged text do nothing.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneListView : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards dtLastChanged and isStartedSCC, which the change handler and the delay loop both
        /// touch.
        /// </summary>
        object _lockerSCC = new object();
        private DateTime dtLastChanged = DateTime.MinValue;

        public PhoneListView(OnSelectContactEvent onSelectContact, string initSearchText)
        {
            this.Contacts = new ObservableCollection<Grouping<string, ContactPhoneData>>();
            this._allPhones = PlatformService.GetContactPhones().OrderBy(c => c.Name).ToList();
            InitializeComponent();
            this._onSelectContact = onSelectContact;
            this.BindingContext = this;
            if (!string.IsNullOrWhiteSpace(initSearchText))
            {
                // Keeps only digits and plus signs, so "+7 (912) 555" seeds the search as
                // "+7912555".
                var reg = new Regex("[^0-9+]");
                this.SearchText = reg.Replace(initSearchText, string.Empty);
            }
            // Null makes the next Filter call rebuild the list even if the text matches the last
            // applied one.
            this._oldSearchText = null;
            this.Filter();
        }

        public bool HasPhones
        {
            get { return this._allPhones != null && this._allPhones.Count > 0; }
        }

        public ObservableCollection<Grouping<string, ContactPhoneData>> Contacts { get; set; }

        public string SearchText
        {
            get { return this._searchText; }
            set
            {
                if (this._searchText != value)
                {
                    this._searchText = value;
                    this.OnPropertyChanged("SearchText");
                }
            }
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }

        private void Filter()
        {
            // A null _oldSearchText means no filter has been applied yet, so the list is always
            // built.
            if (this._oldSearchText != null && this.SearchText == this._oldSearchText)
                return;

            this._oldSearchText = this.SearchText;
            this.Contacts.Clear();
            List<ContactPhoneData> filteredPhones;
            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                filteredPhones = this._allPhones;
            }
            else
            {
                var st = this.SearchText.ToUpper();
                // A leading 8 is also treated as the +7 prefix: "8912" matches numbers starting
                // "+7912" as well as any number or name containing "8912".
                if (st[0] == '8')
                {
                    filteredPhones = this._allPhones.Where(p => p.Name.ToUpper().Contains(st) || p.Number.Contains(st) || p.Number.StartsWith("+7" + st.Substring(1))).ToList();
                }
                else
                {
                    filteredPhones = this._allPhones.Where(p => p.Name.ToUpper().Contains(st) || p.Number.Contains(st)).ToList();
                }
            }

            // Entries with the same Name form one group whose key is that name; order follows the
            // name sort from the constructor.
            foreach (var filteredPhone in filteredPhones.GroupBy(p => p.Name).Select(g => new Grouping<string, ContactPhoneData>(g.Key, g)))
            {
                this.Contacts.Add(filteredPhone);
            }
        }

        async void ContactsList_Tapped(object sender, ItemTappedEventArgs e)
        {
            if (this._onSelectContact != null)
                this._onSelectContact(e.Item as ContactPhoneData);
            await Navigation.PopAsync();
        }

        void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            lock (_lockerSCC)
            {
                // Each keystroke pushes the refresh deadline forward; only the first starts the
                // loop, later ones just update the time.
                dtLastChanged = DateTime.Now;
                if (!isStartedSCC)
                {
                    isStartedSCC = true;
                    Device.BeginInvokeOnMainThread(DelayRefresh);
                }
            }
        }


        private bool isStartedSCC = false;


        public async void DelayRefresh()
        {
            bool isSCC = true;
            // Polls every 700 ms until 1000 ms pass without a change: a change at 0 ms is checked
            // at 700 (keep waiting) and at 1400, then Filter runs.
            while (isSCC)
            {
                await Task.Delay(700);
                lock (_lockerSCC)
                    isSCC = (DateTime.Now - dtLastChanged).TotalMilliseconds < 1000;
            }

            // Reset before Filter so a keystroke arriving afterwards starts a new loop.
            lock (_lockerSCC)
                isStartedSCC = false;
            this.Filter();
        }

        private void Clear_Clicked(object sender, EventArgs e)
        {
            this.SearchText = string.Empty;
            // Filter is called directly so clearing takes effect without the debounce delay.
            this.Filter();
        }

        public delegate void OnSelectContactEvent(ContactPhoneData contact);

        private OnSelectContactEvent _onSelectContact;
        private List<ContactPhoneData> _allPhones;
        private string _searchText;
        private string _oldSearchText;
    }
}
