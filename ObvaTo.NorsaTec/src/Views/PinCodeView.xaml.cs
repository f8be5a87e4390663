/*
 * A Xamarin.Forms page for entering a PIN code. It creates a PinCodeViewModel that is given the
 * page itself, binds to it, and exposes the alert and title members through IBaseViewModelPage.
 * OnClose refreshes the supplied InfoView's view model before popping this page.
 */
using System.Threading.Tasks;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinCodeView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
    {
        /// <summary>
        /// Set once in the constructor; OnClose refreshes its view model.
        /// </summary>
        private InfoView _infoView;

        public PinCodeViewModel ViewModel { get; private set; }

        #region IBaseViewModelPage

        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }

        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }

        string IBaseViewModelPage.Title
        {
            get => Title;
            set => Title = value;
        }

        #endregion



        public async Task OnClose()
        {
            _infoView.ViewModel.Refresh();
            // The refresh runs before the pop, so the InfoView is updated by the time this page
            // leaves the stack.
            await Navigation.PopAsync();
        }
        public PinCodeView(InfoView infoView)
        {
            InitializeComponent();
            Title = "ПИН-код";
            ViewModel = new PinCodeViewModel(this);
            _infoView = infoView;
            BindingContext = ViewModel;
        }

        /// <summary>
        /// When the first PIN entry is completed, focus moves to the second; completion of any
        /// other entry does nothing.
        /// </summary>
        void Entry_Completed(System.Object sender, System.EventArgs e)
        {
            if (sender == ePin)
            {
                ePin2.Focus();
            }
        }

        /// <summary>
        /// Pops without refreshing the InfoView, unlike OnClose.
        /// </summary>
        private async void Back_Clicked(object sender, System.EventArgs e) { await Navigation.PopAsync(); }
    }
}
