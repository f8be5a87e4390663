using Xamarin.Forms;

namespace ObvaTo.VelneLin.ViewModels
{
    /// <summary>
    /// View model of a page of type TView, which the navigation service creates for it.
    /// </summary>
    public interface IViewModel<out TView> : IViewModel
        where TView : Page
    {
    }

    /// <summary>
    /// Расширение view model
    /// </summary>
    public interface IViewModelExtension
    {
    }
}
