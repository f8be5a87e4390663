namespace ObvaTo.NorsaTec.ExpensesAnalysis
{
    /// <summary>
    /// Категория расходов: название, цвет на диаграмме и сумма
    /// </summary>
    public interface ICategory
    {
        string Name { get; }
        Xamarin.Forms.Color Color { get; }
        double Sum { get; }
    }
}
