/*
 * Hosts a view model built from the alias held by the InfoView that opened this page, and hands
 * the view model this page so it can show alerts, change the title and close itself. OnClose
 * refreshes the opening view's view model before popping, while the back button pops without
 * refreshing.
 */
namespace ObvaTo.NorsaTec.Views {
	using System;
	using System.CodeDom.Compiler;
	using System.Diagnostics.CodeAnalysis;
	using System.Xml.Serialization;
	using System.Runtime.CompilerServices;
	using global::Xamarin.Forms;
	using System.Threading.Tasks;
	using ObvaTo.NorsaTec.ViewModels;

	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ChangeLoginView : global::Xamarin.Forms.ContentPage, ICloseViewModelPage, IBaseViewModelPage {
		
		/// <summary>
		/// Kept so OnClose can refresh the page underneath before returning to it.
		/// </summary>
		private InfoView _infoView;

		public ChangeLoginViewModel ViewModel { get; private set ; }

		public ChangeLoginView (InfoView infoView) 
		{
			// generată de compilator
			InitializeComponent();

			this.Title = "Смена логина";
			_infoView = infoView;
			// Passing this page lets the view model call OnClose and the alert methods through its
			// interfaces.
			ViewModel = new ChangeLoginViewModel(this, infoView.ViewModel.Alias);
			BindingContext = ViewModel;
		}

		/// <summary>
		/// Refresh runs before the pop, so the info view holds updated data when it reappears.
		/// </summary>
		public async Task OnClose() {
			_infoView.ViewModel.Refresh();
			await this.Navigation.PopAsync();
		}
		private async void Back_Clicked(object sender, EventArgs e)
		{
			// Leaves without refreshing the info view.
			await this.Navigation.PopAsync();
		}
		
		/// <summary>
		/// These explicit interface members forward to the inherited ContentPage alert methods and
		/// Title property.
		/// </summary>
		Task IBaseViewModelPage.DisplayAlert(string title, string message, string cancel)
		{
			return base.DisplayAlert(title, message, cancel);
		}

		Task< bool > IBaseViewModelPage.DisplayAlert(string title, string message, string accept, string cancel)
		{
			return base.DisplayAlert(title, message, accept, cancel);
		}

		string IBaseViewModelPage.Title
		{
			get
			{
				return this.Title;
			}
			set
			{
				this.Title = value;
			}
		}
	}
}
