/*
 * Code-behind for a compiled XAML page that sends its back and refresh button clicks to the view
 * model held in the page's binding context.
 */
using System;
using ObvaTo.VelneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpGetUidInfoView : ContentPage
    {
        /// <summary>
        /// The cast runs on every read, so BindingContext must already hold this view model type
        /// before either click handler fires, or the cast throws.
        /// </summary>
        public SbpGetUidInfoBaseViewModel ViewModel => (SbpGetUidInfoBaseViewModel)BindingContext;

        public SbpGetUidInfoView()
        {
            InitializeComponent();
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            ViewModel.Close();
        }

        private void Refresh_Clicked(object sender, EventArgs e)
        {
            ViewModel.Refresh();
        }        
    }
}
