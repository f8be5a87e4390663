/*
 * Shows a final status page whose caption and message are chosen once in the constructor from the
 * State value, and binds the XAML to itself through BindingContext. Callers can await Waiting,
 * which completes when the page is left. Both buttons go through OnClose, which tries to open
 * redirectUrl, pops the page, then completes Waiting. The back button completes Waiting without
 * opening the URL.
 */
using ObvaTo.VelneLin.Services;
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SbpC2BBindingsFinalView : ContentPage
    {
        private string redirectUrl;

		public enum State { Accepted, Declined, Deleted, DuplicateAccepted }

		public TaskCompletionSource<object> Waiting { get; }
		public string Caption { get; }
		public string Name { get; }
		public string MerchantName { get; }
		public string MerchantInfo { get; }
		public bool NameIsVisible { get; }
		public string Text { get; }

		public SbpC2BBindingsFinalView(string redirectUrl, string name, string merchantName, string merchantInfo, State state)
		{
			InitializeComponent();

			Waiting = new TaskCompletionSource<object>();

			this.redirectUrl = redirectUrl;
			Name = name;
			MerchantName = merchantName;
			MerchantInfo = merchantInfo;
			// Name shows separately only when it differs from the merchant name. DuplicateAccepted
			// reuses this flag to leave the name out of its message.
			NameIsVisible = name != merchantName;
			Caption = "Привязка счета к ТСП";

			switch (state)
			{
				case State.Accepted:
					Text = $"Привязка счета оформлена";
					break;
				case State.Declined:
					Text = $"Привязка счета не оформлена";
					break;
				case State.Deleted:
					Text = $"Привязка счета отключена";
					Caption = "Привязка счета";
					break;
				case State.DuplicateAccepted:
					// For name "A" and merchant "B" this yields "'A' ". Equal names yield nothing,
					// so no duplicate appears.
					name = NameIsVisible ? $"'{name}' " : "";
					Text = $"Привязка счета {name}для ТСП '{merchantName}' уже существует";
					break;
				default:
					// Reached by integer values cast to State that match no member.
					throw new ArgumentException("Неверно указано состояние финального окна привязки счета C2B.", nameof(state));
			}

			BindingContext = this;
		}

		public async Task OnClose()
		{
			await FsBasicHelper.TryOpenUrl(redirectUrl, null);

			await Navigation.PopAsync();
			// Set only after the pop completes, so an awaiting caller resumes once the page is
			// gone.
			Waiting.TrySetResult(null);
		}

		private async void Back_Clicked(object sender, EventArgs e)
		{
			await OnClose();
		}

		private async void OK_Clicked(object sender, EventArgs e)
		{
			await OnClose();
		}

		protected override bool OnBackButtonPressed()
		{
			// TrySetResult does not throw if OnClose has already completed Waiting.
			Waiting.TrySetResult(null);
			return base.OnBackButtonPressed();
		}
    }
}
