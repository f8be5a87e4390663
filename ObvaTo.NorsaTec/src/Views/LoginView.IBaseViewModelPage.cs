/*
 * Makes LoginView implement IBaseViewModelPage explicitly. Alerts and the title are passed
 * straight to the ContentPage members, so view models can use the page through the interface.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Essentials;

namespace ObvaTo.NorsaTec.Views
{
    public partial class LoginView : ContentPage, ICloseViewModelPage, IBaseViewModelPage
    {
        #region Свойства ICloseViewModelPage

        Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel) =>
                    DisplayAlert(title, message, cancel);

        Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel) =>
                    DisplayAlert(title, message, accept, cancel);

        string IBaseViewModelPage.Title { get { return Title; } set { Title = value; } }

        #endregion

        #region Поля и свойства

        /// <summary>
        /// Static, so a single lock object is shared by every LoginView instance.
        /// </summary>
        private static readonly object _lockerStartInit = new object();

        private static Boolean _isStartInit = false;

        #endregion
    }
}
