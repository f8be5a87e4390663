/*
 * Shows a notification list page. The constructor creates a NotifyViewModel with this page as its
 * IBaseViewModelPage, so the view model can show alerts and read or set the title. The page binds
 * to that view model. A tap on a row reaches ShowItem by one of two routes: on iOS through a
 * TapGestureRecognizer attached to each row's StackLayout when its binding context changes, and
 * elsewhere through the ItemTapped handler. A context menu item passes its bound row to
 * ViewModel.DeleteNotify.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotifyView : ContentPage, IBaseViewModelPage
    {
        #region -- Public constructor ---------------------------------------

        /// <summary>
        /// Конструктор
        /// </summary>
        public NotifyView()
        {
            InitializeComponent();
            Title = "Уведомления"; //Не локализовано
            // The view model keeps a reference to this page and calls back through the interface
            // members at the end of the class.
            ViewModel = new NotifyViewModel(this);
            BindingContext = ViewModel;
        }

        #endregion

        #region -- Public properties ----------------------------------------

        public NotifyViewModel ViewModel { get; private set; }

        #endregion

        #region -- Interface notification ----------------------------------

        /// <summary>
        /// Интерфейс изменения BindingContext
        /// </summary>
        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
                return;

            // Only StackLayout senders get a recognizer, and any other element raising this event
            // is ignored.
            if (!(sender is StackLayout list))
                return;

            // The Count check stops a second recognizer being added when the binding context
            // changes again, which would make List_TappedIOS run twice per tap.
            if (Device.RuntimePlatform == "iOS" && list.GestureRecognizers.Count == 0)
            {
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += List_TappedIOS;
                list.GestureRecognizers.Add(tapGesture);
            }
        }

        /// <summary>
        /// Нажали на список Android
        /// </summary>
        public void List_TappedAndroid(object sender, ItemTappedEventArgs e)
        {
            // On iOS, taps are handled by the gesture recognizer path instead, so this returns
            // early to avoid opening the detail page twice.
            if (Device.RuntimePlatform == "iOS")
                return;

            ShowItem(e.Item as ELNotifyViewModel);
        }

        /// <summary>
        /// Нажали на список IOS 
        /// </summary>
        public void List_TappedIOS(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform != "iOS")
                return;

            // The sender is the tapped StackLayout, and its BindingContext is the row's item.
            BindableObject bindableObject = sender as BindableObject;

            if (bindableObject == null)
                return;

            ShowItem(bindableObject.BindingContext as ELNotifyViewModel);

        }

        /// <summary>
        /// Переход к параметрам
        /// </summary>
        private void ShowItem(ELNotifyViewModel item)
        {
            // The item is null when the sender or event item is not an ELNotifyViewModel.
            if (item == null)
                return;

            // The detail page shares the same view model. The push is not animated and is not
            // awaited.
            Navigation.PushAsync(new NotifyDetailView(ViewModel, item), false);
        }

        #endregion

        #region -- Interface action handler --------------------------------

        /// <summary>
        /// Кнопка Назад
        /// </summary>
        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Нажали ла удалить итем
        /// </summary>
        async void DelNotify_Clicked(object sender, EventArgs e)
        {
            var mi = sender as MenuItem;

            if (mi == null)
                return;

            //Вытаскиваем из MenuItem контекст
            if (!(mi.BindingContext is ELNotifyViewModel item))
                return;

            await ViewModel.DeleteNotify(item);
        }

        #endregion

        #region -- IBasePage implementation ---------------------------------

        /// <summary>
        /// Интерфейс вывода сообщения
        /// </summary> 
        Task IBaseViewModelPage.DisplayAlert(String title, String message, String cancel)
        {
            // These explicit interface members forward to the ContentPage's own DisplayAlert and
            // Title.
            return DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// Интерфейс вывода сообщения
        /// </summary> 
        Task<Boolean> IBaseViewModelPage.DisplayAlert(String title, String message, String accept, String cancel)
        {
            return DisplayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// Интерфейс получения заголовка
        /// </summary> 
        String IBaseViewModelPage.Title { get => base.Title; set => base.Title = value; }

        #endregion 
    }
}
