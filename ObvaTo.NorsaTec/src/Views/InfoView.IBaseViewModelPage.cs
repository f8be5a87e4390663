/*
 * Lets view models show alerts and set the title on InfoView through the page interface, with each
 * explicit member forwarding to the ContentPage base.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.Views {
    public partial class InfoView : ContentPage, ViewModels.IBaseViewModelPage {
        Task ViewModels.IBaseViewModelPage.DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(title, message, cancel);
        /// <summary>
        /// The task resolves to true when the accept button is chosen.
        /// </summary>
        Task<bool> ViewModels.IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel) => base.DisplayAlert(title, message, accept, cancel);
        string ViewModels.IBaseViewModelPage.Title { get => base.Title; set => base.Title = value; }

    }
}
