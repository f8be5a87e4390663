/*
 * A Xamarin.Forms page that builds an OperationViewModel from its constructor arguments, binds its
 * XAML to it and passes itself in as the view model's IOperationViewModelPage. Its public Task
 * methods push the confirmation page, pop this page or prompt about outgoing fast-payment
 * transfers, for callers holding that interface. The click handlers show info alerts or go back.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationView : ContentPage, IOperationViewModelPage
    {
        public OperationViewModel ViewModel { get; private set; }
        
        public OperationView(int catalogId, int templateId, int repeatOperationId, string caption, string bigImage, Dictionary<string, string> addInitData, string respondentCode = "")
        {
            InitializeComponent();

            // The view model is created after InitializeComponent and assigned before
            // BindingContext, so bindings resolve against the finished instance.
            ViewModel = new OperationViewModel(this, catalogId, templateId, repeatOperationId, caption, bigImage, addInitData, respondentCode);
            Title = "Новый платеж";
            this.BindingContext = ViewModel;
        }

        public async System.Threading.Tasks.Task OnNext()
        {
            // The confirmation page is handed this page, not the view model, and is pushed without
            // animation.
            await Navigation.PushAsync(new OperationConfirmView(this), false);
        }

        public async System.Threading.Tasks.Task OnClose()
        {
            await Navigation.PopAsync();
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Info_Clicked(object sender, EventArgs e)
        {
            await DisplayAlert(ViewModel.Caption, ViewModel.Description, "OK");
        }

        private async void PropInfo_Clicked(object sender, EventArgs e)
        {
            // Both checks return silently if the sender isn't an ImageButton or its binding
            // context isn't a property view model, such as a button reused outside the property
            // item template.
            ImageButton btn = sender as ImageButton;
            if (btn == null)
                return;

            OperationPropertyViewModel operationPropertyViewModel = btn.BindingContext as OperationPropertyViewModel;
            if (operationPropertyViewModel == null)
                return;

            await DisplayAlert(operationPropertyViewModel.Caption, operationPropertyViewModel.Description, "OK");
        }

        public async System.Threading.Tasks.Task OnCheckSbpAgree()
        {
            PersonInfoData personInfoData = await BankClientService.GetPersonInfoAsync();
            // The alert appears only when outgoing fast-payment transfers are off; choosing "Нет"
            // ends the method with nothing changed.
            if (personInfoData.EnableSbpOut)
                return;

            var accept = await DisplayAlert(null, "Необходимо установить разрешение на исходящие переводы по системе быстрых платежей.\nНастроить сейчас?", "Да", "Нет");
            if (accept)
            {
                // EnableSbpOut is always false here, because the method returned earlier when it
                // was true; the settings page starts from both current flags.
                SbpSetEnableView sbpSetEnableView = new SbpSetEnableView(null, personInfoData.EnableSbpIn, personInfoData.EnableSbpOut);
                await Navigation.PushAsync(sbpSetEnableView, false);
            }
        }
    }
}
