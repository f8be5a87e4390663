/*
 * Shows the details of one operation on a Xamarin.Forms page. The constructor builds a view model
 * from the operation and binds it to the page. Each button handler then either pops back or pushes
 * the repeat, save-as-template or receipt page, built from the same stored operation.
 */
using System;
using System.Linq;
using ObvaTo.VelneLin.Data;
using ObvaTo.NorsaTec.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OperationStateView : ContentPage, IBaseViewModelPage
	{
		/// <summary>
		/// Kept so every navigation handler can pass the same operation to the page it opens.
		/// </summary>
		private readonly OperationData _operation;

		public OperationStateViewModel ViewModel { get; private set; }

		public OperationStateView(OperationData data, bool isAfterOperationConfirm = false)
		{
			InitializeComponent();

			_operation = data;

			// Built before BindingContext is set, so the bindings see a fully constructed view
			// model.
			ViewModel = new OperationStateViewModel(this, _operation, isAfterOperationConfirm);

			Title = "Подробности";

			BindingContext = ViewModel;
		}

		/// <summary>
		/// Clearing the selection leaves no row highlighted after a tap.
		/// </summary>
		private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

		private async void Back_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private async void Repeat_Clicked(object sender, EventArgs e)
		{
			var operation = new OperationView(0, 0, _operation.Id, string.Empty, _operation.BigImage, null);
			await Navigation.PushAsync(operation, false);
		}

		private async void SaveAsTemplate_Clicked(object sender, EventArgs e)
		{
			// ToList takes a snapshot of the current details, so later additions to or removals
			// from the view model's collection do not reach the template page.
			var template = new TemplateView(_operation, ViewModel.Details.ToList(), ViewModel.Caption);
			await Navigation.PushAsync(template, false);
		}

		private async void Receipt_Clicked(object sender, EventArgs e)
		{
			var view = new OperationReceiptView(_operation);
			await Navigation.PushAsync(view, false);
		}

		private void OpenInformation(object sender, EventArgs e)
		{
			ViewModel.IsDataMode = true;
		}
	}
}
