/*
 * Shows the status screen for one existing operation. The constructor keeps the OperationData and
 * at once starts LoadDetails, which fetches the operation from BankClientService and fills
 * Details, Caption and an optional subscription status. Most display properties are computed from
 * Data each time they are read. Caption, the indicator, editability and the suboperation fields
 * are backed fields that raise change notifications. IsVisibleIndicator drives IsEditable, so the
 * view is read-only while loading. When built with isAfterOperationConfirm, a load that returns a
 * redirectUrl key tries to open that URL after a three second pause.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using Tasks = System.Threading.Tasks;

namespace ObvaTo.NorsaTec.ViewModels
{
	public class OperationStateViewModel : BaseViewModel
	{
		private IBaseViewModelPage _page;
		/// <summary>
		/// Public field rather than property, so replacing it raises no notifications; the computed
		/// properties below read it on every access.
		/// </summary>
		public OperationData Data;
		
		private bool _isVisibleIndicator;
		private bool _isEditable;
		private bool _isDataMode;
		/// <summary>
		/// Set only in the constructor; it enables the delayed redirect at the end of LoadDetails.
		/// </summary>
		private bool _isAfterOperationConfirm;
		private string _caption;
		private string _suboperationState;
		private Color _suboperationStateColor;
		private string _suboperationStateCaption;

		public OperationStateViewModel(IBaseViewModelPage page, OperationData data, bool isAfterOperationConfirm = false)
		{
			_page = page;
			Data = data;
			_isAfterOperationConfirm = isAfterOperationConfirm;
			
			// The IsDataMode setter always notifies, so this raises IsDataMode and IsStatusMode
			// even though the field is already false.
			IsDataMode = false;
			// Details must exist before LoadDetails appends to it. LoadDetails is async void, so
			// the constructor returns at its first await, before any data arrives.
			Details = new ObservableCollection<ELKeyValueViewModel>();
			LoadDetails();
		}
		
		// public
		public bool IsEnMenu => Data.IsRespondentActive && !Data.IsRespondentDirect && Data.RequestState == RequestsStates.Executed;
		/// <summary>
		/// True only for a saved operation (Id above zero) that also qualifies for a receipt or the
		/// menu; an Id of 0 hides the buttons whatever the state.
		/// </summary>
		public bool IsViButtons => Data.Id > 0 && (IsViReceipt || IsEnMenu);
		/// <summary>
		/// Adding to Details does not notify this property, so LoadDetails raises IsEnData itself
		/// after the loop.
		/// </summary>
		public bool IsEnData => Details.Count > 0;
		
		public bool IsVisibleIndicator 
		{ 
			get => _isVisibleIndicator; 
			private set 
			{ 
				if(_isVisibleIndicator != value) {
					_isVisibleIndicator = value;
					// Editability is the inverse of the indicator; IsEditable notifies only when
					// its value actually changes.
					IsEditable = !_isVisibleIndicator;
					OnPropertyChanged("IsVisibleIndicator");
				}
			} 
		}
		
		public bool IsEditable
		{
			get => _isEditable; 
			set 
			{
				if(_isEditable != value) {
					_isEditable = value; 
					OnPropertyChanged("IsEditable"); 
				}
			} 
		}
		
		public bool IsDataMode 
		{ 
			get => _isDataMode; 
			set 
			{ 
				_isDataMode = value; 
				OnPropertyChanged("IsDataMode"); 
				// IsStatusMode is derived from the same field, so it is announced together with
				// IsDataMode.
				OnPropertyChanged("IsStatusMode"); 
			} 
		}
		
		public bool IsStatusMode => !_isDataMode;
		
		public bool IsViBigImage => !String.IsNullOrWhiteSpace(Data.BigImage);

		public String BigImage => Data.BigImage;
		
		public ObservableCollection<ELKeyValueViewModel> Details { get; private set; }
		
		public String Category => Data.Category;
		
		public String Caption 
		{
			get => _caption;
			set 
			{
				if(_caption != value) {
					_caption = value;
					OnPropertyChanged("Caption");
				}
			}
		}
		
		/// <summary>
		/// E.g. Id 42 with ReferenceId "A7" gives "42 / A7"; with a blank ReferenceId it gives just
		/// "42".
		/// </summary>
		public String Id => !String.IsNullOrWhiteSpace(Data.ReferenceId) ? $"{Data.Id} / {Data.ReferenceId}" : $"{Data.Id}";
		
		public DateTime Date => Data.Date;
		
		/// <summary>
		/// Zero or negative sums give an empty string; otherwise the sum gets two decimals and
		/// group separators from BankClientService.DefaultCulture, followed by a space and
		/// Data.Currency.
		/// </summary>
		public String Sum => Data.Sum > 0 ? Data.Sum.ToString("#,0.00", BankClientService.DefaultCulture) + $" {Data.Currency}" : String.Empty;
		
		public decimal SumSum => Data.Sum;

		public String CurrencySymbol => Data.CurrencySymbol;
		
		public String Description => Data.Description;

		public String ContractAlias => Data.ContractAlias;
		
		public String DenialRequest => Data.DenialRequest;
		
		public bool IsViDenialRequest => !String.IsNullOrWhiteSpace(Data.DenialRequest);
		
		/// <summary>
		/// A receipt is offered only for executed, non-direct operations, and only while
		/// BankClientService.GetUserMode() returns 0.
		/// </summary>
		public bool IsViReceipt => Data.RequestState == RequestsStates.Executed && !Data.IsRespondentDirect && (BankClientService.GetUserMode() == 0);
		
		/// <summary>
		/// A positive sum labels the account as the one credited, otherwise as the one debited.
		/// </summary>
		public String ContractAliasMark => Data.Sum > 0 ? "Счет зачисления" : "Счет списания";
		
		public String StateOperation
		{			
			get 
			{
				var state = String.Empty;
				
				// States not listed here return an empty string.
				switch(Data.RequestState)
				{
					case RequestsStates.Executed: state = "Исполнено"; break;
					case RequestsStates.Executing: state = "На исполнении"; break;
					case RequestsStates.ExecuteError: state = "Ошибка"; break;
					case RequestsStates.Denied: state = "Отказано"; break;
				}
				
				return state;
			}			
		}
		
		public Color StateColor
		{
			get
			{
				var resources = Application.Current.Resources; 
				var color = Color.Gray;
				
				// States not listed keep gray; Denied shares the red resource with ExecuteError,
				// and Executing uses a fixed RGB value instead of a resource.
				switch(Data.RequestState)
				{
					case RequestsStates.Executed: color = (Color)resources["GalbelixGreen"]; break;
					case RequestsStates.Executing: color = Color.FromRgb(241, 196, 15); break;
					case RequestsStates.Denied: 
					case RequestsStates.ExecuteError: color = (Color)resources["GalbelixRed"]; break;
				}
				
				return color;
			}
		}
		
		public String StateImage
		{
			get
			{
				var state = String.Empty;
				
				// States not listed return an empty image name.
				switch(Data.RequestState)
				{
					case RequestsStates.Executed: state = "success_big.png"; break;
					case RequestsStates.Executing: state = "wait_big.png"; break;
					case RequestsStates.Denied: 
					case RequestsStates.ExecuteError: state = "error_big.png"; break;
				}
				
				return state;
			}
			
		}
		
		public String SuboperationState
		{
			get => _suboperationState;
			set
			{
				if(_suboperationState != value) {
					_suboperationState = value;
					OnPropertyChanged("SuboperationState");
					// Visibility is derived from the text, so both notifications are raised
					// together.
					OnPropertyChanged("IsSuboperationStateVisible");
				}					
			}
		}
		
		public bool IsSuboperationStateVisible => !String.IsNullOrWhiteSpace(SuboperationState);

		public Color SuboperationStateColor 
		{ 
			get => _suboperationStateColor; 
			set 
			{
				if(_suboperationStateColor != value) {
					_suboperationStateColor = value; 
					OnPropertyChanged("SuboperationStateColor");
				}
			} 
		}

		public String SuboperationStateCaption
		{
			get => _suboperationStateCaption; 
			set 
			{
				if(_suboperationStateCaption != value) {
					_suboperationStateCaption = value; 
					OnPropertyChanged("SuboperationStateCaption");
				}
			} 
		}
		
		public bool IsRespondentActive => Data.IsRespondentActive;
		public bool IsNotRespondentDirect => Data.IsRespondentDirect;

		public async void LoadDetails()
		{
			try
			{
				// Turning the indicator on also turns IsEditable off until the finally block
				// resets it.
				IsVisibleIndicator = true;
				
				var detailsData = await BankClientService.GetOperationAsync(Data.Id, Data.ReferenceId);
				
				// A null response ends the load; finally still hides the indicator and Details
				// stays empty.
				if(detailsData == null)
					return;
				
				Caption = detailsData.Caption;
				// The subscription status is computed only for the respondent code in
				// ApiState.OperationCodeOfSbpC2B. Keys and Values are parallel collections read at
				// the same index.
				if(detailsData.RespondentCode == BankClientService.ApiState.OperationCodeOfSbpC2B)
				{
					//Свойства доп операции
					var subscriptionCommentIndex = detailsData.Keys.IndexOf("subscriptionComment");
					var createSubscriptionIndex = detailsData.Keys.IndexOf("createSubscription");						
					var isCreateSubscription = false;
					// createSubscriptionIndex must be present and its value must parse
					// as true for the status to appear.
					if(subscriptionCommentIndex >= 0 && !String.IsNullOrWhiteSpace(detailsData.Values[subscriptionCommentIndex])
					 && createSubscriptionIndex >= 0 && Boolean.TryParse(detailsData.Values[createSubscriptionIndex], out isCreateSubscription) && isCreateSubscription)
					{
						var subscriptionResultIndex = detailsData.Keys.IndexOf("subscriptionResult");															
						var isSuccessCreateSubscription = false;
						// A missing subscriptionResult passes null, which TryParse rejects, so the
						// failure text and the red color are shown.
						Boolean.TryParse(subscriptionResultIndex >= 0 ? detailsData.Values[subscriptionResultIndex] : null, out isSuccessCreateSubscription);
						SuboperationState = isSuccessCreateSubscription ? "Оформлена" : "Не оформлена";
						SuboperationStateColor = (Color)(isSuccessCreateSubscription ? Application.Current.Resources["GalbelixGreen"] : Application.Current.Resources["GalbelixRed"]);
						SuboperationStateCaption = "Привязка счета";
					}						
				}
				// When Details is null, Caption and the subscription status are already set but
				// IsEnData is not raised again.
				if(detailsData.Details == null) 
					return;
				
				foreach(var keyValue in detailsData.Details)
				{
					// The key is lowercased only for the prefix test; the original key is what
					// gets displayed.
					var key = keyValue.Key.ToLower();
					var newValue = keyValue.Value;
					
					// Values of three characters or fewer are kept unchanged, so Substring always
					// has three characters to take.
					if(newValue.Length > 3)
					{
						// Поля суммы операции и комиссии нуждаются в замене кода валюты на символ
						if(key.StartsWith("сумма") || key.StartsWith("комиссия"))
						{
							// The last three characters are taken as a currency code. E.g. "100.00
							// RUB" yields "RUB", and Replace swaps every occurrence of that code,
							// not only the trailing one, for the symbol.
							var currCode = newValue.Substring(newValue.Length - 3, 3);
							var currSymbol = ContractData.CurrencyCharCodeToSymbol(currCode);
							newValue = newValue.Replace(currCode, currSymbol);
						}
					}
					
					Details.Add(new ELKeyValueViewModel(keyValue.Key, newValue));
				}
				OnPropertyChanged("IsEnData");

				if(_isAfterOperationConfirm)
				{
					var redirectUrlIndex = detailsData.Keys.IndexOf("redirectUrl");
					if(redirectUrlIndex >= 0)
					{
						// The indicator is hidden before the wait, so the details can be seen and
						// edited during the three second pause before the URL opens.
						IsVisibleIndicator = false;
						await Tasks.Task.Delay(3000);
						await FsBasicHelper.TryOpenUrl(detailsData.Values[redirectUrlIndex], null);											
					}
				}
			}
			catch(Exception e)
			{
				// Errors are shown only while the session is authenticated; otherwise they are
				// dropped without notice.
				if(BankClientService.Session.HasAuth)
					await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
			}
			finally
			{
				IsVisibleIndicator = false;
			}
		}
	}
}
