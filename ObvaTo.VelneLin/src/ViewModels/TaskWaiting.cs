using System.Threading.Tasks;

namespace ObvaTo.VelneLin.ViewModels
{
    /// <summary>
    /// Ожидание результата страницы: задача завершается, когда view model сообщает результат
    /// </summary>
    public class TaskWaiting<TResult>
    {
        private readonly TaskCompletionSource<TResult> _source = new TaskCompletionSource<TResult>();

        public Task<TResult> Task => _source.Task;

        public void SetResult(TResult result)
        {
            _source.TrySetResult(result);
        }
    }
}
