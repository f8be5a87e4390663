using System.Threading.Tasks;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Страница, которой модель представления показывает сообщения и заголовок
    /// </summary>
    public interface IBaseViewModelPage
    {
        string Title { get; set; }

        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }

    /// <summary>
    /// Страница, которую модель представления закрывает по завершении
    /// </summary>
    public interface ICloseViewModelPage : IBaseViewModelPage
    {
        Task OnClose();
    }

    /// <summary>
    /// Страница операции: переход к следующему шагу и проверка согласия на СБП
    /// </summary>
    public interface IOperationViewModelPage : ICloseViewModelPage
    {
        Task OnNext();

        Task OnCheckSbpAgree();
    }
}
