/*
 * A catalog page that lists a folder's entries, opens a deeper page for each tapped entry and
 * refreshes its view model after the user stops typing a search. Tapping a folder pushes another
 * instance of this page; tapping any other type pushes an OperationView. Search keystrokes share a
 * lock, a last-change timestamp and a started flag with one delayed refresh loop.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.NorsaTec.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogFolderView : ContentPage, IBaseViewModelPage
    {
        public CatalogFolderViewModel ViewModel { get; private set; }

        /// <summary>
        /// Passed on unchanged to every page opened from this one.
        /// </summary>
        private Dictionary<string, string> _addInitData;

        private object _lockerSCC = new object();
        private DateTime dtLastChanged = DateTime.MinValue;
        private bool isStartedSCC = false;

        public CatalogFolderView(int catalogId, string caption, string picture, Dictionary<string, string> addInitData)
        {
            InitializeComponent();

            ViewModel = new CatalogFolderViewModel(this, catalogId, caption, picture);
            _addInitData = addInitData;

            this.BindingContext = ViewModel;
        }

        private async void CatalogListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            ELCatalogViewModel template = e.Item as ELCatalogViewModel;

            // Folders nest another instance of this page, so browsing can go any number of levels
            // deep.
            if (template.CatalogType == CatalogsTypes.Folder)
            {
                await Navigation.PushAsync(new CatalogFolderView(template.Id, template.Caption, template.Picture, _addInitData), false);
            }
            else
            {
                await Navigation.PushAsync(new OperationView(template.Id, 0, 0, template.Caption, template.Data.BigImage, _addInitData, ""), false);
            }

            ((ListView)sender).SelectedItem = null;
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void Del_Clicked(object sender, EventArgs e)
        {
            ViewModel.SearchText = string.Empty;
            ViewModel.Refresh();
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            lock (_lockerSCC)
            {
                dtLastChanged = DateTime.Now;
                // The flag lets only one DelayRefresh loop run; later keystrokes just move the
                // timestamp forward.
                if (!isStartedSCC)
                {
                    isStartedSCC = true;
                    Device.BeginInvokeOnMainThread(DelayRefresh);
                }
            }
        }

        public async void DelayRefresh()
        {
            bool Changed = true;

            while (Changed)
            {
                await Task.Delay(700);

                // The loop stops once 1000 ms pass without a keystroke: typing at 0 ms gives
                // checks at 700 (still changed) and 1400 (stop), so Refresh runs about 1.4 s after
                // the last change.
                lock (_lockerSCC)
                    Changed = (DateTime.Now - dtLastChanged).TotalMilliseconds < 1000;
            }

            // The flag is cleared before Refresh, so a keystroke arriving afterwards starts a new
            // loop.
            lock (_lockerSCC)
                isStartedSCC = false;

            ViewModel.Refresh();
        }
    }
}
