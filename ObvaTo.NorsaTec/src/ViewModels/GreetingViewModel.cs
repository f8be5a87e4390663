namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Приветствие после входа: "Добрый день, Иван Петрович"
    /// </summary>
    public class GreetingViewModel : BaseViewModel
    {
        public string Greeting => string.IsNullOrWhiteSpace(App.LastIF) ? LoginViewModel.HelloText.TrimEnd(',') : $"{LoginViewModel.HelloText}\n{App.LastIF}";
    }
}
