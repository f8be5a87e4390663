using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
	/// <summary>
	/// Лимиты
	/// </summary>
	public class CardLimitData
	{
		/// <summary>
		/// Название категории
		/// </summary>
		public string CategoryCaption;

		/// <summary>
		/// Порядок отображения
		/// </summary>
		public int CategoryOrder;

		/// <summary>
		/// Период 1 - Дневной, 2 - Месячный, 3 - Разовый
		/// </summary>
		public int Period;

		/// <summary>
		/// Код суммового лимита
		/// </summary>
		public string SummaCode;

		/// <summary>
		/// Признак суммового лимита R-только для чтения.
		/// </summary>
		public bool SummaIsReadOnly;

		/// <summary>
		/// Суумма устаовленная клиентом
		/// </summary>
		public decimal? IndSumma;

		/// <summary>
		/// Доступная сумма
		/// </summary>
		public decimal? GlobSumma;

		/// <summary>
		/// Текущая сумма
		/// </summary>
		public decimal? CurrentSumma;

		/// <summary>
		/// Максимальная сумма для бесплатных операций
		/// </summary>
		public decimal? MaxComFreeSumma;

		/// <summary>
		/// Код лимита счетчика
		/// </summary>
		public string CountCode;

		/// <summary>
		/// Признак лимита счетчика R-только для чтения.
		/// </summary>
		public bool CountIsReadOnly;

		/// <summary>
		/// Значение счетчика установленное клиентом
		/// </summary>
		public int? IndCount;

		/// <summary>
		/// Суммарное значение счетчика
		/// </summary>
		public int? GlobCount;

		/// <summary>
		/// Текущее значение
		/// </summary>
		public int? CurrentCount;


		/// <summary>
		/// Максимальное количество бесплатных операций
		/// </summary>
		public int? MaxComFreeCount;

		public CardLimitData()
		{

		}

		/// <summary>
		/// Nullable amounts and counters stay null when the server omits them, so "not set" can be
		/// told apart from zero.
		/// </summary>
		public CardLimitData(JObject src)
		{
			if (src == null)
				return;

			this.CategoryCaption = src.GetOrDefault("CategoryCaption", string.Empty);
			this.CategoryOrder = src.GetOrDefault("CategoryOrder", 0);
			// 0 means no period was sent. PeriodRem shows an empty string for 0 and for any code
			// other than 1 to 4.
			this.Period = src.GetOrDefault("Period", 0);
			this.SummaCode = src.GetOrDefault("SummaCode", string.Empty);
			this.SummaIsReadOnly = src.GetOrDefault("SummaIsReadOnly", false);
			this.IndSumma = src.GetOrDefault("IndSumma", default(decimal?));
			this.GlobSumma = src.GetOrDefault("GlobSumma", default(decimal?));
			this.CurrentSumma = src.GetOrDefault("CurrentSumma", default(decimal?));
			this.MaxComFreeSumma = src.GetOrDefault("MaxComFreeSumma", default(decimal?));
			this.CountCode = src.GetOrDefault("CountCode", string.Empty);
			this.CountIsReadOnly = src.GetOrDefault("CountIsReadOnly", false);
			this.IndCount = src.GetOrDefault("IndCount", default(int?));
			this.GlobCount = src.GetOrDefault("GlobCount", default(int?));
			this.CurrentCount = src.GetOrDefault("CurrentCount", default(int?));
			this.MaxComFreeCount = src.GetOrDefault("MaxComFreeCount", default(int?));			
		}

		public string PeriodRem
		{
			get
			{
				switch (this.Period)
				{ 
					case 1:
						return "Ежедневный";
					case 2:
						return "Ежемесячный";
					case 3:
						return "На одну операцию";
					// Code 4 is handled here although the Period summary lists only codes 1 to 3.
					case 4:
						return "Выключатель";
					default:
						return string.Empty;
				}
			}
		}
	}
}
