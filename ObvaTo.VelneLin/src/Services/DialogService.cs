using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Services
{
    /// <summary>
    /// Сообщения пользователю поверх текущей страницы
    /// </summary>
    public static class DialogService
    {
        public static Task DisplayAlert(string title, string message, string cancel)
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return Task.CompletedTask;

            // The alert goes to the page on top: the last modal page, else the top of its navigation.
            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            page = page.Navigation.NavigationStack.LastOrDefault() ?? page;
            return page.DisplayAlert(title, message, cancel);
        }
    }
}
