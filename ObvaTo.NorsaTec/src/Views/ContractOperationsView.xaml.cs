/*
 * Shows grouped statement operations in a list, built from the given title, groups and alias, and
 * opens a detail page for a tapped operation after copying the alias onto it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ObvaTo.NorsaTec.ViewModels;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin;

namespace ObvaTo.NorsaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContractOperationsView : ContentPage
    {
        public ContractOperationsViewModel ViewModel { get; }

        public ContractOperationsView(string title, IList<Grouping<string, ELAccountStatementOperationViewModel>> operations, string alias)
        {
            InitializeComponent();
            ViewModel = new ContractOperationsViewModel(title, operations, alias);
            // The view model is bound only after InitializeComponent, so XAML bindings resolve
            // against it.
            BindingContext = ViewModel;
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no item returns before navigating.
            if (e?.Item == null)
                return;

            var item = e.Item as ELAccountStatementOperationViewModel;
            item.Alias = ViewModel.Alias;
            // Push runs unanimated; the selection is cleared afterwards so the row does not stay
            // highlighted.
            await Navigation.PushAsync(new ELAccountStatementView(item), false);
            ((ListView)sender).SelectedItem = null;
        }
    }
}
