// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: LoadApplication shows the app's pages
// (each page shown is platform-enabled, so its alerts are delivered, and gets Appearing/Disappearing), the
// activity's lifecycle becomes the app's start, sleep and resume, the back key goes to the pages first, and a
// link the activity is started or brought with (a VIEW intent) goes to the app's OnAppLinkRequestReceived.
// As the Android CarouselView renderer does, each carousel the pages hold keeps Position and CurrentItem
// together: setting one (an arrow button, a swipe) moves the other.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.StandIn;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private enum State
        {
            Uninitialized,
            OnCreate,
            OnStart,
            OnResume,
            OnPause,
            OnStop,
            OnRestart,
            OnDestroy,
        }

        private Application _application;
        private State _previousState = State.Uninitialized;
        private State _currentState = State.Uninitialized;
        private bool _updatePosted;
        private List<Page> _shown = new List<Page>();

        /// <summary>
        /// This and ToolbarResource are only stored here and nothing in this code reads them;
        /// Xamarin.Forms inflates the tab bar and the toolbar from the layout resources these ids
        /// name.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// A null application is not checked here and fails only when its events are subscribed;
        /// Xamarin.Forms' LoadApplication throws ArgumentNullException at once.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.SetCurrentApplication(application);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    PostUpdate();
            };
            application.DescendantAdded += (s, e) => PostUpdate();
            application.DescendantRemoved += (s, e) => PostUpdate();
            application.ModalPushed += (s, e) => PostUpdate();
            application.ModalPopped += (s, e) => PostUpdate();
            PostUpdate();
            CheckForAppLink(Intent);
        }

        protected override void OnNewIntent(global::Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        private void CheckForAppLink(global::Android.Content.Intent intent)
        {
            var link = intent?.Data?.ToString();
            if (intent?.Action == global::Android.Content.Intent.ActionView && !string.IsNullOrWhiteSpace(link))
                _application?.SendOnAppLinkRequestReceived(new System.Uri(link));
        }

        public override void OnBackPressed()
        {
            var navigation = _application?.MainPage?.Navigation;
            var modal = navigation?.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    navigation.PopModalAsync();
                return;
            }
            if (_application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(State.OnCreate);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(State.OnStart);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(State.OnRestart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(State.OnResume);
            PostUpdate();
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(State.OnPause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(State.OnStop);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SetState(State.OnDestroy);
        }

        private void SetState(State state)
        {
            _previousState = _currentState;
            _currentState = state;
            if (_application == null)
                return;
            if (_previousState == State.OnCreate && _currentState == State.OnStart)
                _application.SendStart();
            else if (_previousState == State.OnRestart && _currentState == State.OnStart)
                _application.SendResume();
            else if (_previousState == State.OnPause && _currentState == State.OnStop)
                _application.SendSleep();
        }

        private void PostUpdate()
        {
            if (_updatePosted)
                return;
            _updatePosted = true;
            new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() =>
            {
                _updatePosted = false;
                Update();
            });
        }

        /// <summary>Enables every page the app holds and sends Appearing/Disappearing for the pages now on screen.</summary>
        private void Update()
        {
            var main = _application?.MainPage;
            if (main == null)
                return;
            var pages = new[] { main }.Concat(main.Navigation.ModalStack).SelectMany(Pages).ToList();
            foreach (var carousel in pages.SelectMany(Elements).OfType<CarouselView>())
            {
                carousel.PropertyChanged -= OnCarouselPropertyChanged;
                carousel.PropertyChanged += OnCarouselPropertyChanged;
            }
            foreach (var page in pages)
            {
                if (page.IsPlatformEnabled)
                    continue;
                page.IsPlatformEnabled = true;
                page.PropertyChanged += OnPagePropertyChanged;
            }

            var shown = new List<Page>();
            if (_currentState == State.OnResume)
            {
                for (var page = main.Navigation.ModalStack.LastOrDefault() ?? main; page != null; page = Current(page))
                    shown.Add(page);
            }
            var appearing = shown.Except(_shown).ToList();
            foreach (var page in _shown.Except(shown).Reverse())
                page.SendDisappearing();
            var changed = !shown.SequenceEqual(_shown);
            _shown = shown;
            if (changed)
                Phone.OnScreenChanged();
            foreach (var page in appearing)
                page.SendAppearing();
        }

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail")
                PostUpdate();
        }

        private static void OnCarouselPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var carousel = (CarouselView)sender;
            var items = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (e.PropertyName == nameof(CarouselView.Position) && carousel.Position >= 0 && carousel.Position < items.Count)
                ((IElementController)carousel).SetValueFromRenderer(CarouselView.CurrentItemProperty, items[carousel.Position]);
            else if (e.PropertyName == nameof(CarouselView.CurrentItem) && items.Contains(carousel.CurrentItem))
                ((IElementController)carousel).SetValueFromRenderer(CarouselView.PositionProperty, items.IndexOf(carousel.CurrentItem));
        }

        /// <summary>The page's elements, with its lists' headers and footers.</summary>
        private static IEnumerable<Element> Elements(Element element)
        {
            var children = ((IElementController)element).LogicalChildren.Where(c => !(c is Page));
            if (element is ListView list)
                children = children.Append(list.HeaderElement).Append(list.FooterElement).Where(c => c != null);
            return children.SelectMany(Elements).Prepend(element);
        }

        private static IEnumerable<Page> Pages(Page page)
        {
            var children = page switch
            {
                NavigationPage navigation => navigation.Pages,
                TabbedPage tabbed => tabbed.Children,
                CarouselPage carousel => carousel.Children,
                FlyoutPage flyout => new[] { flyout.Flyout, flyout.Detail },
                _ => Enumerable.Empty<Page>(),
            };
            return new[] { page }.Concat(children.Where(p => p != null).SelectMany(Pages));
        }

        private static Page Current(Page page) => page switch
        {
            NavigationPage navigation => navigation.CurrentPage,
            TabbedPage tabbed => tabbed.CurrentPage,
            CarouselPage carousel => carousel.CurrentPage,
            FlyoutPage flyout => flyout.Detail,
            _ => null,
        };
    }
}
