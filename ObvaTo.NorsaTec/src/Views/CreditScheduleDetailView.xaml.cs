/*
 * Shows a page bound to the view model passed to its constructor, and a back handler that removes
 * the page from the navigation stack.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditScheduleDetailView : ContentPage, ObvaTo.NorsaTec.ViewModels.IBaseViewModelPage
    {
        public ELCreditOperationScheduleViewModel ViewModel { get; private set; }

        public CreditScheduleDetailView(ELCreditOperationScheduleViewModel element)
        {
            InitializeComponent();

            this.ViewModel = element;

            // XAML bindings on this page resolve against the view model given to the constructor.
            this.BindingContext = ViewModel;
        }

        async void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            // Returns to the page that pushed this one.
            await this.Navigation.PopAsync();
        }

    }
}
