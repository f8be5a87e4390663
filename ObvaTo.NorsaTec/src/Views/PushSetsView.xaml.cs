/*
 * Code-behind for a Xamarin.Forms page: it creates a PushSetsViewModel from itself and an
 * InfoViewModel, binds it, and pops itself off the navigation stack through OnClose or the back
 * button.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PushSetsView : ContentPage, ICloseViewModelPage
    {
        public PushSetsViewModel ViewModel { get; private set; }
        public PushSetsView(InfoViewModel infoVM)
        {
            InitializeComponent();
            // Passing this gives the view model the page as an ICloseViewModelPage, exposing
            // OnClose.
            ViewModel = new PushSetsViewModel(this, infoVM);
            BindingContext = ViewModel;
        }
        public async System.Threading.Tasks.Task OnClose()
        {
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Same pop as OnClose, triggered by the back control.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
