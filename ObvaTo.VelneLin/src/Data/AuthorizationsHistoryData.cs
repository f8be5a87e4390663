/*
 * Collects authorization history records. The JSON constructor converts each object into an
 * AuthorizationsHistoryOperationData, keeping input order. The parameterless constructor creates
 * the list first, so a null input leaves it empty, not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
	/// <summary>
	/// Данные по истории авторизаций клиента
	/// </summary>
	public class AuthorizationsHistoryData
	{
		/// <summary>
		/// Записи истории авторизаций
		/// </summary>
		public List<AuthorizationsHistoryOperationData> Operations;

		public AuthorizationsHistoryData()
		{
			this.Operations = new List<AuthorizationsHistoryOperationData>();
		}

		public AuthorizationsHistoryData(IList<JObject> src) : this()
		{
			if (src == null)
				return;

			foreach (var item in src)
			{
				this.Operations.Add(new AuthorizationsHistoryOperationData(item));
			}
		}
	}
}
