/*
 * Shows a titled, grouped list of card statement operations and opens a detail page for whichever
 * operation is tapped. The constructor wraps the title and groups in a view model and binds the
 * page to it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.VelneLin.Data;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardOperationsView : ContentPage
    {
        public CardOperationsViewModel ViewModel { get; }

        public CardOperationsView(String title, IList<Grouping<string, ELCardStatementOperationViewModel>> operations) : 
            base()
        {
            InitializeComponent();
            ViewModel = new CardOperationsViewModel(title, operations);
            // The view model is bound only after InitializeComponent has built the XAML controls.
            BindingContext = ViewModel;
        }

        async void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
        async void ListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Taps without an item are ignored.
            if (e?.Item == null)
            {
                return;
            }
            var operation = e.Item as ELCardStatementOperationViewModel;
            // The detail page is pushed without animation. The row's selection is cleared only
            // after the push completes.
            await Navigation.PushAsync(new ELCardStatementView(operation), false);
            (sender as ListView).SelectedItem = null;
        }
    }
}
