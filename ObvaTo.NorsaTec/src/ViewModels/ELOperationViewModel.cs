/*
 * Adapts one stored operation for the history list and reads every value straight from the
 * OperationData it wraps. It falls back to a default picture or to the request name when those are
 * missing, and it shrinks the font size for long sums.
 */
using ObvaTo.VelneLin.Data;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Операция ДБО в истории операций
    /// </summary>
    public class ELOperationViewModel : BaseViewModel
    {
        public ELOperationViewModel(OperationData data)
        {
            Data = data;
        }

        public OperationData Data { get; }

        public string DateCaption => ELFormat.DateCaption(Data.Date);

        public string Icon => string.IsNullOrWhiteSpace(Data.Picture) ? "catalog_operation.png" : Data.Picture;

        /// <summary>
        /// Значок состояния: исполнена, отказ или в работе
        /// </summary>
        public string IconState
        {
            get
            {
                // Three failure states share the error icon. Every other state, including any not
                // listed here, shows the waiting icon.
                switch (Data.RequestState)
                {
                    case RequestsStates.Executed:
                        return "succes_small.png";
                    case RequestsStates.Denied:
                    case RequestsStates.PrepareError:
                    case RequestsStates.ExecuteError:
                        return "error_small.png";
                    default:
                        return "wait_small.png";
                }
            }
        }

        public bool IsExecuted => Data.RequestState == RequestsStates.Executed;

        public string Category => string.IsNullOrWhiteSpace(Data.Category) ? Data.RequestName : Data.Category;

        public string Description => Data.Description;

        public decimal SumSum => Data.Sum;

        public string CurrencySymbol => Data.CurrencySymbol;

        /// <summary>
        /// For example, a sum of -1 500 000 has an absolute value between one million and one
        /// billion, so the font size is 15.
        /// </summary>
        public double SumFontSize => ELFormat.SumFontSize(Data.Sum);
    }
}
