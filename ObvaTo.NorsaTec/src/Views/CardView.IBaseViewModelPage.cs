/*
 * Makes the card page usable as an IBaseViewModelPage by passing its alert and title members to
 * the ContentPage versions, so view models can show dialogs and set the title through the
 * interface.
 */
using System.Threading.Tasks;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{

    public partial class CardView : ContentPage, IBaseViewModelPage
    {
        /// <summary>
        /// Static, so these heights are shared by every CardView instance.
        /// </summary>
        private static double SwHeight = 0;
        private static double HistoryLayoutHeight = 200;

        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// The task gives true when the accept button is tapped and false for cancel.
        /// </summary>
        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }

        string IBaseViewModelPage.Title { get => base.Title; set => base.Title = value; }
    }
}
