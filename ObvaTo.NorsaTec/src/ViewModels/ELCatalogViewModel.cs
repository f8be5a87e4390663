using ObvaTo.VelneLin.Data;
using System.Collections.Generic;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Элемент каталога операций: папка, операция или получатель с реквизитами
    /// </summary>
    public class ELCatalogViewModel : BaseViewModel
    {
        public ELCatalogViewModel(CatalogData data)
        {
            Data = data;
        }

        public CatalogData Data { get; }

        public int Id => Data.Id;

        public CatalogsTypes CatalogType => Data.CatalogType;

        public string Caption => Data.Caption;

        public string Picture => Data.Picture;

        public bool IsCatalogIconVisible => !string.IsNullOrWhiteSpace(Data.Picture);

        public string Category => Data.Category;

        public bool IsViCategory => !string.IsNullOrWhiteSpace(Data.Category);

        /// <summary>
        /// Получатель с реквизитами (ИНН, счёт, банк)
        /// </summary>
        public bool IsExtOperation => Data.CatalogType == CatalogsTypes.ExtOperation;

        /// <summary>
        /// ИНН получателя
        /// </summary>
        public string Description => Data.Description;

        public bool IsViDescription => !string.IsNullOrWhiteSpace(Data.Description);

        /// <summary>
        /// Расчётный счёт и банк получателя: каталог их не передаёт (в CatalogData нет таких полей),
        /// поэтому строка счёта не показывается
        /// </summary>
        public string Acnt => null;

        public string BankName => null;

        public bool IsViAcnt => !string.IsNullOrWhiteSpace(Acnt);

        /// <summary>
        /// Начальные значения полей операции получателя; без реквизитов их нет
        /// </summary>
        public Dictionary<string, string> AdditionalInitData => null;
    }
}
