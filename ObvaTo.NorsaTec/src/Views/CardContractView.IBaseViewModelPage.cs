/*
 * Exposes this page's alert dialogs and title to view models through IBaseViewModelPage by
 * forwarding each member to the ContentPage base.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;
using System.Threading.Tasks;
using OxyPlot.Xamarin.Forms;
using ObvaTo.NorsaTec.ExpensesAnalysis;
using OxyPlot;
using OxyPlot.Series;

namespace ObvaTo.NorsaTec.Views
{
    public partial class CardContractView : ContentPage, IBaseViewModelPage
    {
        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }
        /// <summary>
        /// The task's result is true when the user taps the accept button.
        /// </summary>
        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }
        string IBaseViewModelPage.Title { get => base.Title; set => base.Title = value; }

        static double SwHeight = 0;
        /// <summary>
        /// Read once, when the class is first used, so Application.Current.MainPage must already be
        /// set.
        /// </summary>
        static double HistoryLayoutHeight = Application.Current.MainPage.Height;
    }
}
