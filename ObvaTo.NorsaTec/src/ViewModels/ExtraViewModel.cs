using ObvaTo.VelneLin.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Вкладка "Ещё": аватар клиента и чат с банком
    /// </summary>
    public class ExtraViewModel : BaseViewModel
    {
        private ImageSource _personAvatar = "profile.png";

        public ImageSource PersonAvatar
        {
            get => _personAvatar;
            private set
            {
                _personAvatar = value;
                OnPropertyChanged(nameof(PersonAvatar));
            }
        }

        /// <summary>
        /// Чат с банком предлагается, когда сервер его включил
        /// </summary>
        public bool IsViChat => BankClientService.ApiState.ChatEnable;

        public async void RefreshVoid()
        {
            await Refresh();
        }

        /// <summary>
        /// Загрузить аватар; без аватара или при ошибке остаётся картинка профиля
        /// </summary>
        public async Task Refresh()
        {
            if (!BankClientService.Session.HasAuth)
                return;
            OnPropertyChanged(nameof(IsViChat));
            try
            {
                string avatar = (await BankClientService.GetPersonInfoAsync()).Avatar;
                PersonAvatar = string.IsNullOrEmpty(avatar) ? "profile.png" : ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(avatar)));
            }
            catch (Exception)
            {
                PersonAvatar = "profile.png";
            }
        }
    }
}
