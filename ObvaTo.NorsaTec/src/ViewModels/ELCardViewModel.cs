/*
 * Represents one card tile tied to its account view model, reading every displayed value from
 * CardData on each access. Nothing is cached, so UpdateView only has to raise notifications for
 * the fields that change after a state or alias update.
 */
using ObvaTo.VelneLin.Data;
using Xamarin.Forms;

namespace ObvaTo.NorsaTec.ViewModels
{
    /// <summary>
    /// Карта счёта: плитка карты и её видимость
    /// </summary>
    public class ELCardViewModel : BaseViewModel
    {
        public ELCardViewModel(CardData data, ELContractViewModel contract)
        {
            Data = data;
            Contract = contract;
        }

        public CardData Data { get; }

        /// <summary>
        /// Счёт карты
        /// </summary>
        public ELContractViewModel Contract { get; }

        /// <summary>
        /// Видимость карты, сохранённая на сервере
        /// </summary>
        public bool IsVisible => !Data.Hidden;

        /// <summary>
        /// A blank or whitespace alias falls back to the card's plastic type title.
        /// </summary>
        public string Alias => string.IsNullOrWhiteSpace(Data.Alias) ? Data.CardPlasticTypeTitle : Data.Alias;

        public string ShortNumber => "•• " + ELFormat.LastNumbers(Data.Number);

        public string ExpDate => Data.ExpDate;

        public string EmbossedName => Data.EmbossedName;

        public string Image => ELFormat.CardImage(Data.CodeCardImage);

        /// <summary>
        /// Цвет плитки по платёжной системе карты
        /// </summary>
        public Color CardBackgroundColor
        {
            get
            {
                // Any plastic type other than Visa, MasterCard and Mir gets the dark gray resource
                // colour.
                switch (Data.CardPlasticType)
                {
                    case CardsPlasticTypes.Visa:
                        return ELFormat.ResourceColor("GalbelixBlue");
                    case CardsPlasticTypes.MasterCard:
                        return ELFormat.ResourceColor("GalbelixBlack");
                    case CardsPlasticTypes.Mir:
                        return ELFormat.ResourceColor("GalbelixGreen");
                    default:
                        return ELFormat.ResourceColor("GalbelixDarkGray");
                }
            }
        }

        /// <summary>
        /// Any state other than Active yields the blocked caption. An active card yields an empty
        /// string rather than null.
        /// </summary>
        public string CardStateCaption => Data.CardState == CardsStates.Active ? string.Empty : "Карта заблокирована";

        /// <summary>
        /// Перечитать поля после смены состояния или псевдонима карты
        /// </summary>
        public void UpdateView()
        {
            OnPropertyChanged(nameof(Alias));
            OnPropertyChanged(nameof(CardStateCaption));
            OnPropertyChanged(nameof(IsVisible));
        }
    }
}
