/*
 * A view model tied to a Page type that also exposes a Waiting object typed by its result.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.ViewModels;

public interface IViewModel<out TView, TResult> : IViewModel<TView>, IViewModel, INotifyPropertyChanged
  where TView : Page
{
    TaskWaiting<TResult> Waiting { get; }
}
