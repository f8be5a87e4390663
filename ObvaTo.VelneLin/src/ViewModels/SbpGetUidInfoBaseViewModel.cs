/*
 * Runs the assigned Lookup request with the busy indicator shown, both when the view model is
 * initialized through IViewModel and whenever Refresh is called again; Close pops the page through
 * the NavigationService set on it.
 */
using System;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Controls;
using ObvaTo.VelneLin.Services;

namespace ObvaTo.VelneLin.ViewModels
{
    /// <summary>
    /// Страница получения сведений о платеже СБП по ссылке или QR-коду
    /// </summary>
    public class SbpGetUidInfoBaseViewModel : FsBasePageViewModel, IViewModel
    {
        public SbpGetUidInfoBaseViewModel(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }

        public IViewModelExtension Extension { get; }

        public FsBaseNavigationService NavigationService { get; set; }

        /// <summary>
        /// Запрос сведений о платеже; задаёт обработчик ссылки СБП
        /// </summary>
        internal Func<Task> Lookup { get; set; }

        Task IViewModel.InitializeAsync()
        {
            return Refresh();
        }

        public async Task Refresh()
        {
            // Until a lookup is set, refreshing does nothing and the indicator stays as it is.
            if (Lookup == null)
                return;

            IsVisibleIndicator = true;
            // The finally block hides the indicator even if the lookup fails.
            try
            {
                await FsBasicHelper.SafeExecute(Lookup);
            }
            finally
            {
                IsVisibleIndicator = false;
            }
        }

        public void Close()
        {
            NavigationService.PopAsync();
        }
    }
}
