/*
 * Shows a view over the current screen by placing itself on a transparent modal ContentPage.
 * OverlayContent sits in a white rounded Frame on a half-transparent black Grid, centered or
 * filling the page. ShowView pushes the page and HideView pops it. _page holds the pushed page, so
 * repeated calls to either method do nothing. With hideOnBackgroundTap, a tap on the dimmed area
 * calls HideView.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Controls
{
    /// <summary>
    /// Окно поверх текущей страницы: OverlayContent показывается в рамке на затемнённом фоне
    /// (модальной странице), пока не вызван HideView. Owner — элемент, открывший окно
    /// </summary>
    public class OverlayContentView : ContentView
    {
        public static readonly BindableProperty OverlayContentProperty = BindableProperty.Create(nameof(OverlayContent), typeof(View), typeof(OverlayContentView), default(View),
            propertyChanged: (b, o, n) => ((OverlayContentView)b)._frame.Content = (View)n);

        private readonly Frame _frame;
        private ContentPage _page;

        /// <param name="hideOnBackgroundTap">Закрывать окно нажатием на фон</param>
        /// <param name="owner">Элемент, открывший окно</param>
        /// <param name="fullScreen">Растянуть окно на всю страницу</param>
        public OverlayContentView(bool hideOnBackgroundTap, View owner, bool fullScreen)
        {
            Owner = owner;
            _frame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(16),
                Margin = new Thickness(16),
                HorizontalOptions = fullScreen ? LayoutOptions.Fill : LayoutOptions.Center,
                VerticalOptions = fullScreen ? LayoutOptions.Fill : LayoutOptions.Center
            };
            // Нажатие на само окно не должно доходить до фона
            _frame.GestureRecognizers.Add(new TapGestureRecognizer());
            // Black at alpha 0.5 dims the page underneath while leaving it visible.
            var background = new Grid { BackgroundColor = Color.FromRgba(0, 0, 0, 0.5), Children = { _frame } };
            if (hideOnBackgroundTap)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (s, e) => await HideView();
                background.GestureRecognizers.Add(tap);
            }
            Content = background;
        }

        public View Owner { get; }

        public View OverlayContent
        {
            get => (View)GetValue(OverlayContentProperty);
            set => SetValue(OverlayContentProperty, value);
        }

        public async Task ShowView()
        {
            if (_page != null)
                return;
            // This whole view becomes the page content, so the dimmed background covers the full
            // page.
            _page = new ContentPage { BackgroundColor = Color.Transparent, Content = this };
            NavigationPage.SetHasNavigationBar(_page, false);
            await Application.Current.MainPage.Navigation.PushModalAsync(_page, false);
        }

        public async Task HideView()
        {
            if (_page == null)
                return;
            var page = _page;
            // Cleared before the await, so a second HideView made while the pop is running returns
            // early.
            _page = null;
            // Pops only when this page is the topmost modal. If another modal is above it, or it
            // has already been removed, nothing is popped, but the page is still released.
            if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() == page)
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
            // Detaches this view from the old page so a later ShowView can place it on a new page.
            page.Content = null;
        }
    }
}
