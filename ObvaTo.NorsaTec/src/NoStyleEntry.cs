using Xamarin.Forms;

namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Поле ввода без собственной рамки (её убирает рендерер платформы)
    /// </summary>
    public class NoStyleEntry : Entry
    {
    }
}
