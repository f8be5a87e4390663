/*
 * Drives the screen where an operation is filled in and sent. When given a catalog, template or
 * repeat id, the constructor starts InitNewOperation. That loads the declaration, builds one
 * OperationPropertyViewModel per declared property and applies defaults or template values. Assign
 * and Exec both send the current values to BankClientService and merge the reply back through
 * SetOperationFromRequest; Exec then moves the page on. _blockAssign stops assignments while a
 * load, assign or exec is running, and _autoStartExecAfterAssign lets an Exec asked for during an
 * assignment run once that assignment succeeds. IsVisibleIndicator is the shared busy flag, and
 * every set of it recomputes each property's editability.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using ObvaTo.VelneLin.Data;
using ObvaTo.VelneLin.Services;
using ObvaTo.VelneLin.Controls;
using Tasks = System.Threading.Tasks;

namespace ObvaTo.NorsaTec.ViewModels
{
	public class OperationViewModel : BaseViewModel
	{
		private IOperationViewModelPage _page;
		private DeclarationData _declaration;
		/// <summary>
		/// Set by Exec while an assignment is running. Assign calls Exec when its reply carries no
		/// message, and always clears the flag in its finally.
		/// </summary>
		private bool _autoStartExecAfterAssign;
		/// <summary>
		/// While true, Assign returns at once. It is set while property models are built in
		/// InitNewOperation, during Exec's merge, and inside Assign itself so that Assign cannot
		/// re-enter.
		/// </summary>
		private bool _blockAssign;
		private bool _isEditable;
		private bool _isVisibleIndicator;
		private bool _isAssignState;
		private string _bigImage;
		private string _caption;
		private string _description;
		private bool _isNeedInfoBeforeExecute;
		private bool _isNeedConfirm;
		private bool _initComplete;

		public ICommand ExecCommand { get; protected set; }
		public int OperationId { get; private set; }
		public String RespondentCode { get; set; }
		public event EventHandler InitCompleteEvent;
		/// <summary>
		/// Cleared for the whole of Exec and restored in its finally, so a second Exec during that
		/// time returns early.
		/// </summary>
		public bool ExecEnabled { get; set; } = true;

		public OperationViewModel(IOperationViewModelPage page, int catalogId, int templateId, int repeatOperationId, String caption, string bigImage,
			Dictionary<String, String> addInitData, String respondentCode = "")
		{
			_page = page;
			BigImage = bigImage;
			Properties = new ObservableCollection<OperationPropertyViewModel>();
			SbpEnabling = new SbpEnablingViewModel(false);
			IsVisibleIndicator = false;
			OperationId = 0;
			RespondentCode = respondentCode;
			ExecCommand = new Command(async () => await Exec());
			Caption = caption;
			IsAssignState = false;
			
			// With all three ids zero, nothing is loaded. InitNewOperation is async void, so the
			// two resets below run when it first yields, not after loading ends.
			if(catalogId != 0 || templateId != 0 || repeatOperationId != 0)
			{
				InitNewOperation(catalogId, templateId, repeatOperationId, addInitData);
				_autoStartExecAfterAssign = false;
				_blockAssign = false;
			}				
		}
		
		public bool IsEditable 
		{ 
			get => _isEditable; 
			private set 
			{ 
				if(_isEditable != value) {
					_isEditable = value;
					OnPropertyChanged("IsEditable");
				} 
			} 
		}
		
		public bool IsVisibleIndicator 
		{ 
			get => _isVisibleIndicator; 
			private set 
			{ 
				if(_isVisibleIndicator != value) {
					_isVisibleIndicator = value;
					OnPropertyChanged("IsVisibleIndicator");
				}
				// Unlike the other setters, this refresh runs on every assignment, even when the
				// value is unchanged, so each busy toggle re-applies UpdatePropertiesStates.
				IsEditable = !_isVisibleIndicator;
				UpdatePropertiesStates();
			} 
		}

		public bool IsAssignState
		{
			get => _isAssignState; 
			private set 
			{
				if(_isAssignState != value) {
					_isAssignState = value; 
					OnPropertyChanged("IsAssignState"); 
				}
			} 
		}
		
		public ObservableCollection<OperationPropertyViewModel> Properties { get; set; }
		
		public String BigImage 
		{ 
			get => _bigImage; 
			private set 
			{ 
				_bigImage = value; 
				OnPropertyChanged("BigImage"); 
			} 
		}
		public bool IsViBigImage => !String.IsNullOrWhiteSpace(BigImage);
		
		public String Caption 
		{ 
			get => _caption; 
			private set 
			{ 
				if(_caption != value) {
					_caption = value; 
					OnPropertyChanged("Caption");
					OnPropertyChanged("IsWarningVisible");
				} 
			} 
		}
		
		/// <summary>
		/// The warning shows only when there is a description and the caption is exactly "По
		/// свободным реквизитам".
		/// </summary>
		public bool IsWarningVisible => IsViDescription && Caption.Equals("По свободным реквизитам");
		
		public String Description 
		{ 
			get => _description; 
			private set 
			{ 
				if(_description != value) {
					_description = value; 
					OnPropertyChanged("Description"); 
					OnPropertyChanged("IsViDescription");
					OnPropertyChanged("IsWarningVisible");
				}
			} 
		}
		public bool IsViDescription => !String.IsNullOrWhiteSpace(Description);

		public bool IsNeedInfoBeforeExecute
		{
			get => _isNeedInfoBeforeExecute; 
			private set 
			{
				if(_isNeedInfoBeforeExecute != value) {
					_isNeedInfoBeforeExecute = value; 
					OnPropertyChanged("IsNeedInfoBeforeExecute");
				}
			} 
		}
		
		public bool IsNeedConfirm 
		{ 
			get => _isNeedConfirm; 
			private set 
			{
				if(_isNeedConfirm != value) {
					_isNeedConfirm = value; 
					OnPropertyChanged("IsNeedConfirm"); 
				}
			} 
		}

		public bool InitComplete 
		{ 
			get => _initComplete; 
			set 
			{
				if(_initComplete != value) {
					_initComplete = value; 
					OnPropertyChanged("InitComplete"); 
				} 
			} 
		}
		public SbpEnablingViewModel SbpEnabling { get; }
		
		public async void InitNewOperation(int catalogId, int templateId, int repeatOperationId,
			Dictionary<String, String> addInitData, bool takeCaptionFromDeclaration = false)
		{
			// Direct callers with no positive id get a generic error alert, and the page closes.
			if(catalogId <= 0 && templateId <= 0 && repeatOperationId <= 0) {
				await _page?.DisplayAlert(null, "Технические проблемы в приложении", "OK");
				await _page?.OnClose();
				return;
			}
			
			try
			{
				IsVisibleIndicator = true;
				OperationRequestData template = null;
				// For a template or a repeat, the catalog id is the template's RespondentCode
				// parsed as an integer, and a blank code gives 0. A non-numeric code throws and
				// ends in the catch, which closes the page. The template caption is used only if
				// no caption was passed in.
				if(catalogId == 0)
				{
					if(templateId > 0)
						template = await BankClientService.GetTemplateAsync(templateId);
					else
						template = await BankClientService.GetRepeatOperationAsync(repeatOperationId);
					
					catalogId = !String.IsNullOrWhiteSpace(template.RespondentCode) ? Int32.Parse(template.RespondentCode) : 0;
					
					if(String.IsNullOrWhiteSpace(Caption))
						Caption = template.Caption;
				}
				_declaration = await BankClientService.GetDeclarationAsync(catalogId);
				OnPropertyChanged("Description");
				OnPropertyChanged("IsViDescription");
				// SetOperationFromRequest passes true when it restarts the screen with a new
				// catalog, so that catalog's caption and image replace the current ones.
				if(takeCaptionFromDeclaration)
				{
					var catalogData = await BankClientService.GetRespondentInfoAsync(catalogId.ToString());
					Caption = catalogData.Caption;
					BigImage = catalogData.BigImage;
				}
				Description = _declaration.Description;
				// Any Assign call made while the property models are built and given defaults
				// returns at once.
				_blockAssign = true;
				foreach(var prop in _declaration.Properties)
				{
					var pvm = new OperationPropertyViewModel(_page, this, prop);
					await pvm.LoadValues();
					// Defaults apply only to a fresh operation; template values come later from
					// SetOperationFromRequest. A value passed in addInitData overwrites the
					// declared default, changing the declaration object itself.
					if(template == null)
					{
						// Если по предыдущему экрану свойство передано, то оно имеет значение по умполчанию
						if(addInitData != null && addInitData.Keys.Contains(prop.Name))
						{
							prop.Default = addInitData[prop.Name];
						}
						// A UserAccount property named contract (in any case) with no default yet
						// falls back to the first loaded value.
						if(String.IsNullOrWhiteSpace(prop.Default) && prop.Type == DeclarationPropertiesTypes.UserAccount && pvm.Values.Count > 0 && prop.Name.ToLower() == "contract")
						{
							prop.Default = pvm.Values[0].Key;
						}
						if(!String.IsNullOrWhiteSpace(prop.Default))
						{
							pvm.SetProperty(prop.Default);						
						}
					}
					Properties.Add(pvm);
				}
				
				if(template != null)
				{
					// bAssign true keeps OperationId at 0 and writes the returned views into the
					// declarations.
					await SetOperationFromRequest(template, true);
					_blockAssign = false;
				}
				else
				{
					// Произведем присваивания для свойств с установленным значением по умолчанию
					_blockAssign = false;
					// Each property that has a default and the Assign flag is sent to the server
					// in declaration order. The loop stops when the reply cleared Properties (a
					// new operation was started), which also avoids enumerating the modified
					// collection, or when it set initNewOperation to 1.
					foreach(var prop in Properties)
					{
						if(!String.IsNullOrWhiteSpace(prop.Declaration.Default) && prop.Declaration.Assign)
						{
							await Assign(prop.Declaration.Name);
							// Если экран пропал, то выходим из цикла
							if(Properties.Count == 0)
								break;
							var initNewOper = Properties.FirstOrDefault(x => x.Declaration.Name == "initNewOperation");
							if(initNewOper != null && initNewOper.TextValue == "1")
								break;
						}
					}
				}
				// Runs after all assignments so currency symbols match the selected accounts.
				await UpdateCurrencies();				
				InitComplete = true;
				// InitComplete and the event are raised only on success; a failure closes the page
				// instead.
				InitCompleteEvent?.Invoke(this, new EventArgs());
			}
			catch(Exception e)
			{
				if(BankClientService.Session.HasAuth)
					await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
				await _page?.OnClose();
			}	
			finally
			{
				IsVisibleIndicator = false;
			}
		}
		
		/// <summary>
		/// For each property that names a CurrencyFrom property, finds the contract whose
		/// ReferenceId equals that property's selected key and shows its currency symbol. Without a
		/// selection or a match it falls back to the symbol for RUR. Contracts are fetched at most
		/// once per call, and only if needed.
		/// </summary>
		private async Tasks.Task UpdateCurrencies()
		{
			// Установить валюты операции и комиссии, для списков договоров
			List<ContractData> contracts = null;
			foreach(var prop in Properties)
			{
				if(!String.IsNullOrWhiteSpace(prop.Declaration.CurrencyFrom))
				{
					var bSetted = false;
					var propCurrFrom = Properties.FirstOrDefault(x => x.Declaration.Name == prop.Declaration.CurrencyFrom);
					if(propCurrFrom != null && propCurrFrom.SelectedValue != null && !String.IsNullOrWhiteSpace(propCurrFrom.SelectedValue.Key))
					{
						if(contracts == null)
							contracts = await BankClientService.GetContractsAsync(ContractsFilters.All);
						var contract = contracts.FirstOrDefault(x => x.ReferenceId == propCurrFrom.SelectedValue.Key);
						if(contract != null) {
							prop.Currency = contract.CurrencySymbol;
							bSetted = true;
						}
					}
					if(!bSetted)
					{
						prop.Currency = ContractData.CurrencyCharCodeToSymbol("RUR");
					}
				}
			}
		}
		
		public async Tasks.Task Exec()
		{
			// During an assignment, Exec only records the request. Assign later calls Exec while
			// the indicator is still on, which is why the indicator check below lets a pending
			// auto-start through.
			if(IsAssignState) {
				_autoStartExecAfterAssign = true;
				return;
			}
			// Если процесс уже идет или сейчас присваивания, выходим из операции
			if(IsVisibleIndicator && !_autoStartExecAfterAssign)
				return;
			if(!ExecEnabled)
				return;
			try
			{
				IsVisibleIndicator = true;
				ExecEnabled = false;
				// If a property's check throws, the catch shows the error as an alert and nothing
				// is sent.
				CheckProperties();
				var ord = CreateOperationRequest();
				if(!String.IsNullOrWhiteSpace(RespondentCode))
					 ord.RespondentCode = RespondentCode;
				var ordResp = await BankClientService.PrepareOperationSendAsync(ord);
				IsNeedConfirm = ordResp.NeedConfirm;
				// Info before execution is also required whenever no confirmation is needed.
				IsNeedInfoBeforeExecute = ordResp.NeedInfoBeforeExecute || !IsNeedConfirm;
				// На это время блокируем присваивания из-за получения операции по сопутствующим операциям
				_blockAssign = true; // чтобы больше не получало операцию по сопутствующим операциям
				// bAssign false stores the server's OperationId and puts the returned views into
				// ConfirmView instead of the declaration.
				await SetOperationFromRequest(ordResp, false);
				await UpdateCurrencies();				
				// Если нужно запустить операцию сразу, то запускаем
				if(ordResp.GetPropertyValue("initNewOperation") != "1")
				{
					await _page?.OnNext();
				}
				// Отобразим сообщение, если оно есть
				if(!String.IsNullOrWhiteSpace(ordResp.Message))
				{
					await _page?.DisplayAlert(null, ordResp.Message, "OK");
				}
			}
			catch(Exception e)
			{
				if(BankClientService.Session.HasAuth)
				{
					var strErr = e.GetBaseException().Message;
					// An error about the need to allow outgoing fast payment system transfers is
					// not shown; the page runs its SBP consent check instead.
					if(!strErr.StartsWith("Необходимо разрешить исходящие переводы по Системе быстрых платежей"))
					{
						await _page?.DisplayAlert(null, strErr, "OK");
						return;
					}
					
					await _page?.OnCheckSbpAgree();
				}
			}
			finally
			{
				// All three guards are cleared even after an error, so the next Exec or Assign can
				// run.
				IsVisibleIndicator = false;
				_blockAssign = false; // Снимаем блокировку присваиваний для получения операции по сопутствующим операциям
				ExecEnabled = true;
			}
		}
		
		public async Tasks.Task Assign(String propName)
		{
			// While blocked, the call is dropped rather than queued.
			if(_blockAssign)
				return;
			
			try
			{
				IsVisibleIndicator = true;
				IsAssignState = true;
				_blockAssign = true;
				
				var ord = CreateOperationRequest();
				// Tells the server which property changed.
				ord.AssignProperty = propName;
				var ordResp = await BankClientService.AssignOperationSendAsync(ord);
				// bAssign true keeps OperationId and updates the declaration views rather than
				// ConfirmView.
				await SetOperationFromRequest(ordResp, true);
				IsAssignState = false;
				// Отображаем сообщение, если было получено
				if(!String.IsNullOrWhiteSpace(ordResp.Message))
				{
					await _page?.DisplayAlert(null, ordResp.Message, "OK");
				}
				// Если была попытка запуска, до того, как процесс присваиваний прошел, запустим после обрабоки присваиваний
				else if(_autoStartExecAfterAssign)
				{
					await Exec();
				}
			}
			catch(Exception e)
			{
				IsAssignState = false;
				
				if(BankClientService.Session.HasAuth)
				{
					await _page?.DisplayAlert(null, e.GetBaseException().Message, "OK");
				}
			}
			finally
			{
				_autoStartExecAfterAssign = false;
				_blockAssign = false; // Снимаем блокировку присваиваний
				IsVisibleIndicator = false;
			}
		}
		
		public void CheckProperties()
		{
			foreach(var prop in Properties)
			{
				prop.CheckProperty();
			}
		}
		
		/// <summary>
		/// Builds a request holding every property's current value keyed by declaration name, with
		/// the declaration id as respondent code. _declaration must already be loaded by
		/// InitNewOperation.
		/// </summary>
		public OperationRequestData CreateOperationRequest()
		{
			var ord = new OperationRequestData();
			ord.RespondentCode = _declaration.Id.ToString();
			ord.OperationId = OperationId;
			foreach(var prop in Properties)
			{
				ord.SetProperty(prop.Declaration.Name, prop.GetProperty(), prop.Declaration.Type);
			}
			
			return ord;
		}
		
		/// <summary>
		/// Merges a server reply into the existing property models in place (views, descriptions,
		/// list contents, list defaults and values), then may restart the screen with a new
		/// catalog.
		/// </summary>
		private async Tasks.Task SetOperationFromRequest(OperationRequestData ord, bool bAssign)
		{
			if(!bAssign)
				OperationId = ord.OperationId;
			
			String newCatalogId = null;
			String initNewOperation = null;
			foreach(var prop in Properties)
			{
				var propKey = prop.Declaration.Name;
				// Специально для запуска новой операции (перевод на свой счет, переход в каталоге по ссылке)
				if(propKey == "newCatalogId") // идентификатор каталога для начала операции
					newCatalogId = ord.GetPropertyValue(propKey);

				if(propKey == "initNewOperation") // это свойство переводим в закрытое, чтобы не проинициализировалось при старте каталога (в противном случае получим два перехода вместо одного)
					initNewOperation = ord.GetPropertyValue(propKey);				
				// If the reply has a view for the property, an exec reply stores it as ConfirmView
				// and an assign reply changes the declaration itself. Otherwise ConfirmView copies
				// the declaration's current view.
				if(ord.Views.ContainsKey(propKey)) // чтобы в последстви знать старое значение свойства
				{
					if(!bAssign)
						prop.ConfirmView = (int)ord.Views[propKey];
					else
						prop.Declaration.View = ord.Views[propKey];
				}
				else
				{
					prop.ConfirmView = (int)prop.Declaration.View;
				}
				// Обновление описания свойства
				if(ord.AssignDescription.ContainsKey(propKey))
					prop.Declaration.Description = ord.AssignDescription[propKey];
				// Обновление списка значений для свойства
				bool bReloadValues = false;
				// For list properties, a returned list replaces the declaration's values (with
				// blank images) and marks the model for reloading.
				if(!String.IsNullOrWhiteSpace(prop.Declaration.ListType) && ord.ListValues.ContainsKey(propKey))
				{
					bReloadValues = true;
					prop.Declaration.Values.Clear();
					foreach(var keyValue in ord.ListValues[propKey])
						prop.Declaration.Values.Add(keyValue.Key, new DeclarationPropertyValueData(keyValue.Value, String.Empty));
				}
				// A list default in the reply rebuilds Values here instead of reloading it. The
				// declared default comes first, then the server default tagged " (по умолчанию)",
				// then the rest. E.g. declared default A, server default B, values A, B, C gives
				// A, "B (по умолчанию)", C.
				if(!String.IsNullOrWhiteSpace(prop.Declaration.ListType) && ord.ListDefaults.ContainsKey(propKey))
				{
					prop.SelectedValue = null;
					prop.Values.Clear();
					bReloadValues = false;
					if(!String.IsNullOrWhiteSpace(prop.Declaration.Default) && prop.Declaration.Values.ContainsKey(prop.Declaration.Default))
					{
						var declValue = prop.Declaration.Values[prop.Declaration.Default];
						prop.Values.Add(new ELKeyValueViewModel(prop.Declaration.Default, declValue.Value, declValue.Image));
					}
					
					var defVal = ord.ListDefaults[propKey];
					if(prop.Declaration.Values.ContainsKey(defVal))
					{
						var declValue = prop.Declaration.Values[defVal];
						prop.Values.Add(new ELKeyValueViewModel(defVal, declValue.Value + " (по умолчанию)", declValue.Image));
					}

					foreach(var kv in prop.Declaration.Values)
						if(kv.Key != defVal && kv.Key != prop.Declaration.Default)
							prop.Values.Add(new ELKeyValueViewModel(kv.Key, kv.Value.Value, kv.Value.Image));					
				}
				if(bReloadValues)
					prop.LoadValues().Wait();
				// Every property's value is set from the reply.
				prop.SetProperty(ord.GetPropertyValue(propKey));
			}
						
			var initOperationData = new Dictionary<String, String>();
			
			// Запуск операции с параметрами
			if(initNewOperation == "1" && Int32.TryParse(newCatalogId, out int nCatalogId))
			{
				foreach(var key in ord.Keys)
					initOperationData.Add(key, ord.GetPropertyValue(key));
				Properties.Clear();
				InitNewOperation(nCatalogId, 0, 0, initOperationData, true);
			}
			
			// Обновление описания операции
			if(ord.AssignDescription.ContainsKey("<common>")) 
			{
				_declaration.Description = ord.AssignDescription["<common>"];
				Description = _declaration.Description;
			}
			
			// Applies any views changed above to editability and visibility.
			UpdatePropertiesStates();
			await UpdateCurrencies();
		}
		
		private void UpdatePropertiesStates()
		{
			foreach(var prop in Properties)
			{
				// A property is editable only when nothing is busy and its view is Editable. Only
				// Hidden views are invisible, so read-only views stay shown.
				prop.IsEditable = !IsVisibleIndicator && prop.Declaration.View == DeclarationPropertiesViews.Editable;
				prop.IsVisible = !(prop.Declaration.View == DeclarationPropertiesViews.Hidden);
			}
		}
	}
}
