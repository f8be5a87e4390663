using ObvaTo.VelneLin.Data;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Рекламный продукт в карусели главного экрана
    /// </summary>
    public class ELProductsViewModel : BaseViewModel
    {
        private readonly ProductData _data;

        public ELProductsViewModel(ProductData data)
        {
            _data = data;
        }

        public string Image => _data.Image;

        /// <summary>
        /// Страница продукта; пустая - плитка никуда не ведёт
        /// </summary>
        public string Url => _data.Url;
    }
}
