namespace MelleVel.Scenes.Game.Popups.BusinessSelection
{
    /// <summary>
    ///     Determines how the UI is activated, influencing the options available.
    ///     <para> This element can be extended to business types if they are special.</para>
    /// </summary>
    public enum BusinessDisplayType
    {
        /// <summary>
        ///     Show all 9 businesses as collectibles that are unlocked only.
        /// </summary>
        StrainSelection,
        /// <summary>
        ///     Show all 9 cards, but only upgraded ones are as active.
        /// </summary>
        StrainUpgrade,
        /// <summary>
        ///     Show all 9 cards.
        /// </summary>
        StrainsCollection,
    }
}
