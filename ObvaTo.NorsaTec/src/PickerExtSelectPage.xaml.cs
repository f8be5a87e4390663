/*
 * Shows a searchable list of ELKeyValueViewModel entries taken from a source collection, and
 * reports the choice through AcceptCallback and, when opened from a PickerExt, through that
 * owner's SelectedValue. Filter rebuilds Items as fresh copies of the matching source entries, so
 * list rows and source entries are separate objects linked only by Key. Text changes reported to
 * SearchText_TextChanged are debounced: each one stamps the time, and one DelayRefresh loop calls
 * Filter once the text has been still for a second. In single-select mode a tap accepts and may
 * close the page; in multi-select mode taps toggle IsSelected on copy and source, and OK_Clicked
 * hands the selected source entries to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using ObvaTo.NorsaTec.ViewModels;
using System.Threading.Tasks;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerExtSelectPage : ContentPage
    {
        /// <summary>
        /// Entries the page filters, whose IsSelected flags hold the multi-select state; Items only
        /// ever holds copies of them.
        /// </summary>
        private ICollection<ELKeyValueViewModel> _source = null;
        /// <summary>
        /// Set only by the PickerExt constructor; while null, SelectedValue changes stay on this
        /// page.
        /// </summary>
        private PickerExt _owner;

        #region Property

        public ObservableCollection<ELKeyValueViewModel> Items { get; private set; }
        public Func<ICollection<ELKeyValueViewModel>, Task> AcceptCallback { get; set; }

        #endregion

        #region BindableProperty

        #region IsClosable
        bool _isClosable;
        public bool IsClosable
        {
            get { return _isClosable; }
            set { if (_isClosable != value) { _isClosable = value; OnPropertyChanged(nameof(IsClosable)); } }
        }
        #endregion
        #region Caption
        string _caption;
        public string Caption
        {
            get { return _caption; }
            set { if (_caption != value) { _caption = value; OnPropertyChanged(nameof(Caption)); } }
        }
        #endregion
        #region IsFind
        bool _isFind;
        public bool IsFind
        {
            get { return _isFind; }
            set { if (_isFind != value) { _isFind = value; OnPropertyChanged(nameof(IsFind)); } }
        }
        #endregion
        #region IsImage
        bool _isImage;
        public bool IsImage
        {
            get { return _isImage; }
            set { if (_isImage != value) { _isImage = value; OnPropertyChanged(nameof(IsImage)); } }
        }
        #endregion
        #region Logo
        string _logo;
        public string Logo
        {
            get { return _logo; }
            set { if (_logo != value) { _logo = value; OnPropertyChanged(nameof(Logo)); } }
        }
        public bool IsLogo { get { return !string.IsNullOrWhiteSpace(Logo); } }
        #endregion
        #region MultiSelect
        bool _multiSelect;
        public bool MultiSelect
        {
            get { return _multiSelect; }
            set { if (_multiSelect != value) { _multiSelect = value; OnPropertyChanged(nameof(MultiSelect)); } }
        }
        #endregion
        #region SearchText
        string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));                       
                }
            }
        }
        #endregion
        #region IsVisibleIndicator
        bool _isVisibleIndicator;
        public bool IsVisibleIndicator
        {
            get { return _isVisibleIndicator; }
            // Showing the busy indicator turns editing off and hiding it turns editing back on.
            set { if (_isVisibleIndicator != value) { _isVisibleIndicator = value; IsEditable = !_isVisibleIndicator; OnPropertyChanged(nameof(IsVisibleIndicator)); } }
        }
        #endregion
        #region IsEditable
        bool _isEditable;
        public bool IsEditable
        {
            get { return _isEditable; }
            set { if (_isEditable != value) { _isEditable = value; OnPropertyChanged(nameof(IsEditable)); } }
        }
        #endregion

        #endregion
        
        /// <summary>
        /// The as-casts turn a non-string caption or logo into null and a non-bool IsFind or
        /// IsImage into false; multi-select is always off here. _owner is assigned only after the
        /// chained constructor, including its first Filter, has run.
        /// </summary>
        public PickerExtSelectPage(PickerExt owner) : this(owner.Caption as string, (owner.IsFind as bool?).GetValueOrDefault(), (owner.IsImage as bool?).GetValueOrDefault(), owner.Logo as string, false, owner.Source as ICollection<ELKeyValueViewModel>)
        {
            _owner = owner;
        }

        /// <summary>
        /// Guards dtLastChanged and isStartedSCC, which SearchText_TextChanged and DelayRefresh
        /// both read and write.
        /// </summary>
        object _lockerSCC = new object();
        DateTime dtLastChanged = DateTime.MinValue;

        public PickerExtSelectPage(string caption, bool isFind, bool isImage, string logo, bool multiselect, ICollection<ELKeyValueViewModel> source)
        {

            InitializeComponent();
            
            _source = source;
            Items = new ObservableCollection<ELKeyValueViewModel>();
            Caption = caption;
            IsFind = isFind;
            IsImage = isImage;
            Logo = logo;
            IsClosable = true;
            MultiSelect = multiselect;

            BindingContext = this;

            // A null old text makes the first Filter always build the list, even though SearchText
            // is still null.
            _oldSearchText = null;

            IsEditable = true;

            Filter();
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private string _oldSearchText;
        void Filter()
        {
            // Skips the rebuild when the search text equals the text of the last run, e.g. when
            // the debounce ends on the text the user started from.
            if ((_oldSearchText != null) && (SearchText == _oldSearchText))
                return;

            _oldSearchText = SearchText;

            Items.Clear();
            var selected = _selectedValue?.Key;
            IEnumerable<ELKeyValueViewModel> query = _source.AsEnumerable<ELKeyValueViewModel>();
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var st = SearchText.ToUpper();
                // Case-insensitive substring match on Value: search "ab" matches "Cab" because
                // both sides are upper-cased.
                query = query.Where(e => { return e.Value.ToUpper().Contains(st); });
            }

            ResourceDictionary rd = Application.Current.Resources;

            foreach (var item in query)
            {
                // Copies are added rather than source entries, so selection changes on list rows
                // must be written back to _source by key.
                var newItem = new ELKeyValueViewModel(item.Key, item.Value, item.Image) { Data = item.Data };
                newItem.IsSelected = item.IsSelected;
                // Only the item matching the single-selection key gets the highlight colour. The
                // GalbelixWhiteGray resource must exist, or the indexer throws.
                newItem.BackColor = (!string.IsNullOrWhiteSpace(selected) && (item.Key == selected)) ? (Color)rd["GalbelixWhiteGray"] : Color.Transparent;
                Items.Add(newItem);

            }
        }

        private ELKeyValueViewModel _selectedValue = null;
        public ELKeyValueViewModel SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                if (_selectedValue != value)
                {
                    _selectedValue = value;

                    // The owner receives the list copy that was tapped, not the source entry.
                    if (_owner != null)
                        _owner.SelectedValue = value;

                    this.OnPropertyChanged(nameof(SelectedValue));
                }
            }
        }

        public ICollection<ELKeyValueViewModel> SelectedValues
        {
            // Built from _source rather than Items, so selections hidden by the current filter are
            // still returned.
            get { return _source.Where(i => i.IsSelected).ToList(); }
            set
            {
                foreach (var item in _source)
                {
                    // Entries absent from value are cleared; the copies in Items keep their old
                    // flags until Filter runs again.
                    item.IsSelected = value.Contains(item);
                }
            }
        }

        async void ItemsList_Tapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is ELKeyValueViewModel elItem))
                return;

            if (!MultiSelect)
            {
                SelectedValue = elItem;

                // On a page that stays open, the list's own selection is cleared so the same row
                // can be tapped again.
                if (!IsClosable)
                    List.SelectedItem = null;

                if (AcceptCallback != null)
                    await AcceptCallback.Invoke(_source.Where(i => i.Key == elItem.Key).ToArray());

                if (IsClosable)
                    await Navigation.PopAsync();
            }
            else
            {
                elItem.IsSelected = !elItem.IsSelected;
                // Writes the toggle back to the first source entry with the same key, since elItem
                // is a copy made by Filter.
                _source.First(s => s.Key == elItem.Key).IsSelected = elItem.IsSelected;
                List.SelectedItem = null;
            }
        }

        void Del_Clicked(object sender, EventArgs e)
        {
            SearchText = string.Empty;
        }

        void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            lock (_lockerSCC)
            {
                dtLastChanged = DateTime.Now;
                if (!isStartedSCC)
                {
                    isStartedSCC = true;
                    // Only the first change since the last refresh starts a DelayRefresh loop;
                    // later changes just push the timestamp forward.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(DelayRefresh);
                }
            }
        }

        public async void DelayRefresh()
        {
            while (true)
            {
                await Task.Delay(700);
                lock (_lockerSCC)
                {
                    // Polls every 700 ms until 1000 ms have passed since the last change: text
                    // changed at 0 is checked at 700 (too soon) and 1400, so Filter runs 1000 to
                    // 1700 ms after the final change.
                    if ((DateTime.Now - dtLastChanged).TotalMilliseconds >= 1000)
                        break;
                }
            }
            lock (_lockerSCC)
            {
                // Clearing the flag lets the next text change start a new loop.
                isStartedSCC = false;
            }
            Filter();
        }

        async void OK_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsVisibleIndicator = true;

                if (AcceptCallback != null)
                    await AcceptCallback.Invoke(SelectedValues);

                if (IsClosable)
                    await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // A failure in the callback or the pop is shown as the base exception's text;
                // finally then hides the indicator, re-enabling editing.
                await DisplayAlert(null, ex.GetBaseException().ToString(), "OK");
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        /// <summary>
        /// True while a DelayRefresh loop is pending; read and written only under _lockerSCC.
        /// </summary>
        bool isStartedSCC;
    }
}
