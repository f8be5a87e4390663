/*
 * Shows a template page for an operation, binding it to a TemplateViewModel that is given this
 * page, the operation data, details, caption and optional template data. The constructor must run
 * InitializeComponent first so the named controls exist, then creates the view model and sets up
 * the ND date picker. OnClose broadcasts a refresh message before leaving the page, while the Back
 * button only pops it.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplateView : ContentPage, IOperationViewModelPage, ICloseViewModelPage, IBaseViewModelPage
    {
        public TemplateViewModel ViewModel { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public TemplateView(ObvaTo.VelneLin.Data.OperationData od, List<ELKeyValueViewModel> details, String caption, ObvaTo.VelneLin.Data.TemplateData td = null)
        {

            InitializeComponent();

            ConfirmButton.On<iOS>().SetCanBecomeFirstResponder(true);

            // The view model receives this page itself, so it can call back through the page
            // interfaces.
            ViewModel = new TemplateViewModel(this, od, details, caption, td);

            BindingContext = ViewModel;

            // The allowed range runs from tomorrow to one year after today.
            ND.MinimumDate = DateTime.Today.AddDays(1);

            ND.Date = ViewModel.NextDate;

            ND.MaximumDate = DateTime.Today.AddYears(1);

            // Shows day.month.year followed by the abbreviated weekday name.
            ND.Format = "dd.MM.yyyy, ddd";

        }


        /// <summary>
        /// Закрыть страницу
        /// </summary>
        /// <returns></returns>
        public async Task OnClose()
        {
            // Sent before popping so subscribers to "OnRefreshTemplates" get this page as sender.
            MessagingCenter.Send<Xamarin.Forms.Page>(this, "OnRefreshTemplates");

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Unlike OnClose, this leaves without sending the refresh message.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public Task OnNext()
        {
            return null;
        }

        /// <summary>
        /// Пересоздать проверочный код
        /// </summary>
        public void ReCreateVerifyCode()
        {
            // Hands the request straight to the view model.
            ViewModel.ReCreateVerifyCode();
        }

        /// <summary>
        /// Проверка пользовательского соглашения на СБП
        /// </summary>
        /// <returns></returns>
        public async Task OnCheckSbpAgree()
        {
        }
    }
}
