using System.Threading.Tasks;
using ObvaTo.VelneLin.Services;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.ViewModels
{
    /// <summary>
    /// Переход на страницу по её view model
    /// </summary>
    public static class NavigationExtensions
    {
        /// <summary>
        /// Creates the page, binds it to the view model, shows it, then initializes the view model.
        /// </summary>
        public static async Task PushAsync<TView>(this INavigation navigation, IViewModel<TView> viewModel, bool animated, FsBaseNavigationService navigationService)
            where TView : Page, new()
        {
            viewModel.NavigationService = navigationService;
            await navigation.PushAsync(new TView { BindingContext = viewModel }, animated);
            await viewModel.InitializeAsync();
        }

        /// <summary>
        /// Shows the page and waits for the result that its view model reports.
        /// </summary>
        public static async Task<TResult> PushAndWaitAsync<TView, TResult>(this INavigation navigation, IViewModel<TView, TResult> viewModel, bool animated, FsBaseNavigationService navigationService)
            where TView : Page, new()
        {
            await navigation.PushAsync(viewModel, animated, navigationService);
            return await viewModel.Waiting.Task;
        }
    }
}
