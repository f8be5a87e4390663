/*
 * Wraps a single Xamarin.Forms INavigation stack that SetRoot must supply before any other call,
 * because every method dereferences the stored field without a null check. Pushes hand the view
 * model, the animation flag and this service to PushAsync and PushAndWaitAsync overloads that take
 * a view model. Remove finds the page by its binding context rather than by page reference.
 */
using ObvaTo.VelneLin.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Services
{
    public class FsBaseNavigationService
    {
        internal INavigation navigation;

        public void SetRoot(INavigation navigation)
        {
            this.navigation = navigation;
        }

        public Task PushAsync<TView>(IViewModel<TView> viewModel, bool animated = false) where TView : Page, new()
        {
            return navigation.PushAsync(viewModel, animated, this);
        }

        public Task<TResult> PushAndWaitAsync<TView, TResult>(IViewModel<TView, TResult> viewModel, bool animated = false) where TView : Page, new()
        {
            return navigation.PushAndWaitAsync(viewModel, animated, this);
        }

        public Task PopAsync(bool animated = true)
        {
            return navigation.PopAsync(animated);
        }

        public void Remove<TView>(IViewModel<TView> viewModel) where TView : Page
        {
            // Takes the first stack page whose BindingContext is this exact view model instance;
            // if no page matches, nothing is removed and no error is raised.
            var page = navigation.NavigationStack.FirstOrDefault(p => p.BindingContext == viewModel);

            if (page != null)
            {
                navigation.RemovePage(page);
            }
        }
    }
}
