namespace ObvaTo.VelneLin.Data
{
	/// <summary>
	/// Login input for authentication, checked locally before it is sent.
	/// </summary>
	public class Auth
	{
		/// <summary>
		/// Логин
		/// </summary>
		public string Login;
		/// <summary>
		/// Пароль
		/// </summary>
		public string Password;

		/// <summary>
		/// Пин-код (для входа по-быстрому алтернатива паролю)
		/// </summary>
		public string Pin;
		/// <summary>
		/// Уникальный идентификатор устройства
		/// </summary>
		public string DevId;
		/// <summary>
		/// Новый пароль (при смене пароля)
		/// </summary>
		public string NewPassword;
		/// <summary>
		/// Код подтверждени изменения параметров аутентификации. 
		/// </summary>
		public string ConfirmCode;

		/// <summary>Проверка корректности данных авторизации.</summary>
		/// <returns>Текст ошибки или пусто, если все корректно.</returns>
		public string Check()
		{
			if (string.IsNullOrWhiteSpace(this.DevId))
			{
				return "Идентификатор устройства не задан";
			}

			if (string.IsNullOrWhiteSpace(this.Login))
			{
				return "Укажите логин";
			}

			// A PIN can replace the password, so only the absence of both is rejected.
			if (string.IsNullOrWhiteSpace(this.Password) && string.IsNullOrWhiteSpace(this.Pin))
			{
				return "Укажите пароль/пин-код.";
			}

			// This check can never fail, because an empty Login already returned earlier.
			if (!string.IsNullOrWhiteSpace(this.NewPassword) && string.IsNullOrWhiteSpace(this.Login))
			{
				return "Требуется логин при установке нового пароля.";
			}

			return string.Empty;
		}
	}
}
