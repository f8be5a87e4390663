/*
 * Hosts the forecast screen for one contract: it builds a view model around the contract and binds
 * to it, and passes itself to the view model so the view model can show alerts and set the title
 * through IBaseViewModelPage.
 */
using ObvaTo.VelneLin.Data;
using ObvaTo.NorsaTec.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ContractForecastView : ContentPage, IBaseViewModelPage {
    public ContractForecastViewModel ViewModel { get; private set; }

    public ContractForecastView(ContractData contract) {
      InitializeComponent();

      ViewModel = new ContractForecastViewModel(this, contract);

      // Bindings resolve against the view model only once it is set as the binding context.
      base.BindingContext = ViewModel;
    }

    /// <summary>
    /// Clearing the selection stops a tapped row from staying highlighted.
    /// </summary>
    private void ListView_ItemTapped(object sender, EventArgs e) {
      ((ListView)sender).SelectedItem = null;
    }

    private async void Back_Clicked(object sender, EventArgs e) {
      await Navigation.PopAsync();
    }

    Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel) {
      return base.DisplayAlert(title, message, cancel);
    }

    /// <summary>
    /// Forwards to the page's alert, whose task yields true when accept is chosen.
    /// </summary>
    Task<bool> IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel) {
      return base.DisplayAlert(title, message, accept, cancel);
    }

    /// <summary>
    /// Reads and writes go straight to the page's own title.
    /// </summary>
    string IBaseViewModelPage.Title { get => base.Title; set => base.Title = value; }
  }
}
