namespace ObvaTo.NorsaTec
{
    /// <summary>
    /// Виды пластиковых карт и их картинок (см. CardsImagesHelper)
    /// </summary>
    public static class EconomLib
    {
        /// <summary>
        /// Уровень пластиковой карты
        /// </summary>
        public enum CardType
        {
            Classic,
            Gold,
            Platinum,
        }

        /// <summary>
        /// Тип картинки: лицевая или оборотная сторона
        /// </summary>
        public enum BackType
        {
            Front,
            Back,
        }
    }
}
