/*
 * Wraps a TemplateData for template lists. It passes its fields through and derives a fallback
 * icon, a caption-visibility flag, a repeating flag and a text describing the period. Each
 * property reads Template on every access, and this class raises no change notifications itself.
 */
using ObvaTo.VelneLin.Data;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Шаблон платежа в списках шаблонов
    /// </summary>
    public class ELTemplatesViewModel : BaseViewModel
    {
        /// <param name="template">Шаблон</param>
        /// <param name="owner">Список шаблонов, в котором показан элемент (может не быть)</param>
        public ELTemplatesViewModel(TemplateData template, TemplatesViewModel owner = null)
        {
            Template = template;
        }

        public TemplateData Template { get; }

        public int Id => Template.Id;

        public bool IsActive => Template.IsActive;

        public string Name => Template.Name;

        public string Caption => Template.Caption;

        public bool IsViCaption => !string.IsNullOrWhiteSpace(Template.Caption);

        /// <summary>
        /// A blank or whitespace-only Picture falls back to the built-in "catalog_operation.png"
        /// icon.
        /// </summary>
        public string Icon => string.IsNullOrWhiteSpace(Template.Picture) ? "catalog_operation.png" : Template.Picture;

        /// <summary>
        /// Периодический шаблон (период 0 - разовый)
        /// </summary>
        public bool IsPeriod => Template.Period > 0;

        /// <summary>
        /// Периодичность и дата следующего платежа, например "Ежемесячно, следующий 15.03.2024"
        /// </summary>
        public string PeriodRem
        {
            get
            {
                string period;
                // Only codes 1 to 3 have a name; any other code, including 0 for a one-time
                // template, gives an empty name.
                switch (Template.Period)
                {
                    case 1:
                        period = "Ежедневно";
                        break;
                    case 2:
                        period = "Еженедельно";
                        break;
                    case 3:
                        period = "Ежемесячно";
                        break;
                    default:
                        period = string.Empty;
                        break;
                }
                // The date part is added only when NextDate has a value. For example, Period 2
                // with a date gives "Еженедельно, следующий " followed by the date formatted by
                // DtFormat; without a date, only the name is returned.
                return Template.NextDate.HasValue ? $"{period}, следующий {Template.NextDate.DtFormat()}" : period;
            }
        }
    }
}
