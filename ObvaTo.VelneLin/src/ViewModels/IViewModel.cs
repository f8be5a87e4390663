/*
 * Base contract for view models: change notification, an extension object, a settable navigation
 * service and an async initializer that is internal to this assembly.
 */
using ObvaTo.VelneLin.Services;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.ViewModels;

public interface IViewModel : INotifyPropertyChanged
{
    IViewModelExtension Extension { get; }

    internal Task InitializeAsync();

    FsBaseNavigationService NavigationService { get; set; }
}
