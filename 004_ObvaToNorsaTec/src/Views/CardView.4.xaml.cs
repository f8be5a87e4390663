using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardView : ContentPage, IBaseViewModelPage
    {
    }
}
