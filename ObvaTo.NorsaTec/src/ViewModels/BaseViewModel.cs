/*
 * Gives the app's view models one shared base, derived from FsBaseViewModel, that adds no members.
 */
using ObvaTo.VelneLin.Controls;
using System.Runtime.CompilerServices;

namespace ObvaTo.NorsaTec.ViewModels
{
    public class BaseViewModel : FsBaseViewModel
    {
        public BaseViewModel()
            : base()
        {
        }
    }
}
