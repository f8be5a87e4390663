using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace ObvaTo.NorsaTec.Views
{
    public partial class InfoView : ContentPage, IBaseViewModelPage
    {
    }
}
