/*
 * Hosts a page bound to a view model built from the page and a string dictionary; leaving it by
 * the back handler or the hardware back button awaits the view model's Decline, then pops the
 * page.
 */
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SbpC2BBindingsAccountBindingView : ContentPage
    {
        #region Properties

        public SbpC2BBindingsAccountBindingViewModel ViewModel { get; }

        #endregion

        #region Constructor

        public SbpC2BBindingsAccountBindingView(Dictionary<string, string> data)
        {
            InitializeComponent();
            BindingContext = ViewModel = new SbpC2BBindingsAccountBindingViewModel(this, data);
        }

        #endregion

        #region Event Handlers

        async void Back_Clicked(object sender, EventArgs e)
        {
            // Decline is awaited before popping, so it completes while this page is still on the
            // navigation stack.
            await ViewModel.Decline();
            await Navigation.PopAsync();
        }

        #endregion

        #region Override Methods

        protected override bool OnBackButtonPressed()
        {
            Back_Clicked(null, null);

            // Returning true cancels the default back navigation, since Back_Clicked pops the page
            // itself after declining.
            return true;
        }

        #endregion
    }
}
