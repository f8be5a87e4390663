namespace ObvaTo.VelneLin.Data;

public enum CatalogsTypes
{
    /// <summary>
    /// Folder is 0 and is the default value; the rest follow in order.
    /// </summary>
    Folder,
    Operation,
    ExtOperation,
    /// <summary>
    /// Сводный (итоговый) раздел каталога; в разделы платежей не попадает
    /// </summary>
    Summary,
}
