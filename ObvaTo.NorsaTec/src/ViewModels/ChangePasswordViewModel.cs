using ObvaTo.VelneLin.Services;
using System.Threading.Tasks;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Смена пароля: поля, правила пароля и вход с новым паролем берутся из LoginViewModel
    /// </summary>
    public class ChangePasswordViewModel : LoginViewModel
    {
        public ChangePasswordViewModel(ICloseViewModelPage page, InfoViewModel infoVM)
            : base(new ProfilePage(page, infoVM), SettingService.LastLogin)
        {
        }

        /// <summary>
        /// После смены пароля вход по ПИН-коду и биометрии выключен, поэтому профиль перечитывает
        /// настройки перед закрытием страницы
        /// </summary>
        private class ProfilePage : ICloseViewModelPage
        {
            private readonly ICloseViewModelPage _page;
            private readonly InfoViewModel _infoVM;

            public ProfilePage(ICloseViewModelPage page, InfoViewModel infoVM)
            {
                _page = page;
                _infoVM = infoVM;
            }

            public string Title { get => _page.Title; set => _page.Title = value; }

            public Task DisplayAlert(string title, string message, string cancel) => _page.DisplayAlert(title, message, cancel);

            public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => _page.DisplayAlert(title, message, accept, cancel);

            public async Task OnClose()
            {
                _infoVM?.Refresh();
                await _page.OnClose();
            }
        }
    }
}
