/*
 * Turns the settings object sent by the API server into a set of read-only values: version numbers
 * and thresholds for each platform, server operation codes, document links, code lifetimes and
 * feature flags. The JObject constructor reads top-level keys and the nested "Versions",
 * "OperationCodes" and "ServiceSettings" objects. Each lookup passes its own default value, mostly
 * empty text or 0. File links are passed through BankClientService.PrepareHttpLink before they are
 * stored. Two semicolon-separated lists are split into name-to-flag dictionaries. Every property
 * is get-only, so the values are fixed once a constructor finishes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.Data
{
	/// <summary>
	/// Данные с сервера АПИ
	/// </summary>
	public class ApiData
	{
		/// <summary>
		/// Read from the "iOS" key of the Versions object, with 0 as the default.
		/// </summary>
		public int Version_iOS { get; }
		public int Version_Android { get; }
		/// <summary>
		/// Последняя доступная для скачивания версия
		/// </summary>
		public int Version_iOS_Last { get; }

		/// <summary>
		/// Последняя доступная для скачивания версия
		/// </summary>
		public int Version_Android_Last { get; }

		/// <summary>
		/// Display text for the latest version, read from Versions.iOS_Last_Display. It is separate
		/// from the integer Version_iOS_Last and is not derived from it.
		/// </summary>
		public string Version_iOS_Last_Display { get; }

		public string Version_Android_Last_Display { get; }

		/// <summary>
		/// Пороговое значение версии, ниже которой требуется обновление.
		/// </summary>
		public int Version_iOS_Check { get; }

		/// <summary>
		/// Android counterpart of Version_iOS_Check, read from Versions.Android_Check with 0 as the
		/// default.
		/// </summary>
		public int Version_Android_Check { get; }

		/// <summary>
		/// Read from Versions.ApiVersionIsOldText. The constructor supplies a built-in Russian
		/// message as the default.
		/// </summary>
		public string Version_ApiVersionIsOldText { get; }

		/// <summary>
		/// Состоянии приложения: 0 - приложение сообщает серверу текущую версию;
		///												1 - клиент вынужден обновится
		///												2 - сервер сообщает, что приложение не функционально, симулирует отказ в доступе.
		///												3 - техобслуживание
		/// У приложения едиственный способ обновится - щелкнув по значку
		/// на платформе.
		/// </summary>
		public int State { get; }

		/// <summary>
		/// Parsed from text with int.TryParse; the constructor falls back to 5 when parsing fails.
		/// </summary>
		public int SuggestPushPeriod { get; }

		public string ProductsFile { get; }

		public string QuickOperationsFile { get; }

		public string OperationCodeOfBlockUnblockCard { get; }

		public string OperationCodeOfChangeContactInfo { get; }

		public string OperationCodeOfSetCardSms { get; }

		public string OperationCodeOfCardLimits { get; }

		public string OperationCodeOfRecoveryPassword { get; }

		public string OperationCodeOfRecoveryLogin { get; }

		public string OperationCodeOfRegistration { get; }

		public string OperationCodeOfCheckRegistration { get; }

		public string OperationCodeOfSelectCategoryIncreasedCashBack { get; }
		public string OperationCodeOfTransferCashBack { get; }

		public string OperationCodeOfToContract { get; }

		public string OperationCodeOfToOtherContract { get; }

		public string OperationCodeOfSetClientDeviceInfo { get; }
		/// <summary>
		/// This code is a fixed constant rather than a value read from server data. It therefore
		/// has a value even on an instance made by the parameterless constructor.
		/// </summary>
		public string OperationCodeOfSetPushReceived => "SetPushReceived";

		public string OperationCodeOfSetCardLimits { get; }

		public string OperationCodeOfSetPushNotification { get; }

		public string OperationCodeOfGetPushNotification { get; }

		public string OperationCodeOfSbp { get; }

		public string OperationCodeOfSbpC2B { get; }

		public string OperationCodeOfSetSbpDefaultBank { get; }

		public string OperationCodeOfSetSbpEnable { get; }

		public string OperationCodeOfSetSbpContract { get; }

		public string OperationCodeOfSetAcceptedRules { get; }

		public string OperationCodeOfSyncPushState { get; }

		/// <summary>
		/// Код операции смены признака видимости договора.
		/// </summary>
		public string OperationCodeOfSetContractVisibility { get; }

		/// <summary>
		/// Код операции смены признака видимости карту.
		/// </summary>
		public string OperationCodeOfSetCardVisibility { get; }

		/// <summary>
		/// Код операции смены признака видимости операции.
		/// </summary>
		public string OperationCodeOfSetChargeVisibility { get; }
		public string OperationCodeOfEarlyRepayment { get; }


		public string OperationCodeOfSetDefaultInAccount { get; }

		public string OperationCodeOfSetDefaultOutAccount { get; }

		public string OperationCodeOfGetSbpBanks { get; }

		public string OperationCodeOfSBPayTokenRegistration { get; }

		public string OperationCodeOfGetSbpC2BBindings { get; }

		public string OperationCodeOfSetSbpC2BBinding { get; }

		public string OperationCodeOfSetAcceptedPullBanks { get; }

		public string OperationCodeOfGetServerCommands { get; }
		public string OperationCodeOfSetServerCommandResponse { get; }

		public string OperationCodeOfChangeSmsPacket { get; }

		public string OperationCodeOfCardPinCode { get; }

		public string OperationCodeOfOpenDeposit { get; }

		public string OperationCodeOfOpenCurrentAccount { get; }

		public string OperationCodeOfChangeCardPin { get; }

		public string OperationCodeOfCloseDeposit { get; }

		public string OperationCodeOfCloseCurrentAccount { get; }

		public string OperationCodeOfCreditRequest { get; }

		/// <summary>
		/// Операция перевод <b>на другой договор</b> (частное лицо) по телефону.
		/// </summary>
		public string OperationCodeOfToOtherContractByPhone { get; }

		/// <summary>
		/// Операция перевод <b>на другой договор</b> (частное лицо) по номеру карты.
		/// </summary>
		public string OperationCodeOfToOtherContractByCard { get; }

		/// <summary>
		/// Операция перевод <b>наружу</b>
		/// </summary>
		public string OperationCodeOfToExt { get; }

		public string OperationCodeOfBarcode { get; }

		public string OperationCodeOfFillOperationFromCharge { get; }

		public string OperationCodeOfMe2Me { get; }
		public string OperationCodeOfSetPushToken { get; }
		/// <summary>
		/// Kept as the raw top-level string. It is not passed through PrepareHttpLink and is not
		/// split here.
		/// </summary>
		public string ExcludedFromFastCatalogOperationIds { get; }

		public string OperationCodeOfCreateVirtualCard { get; }
		public string OperationCodeOfGetCVVCode { get; }

		public string OperationCodeOfKazakhstan { get; }

		/// <summary>
		/// Имя-Признак (Y/N) полей операции, которые могут подсказывать телефон 
		/// (не по телу строки может принимать значения СберID)
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> OperationCanPhoneFields { get; }

		/// <summary>
		/// Имя-Признак (Y/N) полей операции, которые могут подсказывать телефон 
		/// (только по телу строки может принимать значения СберID)
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> OperationPhoneFields { get; }

		/// <summary>
		/// Taken from ServiceSettings first. If that gives 0, it is taken from the top-level key of
		/// the same name.
		/// </summary>
		public int VerificationCodeTimeLife { get; }

		public int SbpVerificationCodeLifeTime { get; }

		public string RulesFile { get; }

		public string TarifsFile { get; }
		public string DKBOTarifsFile { get; }
		public string DKBORulesFile { get; }
		public string EbsTarifs { get; }
		public string RegistrationTarifs { get; }
		public string CardConditions { get; }

		public string PersonalDataRulesFile { get; }
		public string SecurityRulesFile { get; }

		public string TarifSms { get; }

		/// <summary>
		/// Converted from an integer, so any non-zero value gives true.
		/// </summary>
		public bool ChargesEnable { get; }

		/// <summary>
		/// Файл-архив с файлами согласия.
		/// </summary>
		public string AcceptFile { get; }

		/// <summary>
		/// Файл-архив с файлами справочными сведениями.
		/// </summary>
		public string InquiriesFile { get; }

		/// <summary>
		///  Сводная/версия комплекта файлов договоров.
		///  Используется для проверки локального архива файлов.
		/// </summary>
		public string AcceptFilesVersion { get; }

		/// <summary>
		/// Договор использования СБП.
		/// </summary>
		public string SbpAgreementFile { get; }
		/// <summary>
		/// Договор использования СБПay.
		/// </summary>
		public string SBPayAgreementFile { get; }

		/// <summary>
		/// Set to 1 by the parameterless constructor. The JObject constructor uses 1 as the default
		/// for the key MobileToLogMode.
		/// </summary>
		public int ToLogMode { get; }

		public string RecoveryLoginInfo { get; }

		//CHAT:29.07.2021
		public bool ChatEnable { get; }

		public string EnterSequenceFile { get; }
		public string ShowcaseFile { get; }

		/// <summary>
		/// Builds an instance with no server data. Only ToLogMode (1) and the constant
		/// OperationCodeOfSetPushReceived have values; strings and dictionaries stay null and
		/// numbers stay 0.
		/// </summary>
		public ApiData()
		{
			this.ToLogMode = 1;
		}

		/// <summary>
		/// Fills the properties from the server's JSON object. A null src returns at once and
		/// leaves every property at its type default, including ToLogMode at 0 and both
		/// dictionaries null. That differs from the parameterless constructor, which sets ToLogMode
		/// to 1.
		/// </summary>
		public ApiData(JObject src)
		{
			if (src == null) return;

			this.State = src.GetOrDefault("State", 0);
			// File links are passed through BankClientService.PrepareHttpLink before they are
			// stored. The empty default goes through that call as well.
			this.ProductsFile = BankClientService.PrepareHttpLink(src.GetOrDefault("ProductsFile", string.Empty));
			this.QuickOperationsFile = BankClientService.PrepareHttpLink(src.GetOrDefault("QuickOperationsFile", string.Empty));

			// Version values sit in a nested Versions object, selected by JSONPath. The integer
			// and display values for both platforms are read from that one object.
			var j_versions = src.SelectObject("$.Versions");
			this.Version_iOS = j_versions.GetOrDefault("iOS", 0);
			this.Version_Android = j_versions.GetOrDefault("Android", 0);
			this.Version_iOS_Last = j_versions.GetOrDefault("iOS_Last", 0);
			this.Version_Android_Last = j_versions.GetOrDefault("Android_Last", 0);
			this.Version_iOS_Last_Display = j_versions.GetOrDefault("iOS_Last_Display", string.Empty);
			this.Version_Android_Last_Display = j_versions.GetOrDefault("Android_Last_Display", string.Empty);
			this.Version_iOS_Check = j_versions.GetOrDefault("iOS_Check", 0);
			this.Version_Android_Check = j_versions.GetOrDefault("Android_Check", 0);
			this.Version_ApiVersionIsOldText = j_versions.GetOrDefault("ApiVersionIsOldText", "Версия приложения устарела. Пожалуйста обновитесь.");
			
			//Коды операций
			var j_oc = src.SelectObject("$.OperationCodes");
			// Each operation code is a string under OperationCodes, with empty text as the
			// default. The JSON key often differs from the property suffix, for example
			// CheckPersonRegistration, BarcodeOperation, SbpOperation and SelectCategoryCashBack.
			// Check the key, not the property name, when matching server data.
			this.OperationCodeOfBlockUnblockCard = j_oc.GetOrDefault("BlockUnblockCard", string.Empty);
			this.OperationCodeOfChangeContactInfo = j_oc.GetOrDefault("ChangeContactInfo", string.Empty);
			this.OperationCodeOfRecoveryPassword = j_oc.GetOrDefault("RecoveryPassword", string.Empty);
			this.OperationCodeOfRecoveryLogin = j_oc.GetOrDefault("RecoveryLogin", string.Empty);
			this.OperationCodeOfRegistration = j_oc.GetOrDefault("Registration", string.Empty);
			this.OperationCodeOfCheckRegistration = j_oc.GetOrDefault("CheckPersonRegistration", string.Empty);
			this.OperationCodeOfToContract = j_oc.GetOrDefault("ToContract", string.Empty);
			this.OperationCodeOfToOtherContract = j_oc.GetOrDefault("ToOtherContract", string.Empty);
			this.OperationCodeOfBarcode = j_oc.GetOrDefault("BarcodeOperation", string.Empty);
			this.OperationCodeOfSetClientDeviceInfo = j_oc.GetOrDefault("SetClientDeviceInfo", string.Empty);
			this.OperationCodeOfSetCardLimits = j_oc.GetOrDefault("SetCardLimits", string.Empty);
			this.OperationCodeOfSetPushNotification = j_oc.GetOrDefault("SetPushNotification", string.Empty);
			this.OperationCodeOfGetPushNotification = j_oc.GetOrDefault("GetPushNotification", string.Empty);
			this.OperationCodeOfSbp = j_oc.GetOrDefault("SbpOperation", string.Empty);
			this.OperationCodeOfSbpC2B = j_oc.GetOrDefault("SbpC2BOperation", string.Empty);
			this.OperationCodeOfSetSbpDefaultBank = j_oc.GetOrDefault("SetSbpDefaultBank", string.Empty);
			this.OperationCodeOfSetSbpEnable = j_oc.GetOrDefault("SetSbpEnable", string.Empty);
			this.OperationCodeOfSetSbpContract = j_oc.GetOrDefault("SetSbpContract", string.Empty);
			this.OperationCodeOfSetContractVisibility = j_oc.GetOrDefault("SetContractVisibility", string.Empty);
			this.OperationCodeOfSetCardVisibility = j_oc.GetOrDefault("SetCardVisibility", string.Empty);
			this.OperationCodeOfSetChargeVisibility = j_oc.GetOrDefault("SetChargeVisibility", string.Empty);
			this.OperationCodeOfEarlyRepayment = j_oc.GetOrDefault("EarlyRepayment", string.Empty);
			this.OperationCodeOfSetAcceptedRules = j_oc.GetOrDefault("SetAcceptedRules", string.Empty);
			this.OperationCodeOfSyncPushState = j_oc.GetOrDefault("SyncPushState", string.Empty);
			this.OperationCodeOfSetDefaultInAccount = j_oc.GetOrDefault("SetDefaultInAccount", string.Empty);
			this.OperationCodeOfSetDefaultOutAccount = j_oc.GetOrDefault("SetDefaultOutAccount", string.Empty);
			this.OperationCodeOfGetSbpBanks = j_oc.GetOrDefault("GetSbpBanks", string.Empty);
			this.OperationCodeOfSBPayTokenRegistration = j_oc.GetOrDefault("SBPayTokenRegistration", string.Empty);
			this.OperationCodeOfGetSbpC2BBindings = j_oc.GetOrDefault("GetSbpC2BBindings", string.Empty);
			this.OperationCodeOfSetSbpC2BBinding = j_oc.GetOrDefault("SetSbpC2BBinding", string.Empty);
			this.OperationCodeOfSetAcceptedPullBanks = j_oc.GetOrDefault("SetAcceptedPullBanks", string.Empty);
			this.OperationCodeOfGetServerCommands = j_oc.GetOrDefault("GetServerCommands", string.Empty);
			this.OperationCodeOfSetServerCommandResponse = j_oc.GetOrDefault("SetServerCommandResponse", string.Empty);
			this.OperationCodeOfChangeSmsPacket = j_oc.GetOrDefault("ChangeSmsPacket", string.Empty);
			// This property and OperationCodeOfChangeCardPin below both read the ChangeCardPin
			// key, so they hold the same value.
			this.OperationCodeOfCardPinCode = j_oc.GetOrDefault("ChangeCardPin", string.Empty);
			this.OperationCodeOfOpenDeposit = j_oc.GetOrDefault("OpenDeposit", string.Empty);
			this.OperationCodeOfCloseDeposit = j_oc.GetOrDefault("CloseDeposit", string.Empty);
			this.OperationCodeOfOpenCurrentAccount = j_oc.GetOrDefault("OpenCurrentAccount", string.Empty);
			this.OperationCodeOfCloseCurrentAccount = j_oc.GetOrDefault("CloseCurrentAccount", string.Empty);
			this.OperationCodeOfCreditRequest = j_oc.GetOrDefault("CreditRequest", string.Empty);
			this.OperationCodeOfSetCardSms = j_oc.GetOrDefault("SetCardSms", string.Empty);
			this.OperationCodeOfChangeCardPin = j_oc.GetOrDefault("ChangeCardPin", string.Empty);
			this.OperationCodeOfToOtherContractByPhone = j_oc.GetOrDefault("ToOtherContractByPhone", string.Empty);
			this.OperationCodeOfToOtherContractByCard = j_oc.GetOrDefault("ToOtherContractByCard", string.Empty);
			this.OperationCodeOfToExt = j_oc.GetOrDefault("ToExt", string.Empty);
			this.OperationCodeOfFillOperationFromCharge = j_oc.GetOrDefault("FillOperationFromCharge", string.Empty);
			this.OperationCodeOfMe2Me = j_oc.GetOrDefault("Me2Me", string.Empty);
			this.OperationCodeOfCreateVirtualCard = j_oc.GetOrDefault("CreateVirtualCard", string.Empty);
			// This key is the full property name OperationCodeOfGetCVVCode rather than a short
			// name like its neighbours. OperationCodeOfKazakhstan below uses the same form.
			this.OperationCodeOfGetCVVCode = j_oc.GetOrDefault("OperationCodeOfGetCVVCode", string.Empty);
			this.OperationCodeOfSelectCategoryIncreasedCashBack = j_oc.GetOrDefault("SelectCategoryCashBack", string.Empty);
			this.OperationCodeOfTransferCashBack = j_oc.GetOrDefault("TransferCashBack", string.Empty);
			// Read from the key SetPushTokenTWO.
			this.OperationCodeOfSetPushToken = j_oc.GetOrDefault("SetPushTokenTWO", string.Empty);
			this.OperationCodeOfKazakhstan = j_oc.GetOrDefault("OperationCodeOfKazakhstan", string.Empty);

			// The period is read as text and then parsed. The empty default or a non-numeric value
			// such as "abc" leaves intVal at 5, while "12" gives 12.
			if (!int.TryParse(src.GetOrDefault("SuggestPushPeriod", string.Empty), out int intVal))
			{
				intVal = 5;
			}
			this.SuggestPushPeriod = intVal;

			// ServiceSettings is optional. When it is absent, RecoveryLoginInfo stays null and the
			// two lifetimes stay 0 until the top-level fallbacks below.
			var j_service_settings = src.SelectObject("$.ServiceSettings");
			if (j_service_settings != null)
			{
				this.RecoveryLoginInfo = j_service_settings.GetOrDefault("RecoveryLoginInfo", string.Empty);
				this.VerificationCodeTimeLife = j_service_settings.GetOrDefault("VerificationCodeTimeLife", 0);
				this.SbpVerificationCodeLifeTime = j_service_settings.GetOrDefault("SbpVerificationCodeLifeTime", 0);
			}
			// A zero here, whether read from ServiceSettings or left because ServiceSettings was
			// absent, falls back to the top-level VerificationCodeTimeLife. Example:
			// ServiceSettings 0 and top level 60 gives 60. ServiceSettings 90 keeps 90, and the
			// top-level key is not read.
			if (this.VerificationCodeTimeLife == 0)
			{
				this.VerificationCodeTimeLife = src.GetOrDefault("VerificationCodeTimeLife", 0);
			}

			// Same fallback for the SBP code lifetime, checked on its own and not tied to the
			// result above.
			if (this.SbpVerificationCodeLifeTime == 0)
			{
				this.SbpVerificationCodeLifeTime = src.GetOrDefault("SbpVerificationCodeLifeTime", 0);
			}



			// The document links below all go through PrepareHttpLink. AcceptFilesVersion and
			// ExcludedFromFastCatalogOperationIds are stored exactly as read.
			this.CardConditions = BankClientService.PrepareHttpLink(src.GetOrDefault("CardConditions", string.Empty));
			this.EbsTarifs = BankClientService.PrepareHttpLink(src.GetOrDefault("EbsTarifs", string.Empty));
			this.RegistrationTarifs = BankClientService.PrepareHttpLink(src.GetOrDefault("RegistrationTarifs", string.Empty));
			this.RulesFile = BankClientService.PrepareHttpLink(src.GetOrDefault("RulesFile", string.Empty));
			this.TarifsFile = BankClientService.PrepareHttpLink(src.GetOrDefault("TarifsFile", string.Empty));
			this.DKBOTarifsFile = BankClientService.PrepareHttpLink(src.GetOrDefault("DKBOTarifsFile", string.Empty));
			this.DKBORulesFile = BankClientService.PrepareHttpLink(src.GetOrDefault("DKBORulesFile", string.Empty));
			this.PersonalDataRulesFile = BankClientService.PrepareHttpLink(src.GetOrDefault("PersonalDataRulesFile", string.Empty));
			this.SecurityRulesFile = BankClientService.PrepareHttpLink(src.GetOrDefault("SecurityRulesFile", string.Empty));
			this.TarifSms = BankClientService.PrepareHttpLink(src.GetOrDefault("TarifSms", string.Empty));
			// Convert.ToBoolean on an integer gives false only for 0. Any other value, including a
			// negative one, gives true.
			this.ChargesEnable = Convert.ToBoolean(src.GetOrDefault("ChargesEnable", 0));
			this.AcceptFile = BankClientService.PrepareHttpLink(src.GetOrDefault("AcceptFile", string.Empty));
			this.InquiriesFile = BankClientService.PrepareHttpLink(src.GetOrDefault("InquiriesFile", string.Empty));
			this.AcceptFilesVersion = src.GetOrDefault("AcceptFilesVersion", string.Empty);

			this.SbpAgreementFile = BankClientService.PrepareHttpLink(src.GetOrDefault("SbpAgreementFile", string.Empty));
			this.SBPayAgreementFile = BankClientService.PrepareHttpLink(src.GetOrDefault("SBPayAgreementFile", string.Empty));

			this.ExcludedFromFastCatalogOperationIds = src.GetOrDefault("ExcludedFromFastCatalogOperationIds", string.Empty);

			this.EnterSequenceFile = BankClientService.PrepareHttpLink(src.GetOrDefault("EnterSequenceFile", string.Empty));

			this.ShowcaseFile = BankClientService.PrepareHttpLink(src.GetOrDefault("ShowcaseFile", string.Empty));
			
			// Server key MobileToLogMode, with 1 as the default, the same value the parameterless
			// constructor sets.
			this.ToLogMode = src.GetOrDefault("MobileToLogMode", 1);

			//CHAT: 29.07.2021
			this.ChatEnable = src.GetOrDefault("ChatEnable", 0) > 0;

			// OperationPhoneFields is parsed from text of the form "name,flag;name,flag". The text
			// is split on ';' and each entry on ','; empty pieces are dropped, and only entries
			// with exactly two parts are kept after trimming. Example: "Phone, Y;;Acc,N;Bad;a,b,c"
			// gives {Phone: Y, Acc: N}, dropping "Bad" and "a,b,c".
			this.OperationPhoneFields = new System.Collections.Generic.Dictionary<string, string>();
			foreach (var item in src.GetOrDefault("OperationPhoneFields", string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Removing empty pieces makes "a,,b" count as two parts. " , Y" also has two
				// parts, and its whitespace-only name trims to empty text.
				var fnv = item.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				if (fnv.Length == 2)
				{
					// Dictionary.Add throws when a name repeats, so a list that names the same
					// field twice makes the constructor fail.
					this.OperationPhoneFields.Add(fnv[0].Trim(), fnv[1].Trim());
				}
			}

			// Same format and rules as OperationPhoneFields, read from the OperationCanPhoneFields
			// key. An empty string gives an empty dictionary.
			this.OperationCanPhoneFields = new System.Collections.Generic.Dictionary<string, string>();
			foreach (var item in src.GetOrDefault("OperationCanPhoneFields", string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var fnv = item.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				if (fnv.Length == 2)
				{
					this.OperationCanPhoneFields.Add(fnv[0].Trim(), fnv[1].Trim());
				}
			}
		}





	}
}
