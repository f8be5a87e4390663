/*
 * Shows the app version and device model on a Xamarin.Forms page that binds to itself. Both values
 * are read once from App.ClientDeviceInfo in the constructor, and a back button returns to the
 * previous page.
 */
using ObvaTo.VelneLin.Data;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentPage
    {
        public AboutView()
        {
            InitializeComponent();

            // The page is its own binding context, so the XAML bindings resolve to AppVersion and
            // AppDevice, and the assignments below refresh them.
            BindingContext = this;

            ClientDeviceInfo clientDeviceInfo = App.ClientDeviceInfo;
            AppVersion = clientDeviceInfo.AppVersion;
            AppDevice = clientDeviceInfo.Model;
        }

        #region Версия

        private string _appVersion;
        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                // The comparison skips the change notification when the same string is assigned
                // again.
                if (_appVersion != value)
                {
                    _appVersion = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _appDevice;
        public string AppDevice
        {
            get { return _appDevice; }
            set
            {
                if (_appDevice != value)
                {
                    _appDevice = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion 

        /// <summary>
        /// Обработчик сигнала - нажата кнопка назад
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack.
            await Navigation.PopAsync();
        }
    }
}
