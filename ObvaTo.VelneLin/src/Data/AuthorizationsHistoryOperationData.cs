using System;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
	/// <summary>
	/// Данные по авторизации
	/// </summary>
	public class AuthorizationsHistoryOperationData
	{
		/// <summary>
		///Время входа
		/// </summary>
		public DateTime Time;

		/// <summary>
		/// IP-адрес авторизации
		/// </summary>
		public string Ip;

		/// <summary>
		/// Источник авторизации:
		/// 0 - АПИ
		/// 1 - АС
		/// 2 - Автоинформатор
		/// 3 - Мобильное приложение
		/// </summary>
		public int Source;

		/// <summary>
		/// Признак результата авторизации: 
		/// True - успешно
		/// False - неудачно
		/// </summary>
		public bool Success;

		/// <summary>
		/// название платформы
		/// </summary>
		public string PlatformName;

		/// <summary>
		/// версия платформы
		/// </summary>
		public string PlatformVersion;

		public AuthorizationsHistoryOperationData()
		{

		}

		/// <summary>
		/// With a null source, Time stays DateTime.MinValue, Success stays false and the strings
		/// stay null. The same MinValue is also the default when the "Time" key is missing.
		/// </summary>
		public AuthorizationsHistoryOperationData(JObject src)
		{
			if (src == null)
				return;

			this.Time = src.GetOrDefault("Time", new DateTime());
			this.Ip = src.GetOrDefault("Ip", string.Empty);
			// The source codes are listed on the Source field. Any other number is stored as it
			// is.
			this.Source = src.GetOrDefault("Source", 0);
			this.Success = src.GetOrDefault("Success", false);
			this.PlatformName = src.GetOrDefault("PlatformName", string.Empty);
			this.PlatformVersion = src.GetOrDefault("PlatformVersion", string.Empty);	
		}
	}
}
