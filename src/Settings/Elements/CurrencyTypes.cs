namespace MelleVel.Settings.Elements
{
    /// <summary>
    /// The available currency types available in terms of ingame currencies
    /// </summary>
    public enum CurrencyTypes
    {
        /// <summary>
        /// Money = 0 is the default, and declaration order defines each value.
        /// </summary>
        Money,
        Seed,
        Gem,
        IAP,
        Metacurrency
    }
}
