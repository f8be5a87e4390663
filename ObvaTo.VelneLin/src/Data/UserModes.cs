namespace ObvaTo.VelneLin.Data;

/// <summary>
/// Режим пользователя (PersonInfoData.Mode, присылается сервером при входе). Реквизиты счёта,
/// сохранение выписки и квитанции доступны в режиме FedorOnline; другие режимы приходят числом сервера.
/// </summary>
public enum UserModes
{
    FedorOnline = 0,
}
