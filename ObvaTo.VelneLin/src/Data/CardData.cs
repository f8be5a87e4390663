using ObvaTo.VelneLin.Services;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

namespace ObvaTo.VelneLin.Data
{
	/// <summary>
	/// Данные карты
	/// </summary>
	public class CardData
	{
		/// <summary>
		/// Внутренний ID карты.
		/// </summary>
		public int Id;

		/// <summary>
		/// Состояние карты
		/// </summary>
		public CardsStates CardState;

		/// <summary>
		/// Псевдоним карты
		/// </summary>
		public string Alias;

		/// <summary>
		/// Номер карты (в обработкке вида не маскированный)
		/// </summary>
		public string Number;

		/// <summary>
		/// Референс 
		/// </summary>
		public string ReferenceId;

		/// <summary>
		/// Платежная система
		/// </summary>
		public string PlasticType;

		/// <summary>
		/// Срок действия
		/// </summary>
		public string ExpDate;

		/// <summary>
		/// имя на карте
		/// </summary>
		public string EmbossedName;

		/// <summary>
		/// PNG уменьшенного изображения карты
		/// </summary>
		public string CodeCardImage;

		/// <summary>
		/// Телефон для SMS-сервиса
		/// </summary>
		public string SmsPhone;

		/// <summary>
		/// Состояние SMS-сервиса (-1, если телефон не задан)
		/// </summary>
		public int? SmsStateCode;

		/// <summary>
		/// Процент начисления кэшбэка по карте
		/// </summary>
		public decimal CashbackRate;

		/// <summary>
		/// BIN карты
		/// </summary>
		public string BIN;

		/// <summary>
		/// Признак скрытия карты в Api
		/// </summary>
		public bool Hidden;

		/// <summary>
		/// Ссылка на описание тарифа
		/// </summary>
		public string TariffUrl;
		/// <summary>
		/// Название тарифа
		/// </summary>
		public string TariffName;

		/// <summary>
		/// Признак является ли карта виртуальной
		/// </summary>
		public bool IsVirtualCard;

		/// <summary>
		/// Дополнительные поля.
		/// 
		/// <Fields>
		///  <Field name="CardStatus" title="Статус карты" value="AC - активный" />
		/// </Fields>
		/// </summary>
		public List<CustomField> CustomFields;

		/// <summary>
		/// Признак платежной системы карты.
		/// </summary>
		public CardsPlasticTypes CardPlasticType
		{
			// The card number takes priority, so PlasticType is consulted only when Number is
			// blank. The first digit decides the scheme: 5 or 6 gives MasterCard, 4 gives Visa,
			// and 2 gives Mir. Any other first digit gives Unknow even when PlasticType names a
			// scheme.
			get
			{
				var result = CardsPlasticTypes.Unknow;
				if (!string.IsNullOrWhiteSpace(this.Number))
				{
					switch (this.Number[0])
					{
						case '5':
						case '6':
							result = CardsPlasticTypes.MasterCard;
							break;
						case '4':
							result = CardsPlasticTypes.Visa;
							break;
						case '2':
							result = CardsPlasticTypes.Mir;
							break;
					}
				}
				else if (!string.IsNullOrWhiteSpace(this.PlasticType))
				{
					// These checks are not exclusive, so a later match overrides an earlier one.
					// For example, "Visa/Mir" gives Mir.
					var pts = this.PlasticType.ToLower();
					if (pts.Contains("visa")) { result = CardsPlasticTypes.Visa; };
					if (pts.Contains("mastercard")) { result = CardsPlasticTypes.MasterCard; };
					if (pts.Contains("mir") || pts.Contains("мир")) { result = CardsPlasticTypes.Mir; };
				}
				return result;
			}
		}
		/// <summary>
		/// Название платежной системы.
		/// </summary>
		public string CardPlasticTypeTitle
		{
			// Any card type that is not recognised gets the generic title "Карта".
			get
			{
				switch (this.CardPlasticType)
				{
					case CardsPlasticTypes.MasterCard:
						return "MASTER CARD";
					case CardsPlasticTypes.Visa:
						return "VISA";
					case CardsPlasticTypes.Mir:
						return "МИР";
				}
				return "Карта";
			}
		}

		public CardData()
		{
			this.CustomFields = new List<CustomField>();
		}

		/// <summary>
		/// With a null source, CustomFields is still an empty list, because the parameterless
		/// constructor runs first.
		/// </summary>
		public CardData(JObject src) : this()
		{
			if (src == null) return;

			this.Id = src.GetOrDefault("Id", 0);
			// The numeric state is cast to CardsStates without any range check, so an unknown code
			// is kept as an unnamed enum value.
			this.CardState = (CardsStates)src.GetOrDefault("State", 0);
			this.Alias = src.GetOrDefault("Alias", string.Empty);
			this.ReferenceId = src.GetOrDefault("ReferenceId", string.Empty);
			this.PlasticType = src.GetOrDefault("PlasticType", string.Empty);
			this.Number = src.GetOrDefault("Number", string.Empty);
			this.ExpDate = src.GetOrDefault("ExpDate", string.Empty);
			this.EmbossedName = src.GetOrDefault("EmbossedName", string.Empty);
			this.CodeCardImage = src.GetOrDefault("CodeCardImage", string.Empty);
			this.SmsPhone = src.GetOrDefault("SmsPhone", string.Empty);
			// A missing SmsStateCode leaves null, which is different from the -1 meaning "no
			// phone".
			this.SmsStateCode = src.GetOrDefault("SmsStateCode", default(int?));
			this.CashbackRate = src.GetOrDefault("CashbackRate", 0.0m);
			this.BIN = src.GetOrDefault("BIN", string.Empty);
			this.Hidden = src.GetOrDefault("Hidden", false);
			this.TariffName = src.GetOrDefault("TariffName", string.Empty);
			this.TariffUrl = src.GetOrDefault("TariffUrl", string.Empty);
			this.IsVirtualCard = src.GetOrDefault("IsVirtualCard", false);			

			//Дополнительные поля
			var j_custom_fields = src.GetOrDefault("CustomFields", string.Empty);
			if (!string.IsNullOrWhiteSpace(j_custom_fields))
			{
				var xJSON = XDocument.Parse(j_custom_fields);
				// Only Field elements under a root named "Fields" are read. A missing attribute
				// gives null for that part instead of throwing.
				var nodes = xJSON.Elements("Fields").Elements("Field");
				foreach (var node in nodes)
				{
					this.CustomFields.Add(new CustomField(node.Attribute("name")?.Value, node.Attribute("title")?.Value, node.Attribute("value")?.Value));
				}
			}
		}
	}
}
